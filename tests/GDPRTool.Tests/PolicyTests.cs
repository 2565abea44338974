using System;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace GDPRTool.Tests
{
    /// <summary>The policy jobs of the main window: load, save and enforce.</summary>
    public class PolicyTests
    {
        /// <summary>
        /// The connection is left to each test, so a test can seed rows before it connects.
        /// </summary>
        public PolicyTests()
        {
            StandIn.Reset();
            StandIn.AddOperator();
        }

        static T Find<T>(Control Parent, string Name) where T : Control { return (T)Parent.Controls.Find(Name, true)[0]; }

        /// <summary>
        /// Reads one column of one row. DBNull becomes null so that expectations can use null for
        /// an erased value. Table and column names are pasted into the SQL; only the key is a
        /// parameter.
        /// </summary>
        static object Field(string Table, string KeyField, int Id, string Field)
        {
            object Value = StandIn.Scalar("SELECT " + Field + " FROM " + Table + " WHERE " + KeyField + " = @p0", Id);
            return Value == DBNull.Value ? null : Value;
        }

        /// <summary>
        /// Scalar gives back an object, so the count is converted to int before being compared with
        /// int literals.
        /// </summary>
        static int Count(string Sql, params object[] Values) { return Convert.ToInt32(StandIn.Scalar(Sql, Values)); }

        [Fact]
        public void ConnectListsEachDataSubjectAndSavesTheServer()
        {
            Assert.True(Global.TestConnection(), Global.LastError);
            using (Form1 Form = new Form1())
            {
                Form.Show();
                Assert.Equal(Global.SQLServer, Find<TextBox>(Form, "txtSQLServer").Text);
                Find<Button>(Form, "btnConnect").PerformClick();
                DataGridView Grid = Find<DataGridView>(Form, "dgEntities");
                // There must be one grid row per data subject in this order. Column 1 holds the
                // retention as a string, "0" since nothing has been saved yet. Column 2 holds the
                // number of erasable Student properties.
                Assert.Equal(new[] { "Student", "Staff", "Visitor" }, new[] { Grid.Rows[0].Cells[0].Value, Grid.Rows[1].Cells[0].Value, Grid.Rows[2].Cells[0].Value });
                Assert.Equal("0", Grid.Rows[0].Cells[1].Value);
                Assert.Equal(Global.Entities.GetEntity(Entities.StudentsTable).Properties.FindAll(P => P.ShouldErase).Count.ToString(), Grid.Rows[0].Cells[2].Value);
            }
            // Clearing the server and reloading the config shows that pressing Connect stored it.
            string Server = Global.SQLServer;
            Global.SQLServer = "";
            DB.LoadConfig();
            Assert.Equal(Server, Global.SQLServer);
        }

        [Fact]
        public void SavedPolicyIsReadBack()
        {
            Assert.True(Global.TestConnection(), Global.LastError);
            // The policy is saved twice with different values: 45 days with Gender kept, then 60
            // days with Gender erased. A save that failed to update the first values would show
            // here.
            foreach (int Days in new[] { 45, 60 })
            {
                Entity Student = Global.Entities.GetEntity(Entities.StudentsTable);
                Student.ErasurePolicy = Days;
                Student.Properties.Find(P => P.FieldName == "Gender").ShouldErase = Days == 60;
                Assert.True(Global.SavePolicy(), Global.LastError);
                // Drops the loaded entities, so the Reloaded entity checked below comes from the
                // saved tables and not from the edited object.
                StandIn.ForgetEntities();
                Entity Reloaded = Global.Entities.GetEntity(Entities.StudentsTable);
                Assert.Equal(Days, Reloaded.ErasurePolicy);
                Assert.Equal(Days == 60, Reloaded.Properties.Find(P => P.FieldName == "Gender").ShouldErase);
                Assert.True(Reloaded.Properties.Find(P => P.FieldName == "DOB").ShouldErase);
            }
            // Two saves must leave one policy row for Students, not two.
            Assert.Equal(1, Count("SELECT COUNT(*) FROM GDPR_EntityPolicy WHERE TableName = 'Students'"));
        }

        [Fact]
        public void EnforcingErasesArchivedRecordsPastTheirRetention()
        {
            // The import log can be erased only where TalsaTix is configured.
            StandIn.Exec("INSERT INTO SystemVariables (Parameter, sValue) VALUES ('BS_Server', 'bs1')");
            // Students 10, 11 and 14 are inactive and 12 and 13 are active. Only 10 has photo and
            // fingerprint blobs to erase.
            StandIn.Exec("INSERT INTO Students (StudentId, LastName, Firstname, IsActive, Adno, Gender, PinCode, PreAdmission, UPN, Photo, FPrintSG) VALUES"
                + " (10, 'Smith', 'John', 'N', 1001, 'M', '1111', 'Y', 'U10', @p0, @p0), (11, 'Jones', 'Mary', 'N', 1002, 'F', '2222', 'Y', 'U11', NULL, NULL),"
                + " (12, 'Brown', 'Ann', 'Y', 1003, 'F', '3333', 'Y', 'U12', NULL, NULL), (13, 'Green', 'Tom', 'Y', 1004, 'M', '4444', 'Y', 'U13', NULL, NULL),"
                + " (14, 'White', 'Sue', 'N', 1005, 'F', '5555', 'Y', 'U14', NULL, NULL)", new byte[] { 1, 2, 3 });
            StandIn.Exec("INSERT INTO StudentTemplates (StudentId, FPrintVF) VALUES (10, @p0), (11, @p0)", new byte[] { 4, 5 });
            StandIn.Exec("INSERT INTO BiometricTemplates (PersonId, PersonType, Template) VALUES (10, 'S', @p0), (11, 'S', @p0), (20, 'T', @p0), (30, 'V', @p0)", new byte[] { 6 });
            StandIn.Exec("INSERT INTO AUDIT_BS_UserDetails (PersonType, PersonId, Details) VALUES ('S', 10, 'import'), ('S', 11, 'import')");
            StandIn.Exec("INSERT INTO LR_Staff (StaffId, FirstName, LastName, Title, Username, IsActive) VALUES (20, 'Old', 'Teacher', 'Mr', 'oldt', 'N'), (21, 'New', 'Teacher', 'Ms', 'newt', 'Y'), (22, 'Other', 'Teacher', 'Dr', 'oth', 'Y')");
            StandIn.Exec("INSERT INTO ACCESS_Visitor (VisitorId, LastName, FirstName, IsActive, Organisation, VisitorType, CRBChecked) VALUES"
                + " (30, 'Gone', 'Vic', 'N', 'Acme', 2, 'Y'), (31, 'Here', 'Val', 'Y', 'Acme', 2, 'Y'), (32, 'Here', 'Viv', 'Y', 'Acme', 2, 'Y'), (33, 'Here', 'Vin', 'Y', 'Acme', 2, 'Y')");
            StandIn.Exec("INSERT INTO VM_PhotoHistory (VisitorId, TakenAt, Photo) VALUES (30, @p0, @p1), (31, @p0, @p1)", DateTime.Now, new byte[] { 7 });
            StandIn.Exec("INSERT INTO VM_Visit (VisitorId, DateOfVisit, Reason) VALUES (30, @p0, 'Meeting'), (31, @p0, 'Meeting')", DateTime.Today);
            Assert.True(Global.TestConnection(), Global.LastError);
            // With 30 days for every entity, records archived 40 days back are due and student 11,
            // archived 5 days back, is not.
            foreach (Entity E in Global.Entities) E.ErasurePolicy = 30;
            Assert.True(Global.SavePolicy(), Global.LastError);
            StandIn.Archive(Entities.StudentsTable, 10, 40);
            StandIn.Archive(Entities.StudentsTable, 11, 5);
            StandIn.Archive(Entities.StaffTable, 20, 40);
            StandIn.Archive(Entities.VisitorsTable, 30, 40);

            // Student 10 is due, so it must end with null for Adno, Gender, UPN and both blobs, an
            // empty PinCode and 'N' for PreAdmission, while LastName keeps 'Smith'.
            Assert.True(Global.EnforcePolicy(), Global.LastError);

            // Past the retention: erasable fields reset to their erase values, the rest kept.
            Assert.Equal(new object[] { null, null, "", "N", null, "Smith", null, null },
                new[] { "Adno", "Gender", "PinCode", "PreAdmission", "UPN", "LastName", "Photo", "FPrintSG" }.Select(F => Field("Students", "StudentId", 10, F)));
            // Staff 20 must get empty Title and Username. Visitor 30 must get an empty
            // Organisation, VisitorType 0 and CRBChecked 'N', but keep its LastName.
            Assert.Equal(new object[] { "", "" }, new[] { "Title", "Username" }.Select(F => Field("LR_Staff", "StaffId", 20, F)));
            Assert.Equal(new object[] { "", 0, "N", "Gone" }, new[] { "Organisation", "VisitorType", "CRBChecked", "LastName" }.Select(F => Field("ACCESS_Visitor", "VisitorId", 30, F)));
            Assert.Equal(0, Count("SELECT COUNT(*) FROM StudentTemplates WHERE StudentId = 10"));
            // Templates of all three person types must go: student 10 (S), staff 20 (T) and
            // visitor 30 (V).
            Assert.Equal(0, Count("SELECT COUNT(*) FROM BiometricTemplates WHERE PersonId IN (10, 20, 30)"));
            Assert.Equal(0, Count("SELECT COUNT(*) FROM AUDIT_BS_UserDetails WHERE PersonId = 10"));
            Assert.Equal(0, Count("SELECT COUNT(*) FROM VM_PhotoHistory WHERE VisitorId = 30") + Count("SELECT COUNT(*) FROM VM_Visit WHERE VisitorId = 30"));
            // Inside the retention, or still active: as they were.
            Assert.Equal(new object[] { "F", "2222", "U11" }, new[] { "Gender", "PinCode", "UPN" }.Select(F => Field("Students", "StudentId", 11, F)));
            Assert.Equal("3333", Field("Students", "StudentId", 12, "PinCode"));
            Assert.Equal("Ms", Field("LR_Staff", "StaffId", 21, "Title"));
            Assert.Equal(DB.CurrentUsername, Field("LR_Staff", "StaffId", 1, "Username"));
            // Student 11 is not yet due, so it keeps its one template and its one import row: 1 +
            // 1 = 2.
            Assert.Equal(2, Count("SELECT COUNT(*) FROM StudentTemplates WHERE StudentId = 11") + Count("SELECT COUNT(*) FROM AUDIT_BS_UserDetails WHERE PersonId = 11"));
            Assert.Equal(2, Count("SELECT COUNT(*) FROM VM_PhotoHistory WHERE VisitorId = 31") + Count("SELECT COUNT(*) FROM VM_Visit WHERE VisitorId = 31"));
            // The newly inactive record starts its retention today; active ones are not archived.
            Assert.Equal(1, Count("SELECT COUNT(*) FROM GDPR_Audit WHERE TableName = 'Students' AND EntityId = 14"));
            Assert.Equal(0, Count("SELECT COUNT(*) FROM GDPR_Audit WHERE EntityId IN (12, 13, 21, 31)"));
            // The run must log exactly one start note naming the operator and exactly one success
            // note carrying the app title.
            Assert.Equal(1, Count("SELECT COUNT(*) FROM GDPR_AuditLog WHERE AuditNotes LIKE 'Policy is being enforced %by Ada Admin%'"));
            Assert.Equal(1, Count("SELECT COUNT(*) FROM GDPR_AuditLog WHERE AuditNotes = @p0", Global.AppTitle + " - Completed Successfully"));
        }

        [Fact]
        public void RetentionCountsWholeDays()
        {
            StandIn.Exec("INSERT INTO Students (StudentId, LastName, Firstname, IsActive, Gender) VALUES (10, 'A', 'A', 'N', 'M'), (11, 'B', 'B', 'N', 'F')");
            Assert.True(Global.TestConnection(), Global.LastError);
            Global.Entities.GetEntity(Entities.StudentsTable).ErasurePolicy = 30;
            Assert.True(Global.SavePolicy(), Global.LastError);
            // With a 30-day policy, record 10 archived 30 days back must be erased while 11, at 29
            // days, must not be, so a day counts only once it is whole.
            StandIn.Archive(Entities.StudentsTable, 10, 30);
            StandIn.Archive(Entities.StudentsTable, 11, 29);
            Global.EnforcePolicy();
            Assert.Null(Field("Students", "StudentId", 10, "Gender"));
            Assert.Equal("F", Field("Students", "StudentId", 11, "Gender"));

            // The same loaded policy enforced again erases what has come due since.
            StandIn.Exec("UPDATE GDPR_Audit SET ArchiveDate = @p0 WHERE EntityId = 11", DateTime.Now.AddDays(-30));
            // This is called on the loaded entities directly, with no reload or save in between.
            // Student 11's archive date, now 30 days back, must still make it due.
            Global.Entities.EnforcePolicy();
            Assert.Null(Field("Students", "StudentId", 11, "Gender"));
        }

        [Fact]
        public void MoreThanThirtyPerCentDueIsWarnedOfAndStillErased()
        {
            // Ten inactive visitors, so each due record is ten per cent of the table.
            for (int Id = 1; Id <= 10; Id++)
                StandIn.Exec("INSERT INTO ACCESS_Visitor (VisitorId, LastName, FirstName, IsActive, Organisation) VALUES (@p0, 'V', 'V', 'N', 'Acme')", Id);
            Assert.True(Global.TestConnection(), Global.LastError);
            Global.Entities.GetEntity(Entities.VisitorsTable).ErasurePolicy = 30;
            Assert.True(Global.SavePolicy(), Global.LastError);
            // Three of ten due is 30%, which is not more than thirty per cent, so this first run
            // must succeed without a warning.
            for (int Id = 1; Id <= 3; Id++) StandIn.Archive(Entities.VisitorsTable, Id, 40);
            Assert.True(Global.EnforcePolicy(), Global.LastError);

            // The update needs visitor 4 to have an archive row by now. As with student 14 in the
            // test above, the first run is expected to give one to each inactive record not yet
            // archived. Moving that row back 40 days makes 4 of 10, which is 40%.
            StandIn.Exec("UPDATE GDPR_Audit SET ArchiveDate = @p0 WHERE EntityId = 4", DateTime.Now.AddDays(-40));
            // A warning makes EnforcePolicy return false, with the warning count in LastError.
            Assert.False(Global.EnforcePolicy());
            Assert.Equal("Completed With 1 Warning(s)", Global.LastError);
            // Despite the warning, visitor 4 is still erased, while visitor 5, which is not due,
            // is left as it was.
            Assert.Equal("", Field("ACCESS_Visitor", "VisitorId", 4, "Organisation"));
            Assert.Equal("Acme", Field("ACCESS_Visitor", "VisitorId", 5, "Organisation"));
            Assert.Equal(1, Count("SELECT COUNT(*) FROM GDPR_AuditLog WHERE AuditNotes LIKE 'Warning: 4 of 10 Visitor records%'"));
        }

        [Fact]
        public void FirstEnforcementCreatesThePolicyTablesAndUsesTheDefaults()
        {
            StandIn.Exec("INSERT INTO Students (StudentId, LastName, Firstname, IsActive, Gender) VALUES (10, 'A', 'A', 'N', 'M'), (11, 'B', 'B', 'Y', 'F'), (12, 'C', 'C', 'Y', 'F'), (13, 'D', 'D', 'Y', 'F')");
            Assert.True(Global.TestConnection(), Global.LastError);
            // Before any save the Student retention is 0 days.
            Assert.Equal(0, Global.Entities.GetEntity(Entities.StudentsTable).ErasurePolicy);

            Assert.True(Global.EnforcePolicy(), Global.LastError);
            Assert.Equal(4, Count("SELECT COUNT(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME LIKE 'GDPR%'"));
            // Only inactive student 10 gets an archive row. With the 0-day default it is erased in
            // the same run, while active 11 is untouched.
            Assert.Equal(1, Count("SELECT COUNT(*) FROM GDPR_Audit"));
            Assert.Null(Field("Students", "StudentId", 10, "Gender"));
            Assert.Equal("F", Field("Students", "StudentId", 11, "Gender"));
        }

        [Fact]
        public void AStartWithoutADisplayEnforcesThePolicy()
        {
            StandIn.Exec("INSERT INTO Students (StudentId, LastName, Firstname, IsActive, Gender) VALUES (10, 'A', 'A', 'N', 'M'), (11, 'B', 'B', 'Y', 'F'), (12, 'C', 'C', 'Y', 'F'), (13, 'D', 'D', 'Y', 'F')");
            // The config and storage are written beforehand, since the test makes no connection of
            // its own before Main runs.
            Assert.True(DB.SaveConfig(), Global.LastError);
            Assert.True(DB.InitPersistentStorage(), Global.LastError);
            string Display = Environment.GetEnvironmentVariable("DISPLAY");
            // With DISPLAY unset, Main is expected to start without any window and enforce the
            // saved policy. The old value is restored in finally even if Main throws, so later
            // tests that show forms still have it.
            Environment.SetEnvironmentVariable("DISPLAY", null);
            try
            {
                // Main is private and static. Invoking it with null arguments works only because
                // it takes no parameters.
                typeof(Form1).Assembly.GetType("GDPRTool.Program").GetMethod("Main", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).Invoke(null, null);
            }
            finally
            {
                Environment.SetEnvironmentVariable("DISPLAY", Display);
            }
            // The unattended start writes its own note, with the operator's full name followed by
            // the bracketed username.
            Assert.Equal(1, Count("SELECT COUNT(*) FROM GDPR_AuditLog WHERE AuditNotes = @p0", "Policy is being enforced unattended by Ada Admin [" + DB.CurrentUsername + "]"));
            Assert.Null(Field("Students", "StudentId", 10, "Gender"));
        }
    }
}
