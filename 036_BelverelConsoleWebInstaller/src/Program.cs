using System;
using System.Windows.Forms;

namespace Belverel.Console.Web.Installer
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Handles exceptions raised on the UI thread, so the form stays open after an error
            // instead of the process ending.
            Application.ThreadException += new System.Threading.ThreadExceptionEventHandler(Application_ThreadException);            
            Application.Run(new FInstaller());            
        }

        static void Application_ThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
        {
            var ex = e.Exception;
            if (ex != null)
            {
                string message = ex.Message;
                for (var innerException = ex.InnerException; innerException != null; innerException = innerException.InnerException)
                {
                    // Joins each inner exception message on its own line, outermost first.
                    message = string.Format("{0}\r\n{1}", message, innerException.Message);
                }
                // In a non-interactive session the exception is swallowed without any message.
                if (Environment.UserInteractive)
                {
                    MessageBox.Show(message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }     
            }
        }
    }
}
