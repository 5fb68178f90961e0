/*
 * Runs the LicenseManager form on an STA thread with visual styles. Any exception that escapes
 * startup or the message loop is shown in a German message box with its method, file and line, and
 * is written to startup_error.log.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace Licensemanager
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            try
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new LicenseManager());
            }
            catch (Exception ex)
            {
                // Frame 0 is where the exception was thrown. The line is -1 only when there is no
                // frame at all.
                var frame = new System.Diagnostics.StackTrace(ex, true).GetFrame(0);
                string file = frame?.GetFileName();
                int line = frame?.GetFileLineNumber() ?? -1;
                string method = frame?.GetMethod()?.Name;
                string msg = "Fehler beim Start: " + ex.Message +
                             "\nMethode: " + method +
                             "\nDatei: " + file +
                             "\nZeile: " + line;
                MessageBox.Show(msg);
                File.WriteAllText("startup_error.log", msg);
            }
        }
    }
}
