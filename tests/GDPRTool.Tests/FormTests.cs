using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace GDPRTool.Tests
{
    /// <summary>The Attributes and Subject Request windows, and the audit log that Form1 shows.</summary>
    public class FormTests
    {
        public FormTests()
        {
            StandIn.Reset();
            StandIn.AddOperator();
            Assert.True(Global.TestConnection(), Global.LastError);
        }

        /// <summary>
        /// Searches all nested controls and takes the first one with that name. A name that is not
        /// found throws an index error instead of giving null.
        /// </summary>
        static T Find<T>(Control Parent, string Name) where T : Control { return (T)Parent.Controls.Find(Name, true)[0]; }

        [Fact]
        public void AttributesOkWritesBackAndCancelDoesNot()
        {
            Entity Student = Global.Entities.GetEntity(Entities.StudentsTable);
            EntityProperty Gender = Student.Properties.Find(P => P.FieldName == "Gender");
            EntityProperty Active = Student.Properties.Find(P => P.FieldName == "IsActive");
            // Cancel must come before OK because both passes reuse the same Student object. If OK
            // ran first, its 90 days and cleared Gender would still be there when Cancel's
            // expectations are checked.
            foreach (string Button in new[] { "btnCancel", "btnOK" })
            {
                using (Attributes Form = new Attributes(Student))
                {
                    Form.Show();
                    CheckedListBox List = Find<CheckedListBox>(Form, "clbProperties");
                    Find<NumericUpDown>(Form, "nudRetention").Value = 90;
                    List.SetItemChecked(List.Items.IndexOf(Gender.DisplayName), false);
                    // A property that cannot be erased cannot be ticked.
                    List.SetItemChecked(List.Items.IndexOf("Active Flag"), true);
                    Assert.False(List.GetItemChecked(List.Items.IndexOf("Active Flag")));
                    Find<Button>(Form, Button).PerformClick();
                }
                // After Cancel the policy must still be 0 and Gender still erasable, as before.
                // After OK they become 90 days and not erasable.
                bool Ok = Button == "btnOK";
                Assert.Equal(Ok ? 90 : 0, Student.ErasurePolicy);
                Assert.Equal(!Ok, Gender.ShouldErase);
                Assert.False(Active.ShouldErase);
            }
        }

        [Fact]
        public void SubjectRequestFindsAVisitorAndWhatIsHeldOnThem()
        {
            // A real 20×30 PNG is stored, so the photograph column holds an image that can be
            // decoded. It is expected back as a JPEG data URI.
            byte[] Photo;
            using (Bitmap Picture = new Bitmap(20, 30))
            using (MemoryStream Stream = new MemoryStream())
            {
                Picture.Save(Stream, ImageFormat.Png);
                Photo = Stream.ToArray();
            }
            StandIn.Exec("INSERT INTO ACCESS_Visitor (VisitorId, LastName, FirstName, IsActive, Organisation, Photo) VALUES (30, 'Visser', 'Vera', 'Y', 'Acme Ltd', @p0), (31, 'Other', 'Olga', 'Y', 'Acme Ltd', NULL)", Photo);
            StandIn.Exec("INSERT INTO VM_Visit (VisitorId, DateOfVisit, SignedInAt, Reason) VALUES (30, @p0, @p1, 'Governors meeting'), (30, @p0, @p1, 'Open evening')", new DateTime(2026, 3, 5), new DateTime(2026, 3, 5, 14, 30, 0));

            Instance Found;
            using (SAR Form = new SAR())
            {
                Form.Show();
                ComboBox Subjects = Find<ComboBox>(Form, "cboEntity");
                Subjects.SelectedIndex = Subjects.Items.Cast<Entity>().ToList().FindIndex(E => E.TableName == Entities.VisitorsTable);
                // A lowercase fragment of the surname. Only visitor 30 may match, not the second
                // visitor from the same organisation.
                Find<TextBox>(Form, "txtName").Text = "viss";
                Find<Button>(Form, "btnSearch").PerformClick();
                ListBox People = Find<ListBox>(Form, "lstPeople");
                Found = (Instance)Assert.Single(People.Items);
            }
            Assert.Equal(30, Found.EntityId);
            Assert.Equal("Visser, Vera", Found.DisplayName);

            InstanceProperties Held = Found.Properties;
            Assert.NotNull(Held);
            Assert.Equal("Acme Ltd", Held.Find(P => P.DisplayName == "Organisation").Value);
            string Visits = Held.Find(P => P.DisplayName == "Visit History").Value;
            Assert.Contains("Governors meeting", Visits);
            // The visit date must read as dd/MM/yyyy, with the sign-in time as HH:mm after "at",
            // and it must also appear in a table cell next to a Visit Date header.
            Assert.Contains("05/03/2026 at 14:30", Visits);
            Assert.Contains("<td class=\"TblColHdr\">Visit Date</td><td>05/03/2026</td>", Visits);
            Assert.StartsWith("<img src=\"data:image/jpeg;base64,", Held.Find(P => P.DisplayName == "Photograph").Value);
        }

        [Fact]
        public void AuditLogShowsTheLastYearNewestFirst()
        {
            Assert.True(DB.InitPersistentStorage(), Global.LastError);
            // The first entry is exactly a year old, so by the time of loading it is just past a
            // year and must be left out. The second is a day inside the year and the third is a
            // minute old.
            StandIn.Exec("INSERT INTO GDPR_AuditLog (AuditDate, AuditNotes) VALUES (@p0, 'too old'), (@p1, 'older'), (@p2, 'newer')",
                DateTime.Now.AddYears(-1), DateTime.Now.AddYears(-1).AddDays(1), DateTime.Now.AddMinutes(-1));
            AuditLogEntries Entries = AuditLogEntries.LoadAllAuditLogEntries;
            Assert.NotNull(Entries);
            Assert.Equal(new[] { "newer", "older" }, Entries.Select(E => E.AuditNotes));
            Assert.True(Entries[0].AuditDate > DateTime.Now.AddMinutes(-2));
        }
    }
}
