using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Forms;

namespace GDPRTool
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            //Connection
            DB.LoadConfig();

            Version ver = Assembly.GetExecutingAssembly().GetName().Version;
            // The title shows only the major and minor parts of the assembly version, e.g. "v2.3".
            Global.AppTitle = "Live Register GDPR Tool v" + ver.Major + "." + ver.Minor;

            // With no interactive user the form is never shown, and only the retention policy is
            // applied.
            if (Global.Interactive)
            {
                try
                {
                    Application.EnableVisualStyles();
                    Application.SetCompatibleTextRenderingDefault(false);
                    Application.Run(new Form1());
                }
                catch (Exception ex)
                {
                    Global.ShowMessage(ex.Message, MessageBoxIcon.Exclamation);
                }
            }
            else
            {
                try
                {
                    // The policy runs only when the connection test passes. A failure in this
                    // path goes to the event log and the exit code, because no window can be
                    // displayed.
                    if (Global.TestConnection())
                    {
                        Global.EnforcePolicy();
                    }
                    else
                    {
                        DB.LogEventLog(Global.LastError, EventLogEntryType.Error, 1002);
                        Environment.ExitCode = 1;
                    }
                } catch (Exception ex)
                {
                    DB.LogEventLog(ex.Message, EventLogEntryType.Error, 1002);
                    Environment.ExitCode = 1;
                }
            }
        }
    }
}
