/*
 * Starts the application by installing a handler for unhandled UI-thread exceptions, showing the
 * splash screen modally, and then running the main form with the command-line arguments. The
 * handler overwrites a text log in the user's Personal folder and shows the exception message.
 */
using System;
using System.Windows.Forms;
using System.IO;

using Belverel.BDC.Studio.Properties;

namespace Belverel.BDC.Studio
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(String[] commandline )
        {
            // Registered before any form is created, so exceptions raised on the UI thread from
            // the splash screen onward reach the handler.
            Application.ThreadException += new System.Threading.ThreadExceptionEventHandler(Application_ThreadException);

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            Application.DoEvents();

            using (FSplash splashForm = new FSplash())
            {
                 splashForm.ShowDialog();
            }

            using (FMain mainForm = new FMain(commandline))
            {
                // Keeps Application.Run from being given a form that disposed itself during
                // construction.
                if (!mainForm.IsDisposed) 
                {
                    Application.Run(mainForm);
                }
            }
        }

        static void Application_ThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
        {
            try
            {
                // File.CreateText overwrites the file, so only the most recent error is kept.
                string errorLogPath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "MOSSBDCSTUDIO-ERROR.txt");

                // Any failure while writing the log is swallowed, so the message box below still
                // appears.
                using (StreamWriter wr = File.CreateText(errorLogPath))
                {
                    wr.WriteLine(DateTime.Now);
                    wr.WriteLine("------------------------------------------------------------------------------------");
                    wr.WriteLine(e.Exception.ToString());
                    wr.WriteLine("------------------------------------------------------------------------------------");
                    wr.WriteLine();
                }
            }
            catch { }

            MessageBox.Show("Unhandled Error :" + e.Exception.Message, Resources.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
