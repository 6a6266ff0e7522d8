using System;
using System.Windows.Forms;
using System.Threading;

namespace SQLServerQuickStart
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // Subscribed before Application.Run so that exceptions thrown on the UI thread reach
            // this handler.
            Application.ThreadException += new ThreadExceptionEventHandler(Application_ThreadException);
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new FMain());
        }

        private static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            var excep = e.Exception;

            if(excep != null)
            {
                var msg = excep.Message;

                // Appends each inner exception's message on its own line, outermost first, so
                // nested causes stay visible.
                for(var inner = excep.InnerException; inner != null; inner = inner.InnerException)
                    msg = string.Format("{0}\r\n{1}", msg, inner.Message);

                // The box is shown only in an interactive session; otherwise the error is dropped
                // without notice.
                // Mono's UserInteractive is always false: there an X display stands for the desktop.
                if (Environment.UserInteractive || Environment.GetEnvironmentVariable("DISPLAY") != null)
                    MessageBox.Show(msg, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
