/*
 * Lets the user name a SQL Server and database, tests the connection, and on success fills the
 * grid with one row per data subject from Global.Entities. After that the policy and function
 * groups are enabled. Save and Enforce call Global.SavePolicy and Global.EnforcePolicy, and each
 * row's Action button opens the Attributes dialog for that subject. Shared state such as the
 * server, database, entities and LastError lives in Global, so the form mostly reads and writes
 * those members.
 */
using System;
using System.Windows.Forms;

namespace GDPRTool
{
    public partial class Form1 : Form
    {
        public Form1()
        {
            InitializeComponent();
        }

        
        #region Control Event Procedures

        private void btnConnect_Click(object sender, EventArgs e)      // Connect to the SQL Server
        {
            this.Text = Global.AppTitle + " - " + "Connecting...";
            this.Cursor = Cursors.WaitCursor;

            // The typed values are copied into Global before the test, and DB.SaveConfig runs only
            // when the test succeeds.
            Global.SQLServer = txtSQLServer.Text;
            Global.Database = txtDatabase.Text;
            if (Global.TestConnection())
            {
                DB.SaveConfig();

                this.Text = Global.AppTitle + " - " + "Loading Policy...";
                foreach (Entity myE in Global.Entities)
                {
                    // Counts properties flagged for erasure, so a subject with five properties,
                    // two of them flagged, shows "2".
                    Int32 myNumEraseAttributes = 0;
                    foreach (EntityProperty myP in myE.Properties)
                    {
                        if (myP.ShouldErase == true) myNumEraseAttributes++;
                    }

                    Int32 i = dgEntities.Rows.Add(myE.DisplayName,
                                                    myE.ErasurePolicy.ToString(), myNumEraseAttributes.ToString(), "Change");
                    // The table name kept in Tag is the key dgEntities_CellClick later passes to
                    // Global.Entities.GetEntity.
                    dgEntities.Rows[i].Tag = myE.TableName;
                }
                // Rows are appended without clearing the grid, so the connection group is locked
                // after a successful load. A second connect cannot then add the subjects again.
                grpSQLDetails.Enabled = false;
                grpPolicy.Enabled = true;
                grpFunctions.Enabled = true;
                dgEntities.Enabled = true;
            }
            else
            {
                this.Cursor = Cursors.Arrow;
                // On failure the policy and function groups stay disabled and the details remain
                // editable for another attempt.
                Global.ShowMessage(Global.LastError);
            }
            this.Cursor = Cursors.Arrow;
            this.Text = Global.AppTitle;
        }

        private void btnSave_Click(object sender, EventArgs e)     // Save a new Policy
        {
            this.Text = Global.AppTitle + " - " + "Saving Policy...";
            this.Cursor = Cursors.WaitCursor;
            if (Global.SavePolicy())
            {
                this.Cursor = Cursors.Arrow;
                this.Text = Global.AppTitle + " - " + "Successfully Saved Policy";
            }
            else
            {
                this.Cursor = Cursors.Arrow;
                Global.ShowMessage(Global.LastError);
                this.Text = Global.AppTitle + " - " + "Error Saving Policy";
            }
        }

        private void btnEnforce_Click(object sender, EventArgs e)       // Save a new Policy and enforce immediately.
        {
            this.Text = Global.AppTitle + " - " + "Saving Policy...";
            this.Cursor = Cursors.WaitCursor;
            // Enforcement only runs after the policy has been saved successfully.
            if (Global.SavePolicy())
            {
                this.Text = Global.AppTitle + " - " + "Enforcing Policy...";
                if (Global.EnforcePolicy())
                {
                    this.Cursor = Cursors.Arrow;
                    this.Text = Global.AppTitle + " - " + "Completed Successfully";
                }
                else
                {
                    this.Cursor = Cursors.Arrow;
                    // An enforcement error goes to the title bar, while a save error is shown in a
                    // message box.
                    this.Text = Global.AppTitle + " - " + Global.LastError;
                }
            }
            else
            {
                this.Cursor = Cursors.Arrow;
                Global.ShowMessage(Global.LastError);
                this.Text = Global.AppTitle + " - " + "Error Saving Policy";
            }
        }

        private void btnExit_Click(object sender, EventArgs e)      // Terminate the tool
        {
            Application.Exit();
        }

        private void dgEntities_CellClick(object sender, DataGridViewCellEventArgs e)   // View Settings for the selected Data Subject
        {
            // Column 3 is the Action button column. A header click reports RowIndex -1, so the
            // second test skips it.
            if (e.ColumnIndex == 3 && e.RowIndex >= 0)
            {
                Entity myEntity = Global.Entities.GetEntity(dgEntities.Rows[e.RowIndex].Tag.ToString());
                Attributes form = new Attributes(myEntity);
                // The counts are rebuilt from the same entity object passed to the dialog, and
                // only when it closes with OK.
                if (form.ShowDialog() == DialogResult.OK)
                {
                    // Refresh Erasure Policy and Number Erase Attributes
                    dgEntities.Rows[e.RowIndex].Cells[1].Value = myEntity.ErasurePolicy;
                    Int32 myNumEraseAttributes = 0;
                    foreach (EntityProperty myP in myEntity.Properties)
                    {
                        if (myP.ShouldErase == true) myNumEraseAttributes++;
                    }
                    dgEntities.Rows[e.RowIndex].Cells[2].Value = myNumEraseAttributes.ToString();
                }
            }
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            this.Text = Global.AppTitle;
            txtSQLServer.Text = Global.SQLServer;
            txtDatabase.Text = Global.Database;
        }

        private void btnAuditLog_Click(object sender, EventArgs e)
        {
            Cursor.Current = Cursors.WaitCursor;
            // A null result signals a load failure whose reason is left in Global.LastError.
            AuditLogEntries theEntries = AuditLogEntries.LoadAllAuditLogEntries;
            if(theEntries != null)
            {
                // Each entry becomes one table-like row. The short date and time sit in a left
                // column at 20% width, with the notes beside it.
                string myHTML = "<body style=\"font-family:Arial;\">";
                foreach(AuditLogEntry myEntry in theEntries)
                {
                    myHTML += "<div style=\"display:table;clear:both; height:20\">";
                    myHTML += "<div style=\"float: left; width:20%;\" >" + myEntry.AuditDate.ToShortDateString() + " " + myEntry.AuditDate.ToShortTimeString() + "</div>";
                    myHTML += "<div style=\"float: left; \">" + myEntry.AuditNotes + "</div>";
                    myHTML += "</div>";
                }
                myHTML += "</body>";

                // The title shows the date one year before today, in day/month/year form.
                ReportViewer theRV = new ReportViewer("Audit Log (Entries Since " + DateTime.Today.AddYears(-1).ToString("dd/MM/yyyy") + ")");
                theRV.webBrowser1.DocumentText = myHTML;
                // The cursor is restored before the modal dialog opens, so the viewer is not shown
                // with a wait cursor.
                Cursor.Current = Cursors.Default;
                theRV.ShowDialog();
            }
            else
            {
                Cursor.Current = Cursors.Default;
                Global.ShowMessage(Global.LastError);
            }
        }

        private void btnSAR_Click(object sender, EventArgs e)
        {
            SAR form = new SAR();
            form.ShowDialog();
        }
        #endregion
    }
}
