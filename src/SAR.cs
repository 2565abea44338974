using System;
using System.Net;
using System.Windows.Forms;

namespace GDPRTool
{
    /// <summary>
    /// Subject access request: finds a person of one data subject and reports what is held on them.
    /// </summary>
    public partial class SAR : Form
    {
        public SAR()
        {
            InitializeComponent();
            this.Text = Global.AppTitle + " - Subject Request";
            foreach (Entity myE in Global.Entities) cboEntity.Items.Add(myE);
            cboEntity.DisplayMember = "DisplayName";
            // Selecting the first entry means a search has a subject whenever the list is not
            // empty.
            if (cboEntity.Items.Count > 0) cboEntity.SelectedIndex = 0;
            lstPeople.DisplayMember = "DisplayName";
        }

        private void btnSearch_Click(object sender, EventArgs e)
        {
            // The list is cleared first, so a failed or empty search leaves nothing to report on.
            lstPeople.Items.Clear();
            Entity myEntity = (Entity)cboEntity.SelectedItem;
            if (myEntity == null) return;
            this.Cursor = Cursors.WaitCursor;
            Instances found = myEntity.Search(txtName.Text);
            this.Cursor = Cursors.Arrow;
            // Null means the search failed; an empty result just lists nothing, with no message.
            if (found == null) Global.ShowMessage(Global.LastError);
            else foreach (Instance myI in found) lstPeople.Items.Add(myI);
        }

        /// <summary>
        /// This also handles a double-click in the list, and it does nothing when nothing is
        /// selected.
        /// </summary>
        private void btnReport_Click(object sender, EventArgs e)
        {
            Instance myInstance = (Instance)lstPeople.SelectedItem;
            if (myInstance == null) return;
            this.Cursor = Cursors.WaitCursor;
            // Reading Properties does the database work, hence the wait cursor; null means it
            // failed.
            InstanceProperties myProperties = myInstance.Properties;
            this.Cursor = Cursors.Arrow;
            if (myProperties == null)
            {
                Global.ShowMessage(Global.LastError);
                return;
            }
            // The values are HTML already; the tables of history values use the TblColHdr class.
            string myHTML = "<html><head><style>body { font-family:Arial; } td { vertical-align:top; } .TblColHdr { font-weight:bold; padding-right:10px; }</style></head><body>";
            myHTML += "<h3>" + WebUtility.HtmlEncode(((Entity)cboEntity.SelectedItem).DisplayName + ": " + myInstance.DisplayName) + "</h3><table><tbody>";
            foreach (InstanceProperty myP in myProperties)
            {
                myHTML += "<tr><td class=\"TblColHdr\">" + WebUtility.HtmlEncode(myP.DisplayName) + "</td><td>" + myP.Value + "</td></tr>";
            }
            myHTML += "</tbody></table></body></html>";

            ReportViewer theRV = new ReportViewer("Subject Request - " + myInstance.DisplayName);
            theRV.webBrowser1.DocumentText = myHTML;
            theRV.ShowDialog();
        }
    }
}
