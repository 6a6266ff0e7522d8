using System;
using System.Threading;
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
            // Mono's WinForms context keeps to itself an exception thrown after an await in an
            // event handler, where Windows raises it as a thread exception: so it is wrapped there.
            if (Type.GetType("Mono.Runtime") != null)
            {
                WindowsFormsSynchronizationContext.AutoInstall = false;
                SynchronizationContext.SetSynchronizationContext(new ThreadExceptionContext(new WindowsFormsSynchronizationContext()));
            }
            Application.Run(new FInstaller());            
        }

        /// <summary>
        /// Posts through the given context and hands an exception from a posted callback to
        /// Application.ThreadException.
        /// </summary>
        class ThreadExceptionContext : SynchronizationContext
        {
            private readonly SynchronizationContext inner;

            public ThreadExceptionContext(SynchronizationContext inner) { this.inner = inner; }

            public override void Post(SendOrPostCallback d, object state) => inner.Post(s => { try { d(s); } catch (Exception ex) { Application.OnThreadException(ex); } }, state);

            public override void Send(SendOrPostCallback d, object state) => inner.Send(d, state);

            public override SynchronizationContext CreateCopy() => this;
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
                // Mono's UserInteractive is always false: there an X display stands for the desktop.
                if (Environment.UserInteractive || Environment.GetEnvironmentVariable("DISPLAY") != null)
                {
                    MessageBox.Show(message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }     
            }
        }
    }
}
