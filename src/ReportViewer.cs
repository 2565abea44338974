using System.Windows.Forms;

namespace GDPRTool
{
    public partial class ReportViewer : Form
    {
        public ReportViewer(string Caption)
        {
            InitializeComponent();
            // The caption replaces the title set in InitializeComponent.
            this.Text = Caption;
        }
    }
}
