/*
 * Starts the application. It installs handlers for unhandled exceptions, then runs a command-line
 * action and exits if the arguments name one. Otherwise it shows the splash screen, then the main
 * window and its message loop. Both exception handlers show an error dialog unless
 * FilterUnhandledException says to ignore the exception.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using Belverel.SQLTools.CommandLine;

namespace Belverel.SQLTools.Explorer
{
    class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(Program.CurrentDomain_UnhandledException);
            Application.ThreadException += new ThreadExceptionEventHandler(Program.Application_ThreadException);

            Application.EnableVisualStyles();
            Application.DoEvents();

            // When the arguments give an action, no window opens. A failing action only has its
            // message written to the console before the program returns.
            CommandLineAction action = CommandLineFactory.GetAction(args);
            if (action != null)
            {
                try
                {
                    action.Execute();
                }
                catch (Exception ex)
                {
                    Console.Write(ex.Message);
                }
                
                return;
            }

            using (FSplash frmSplash = new FSplash())
            {
                frmSplash.ShowDialog();
            }

            using (FMain frmMain = new FMain(args))
            {
                Application.DoEvents();

                // The main form may already be disposed once its constructor has run; in that case
                // no message loop is started.
                if (!frmMain.IsDisposed)
                {
                    frmMain.Show();
                    frmMain.Activate();
                    frmMain.ConnectFirstServer();

                    Application.Run(frmMain);
                }
            }
        }

        static void ShowSplashScreen(EventWaitHandle handle)
        {
            using (var p = new FSplash(handle))
            {
                p.ShowDialog();
            }
        }

        static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            if (!FilterUnhandledException(e.ExceptionObject as Exception))
            {
                using (ErrorDisplay frmErrorDisplay = new ErrorDisplay(e.ExceptionObject as Exception))
                {
                    frmErrorDisplay.ShowDialog();
                }
            }
        }

        static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            if (!FilterUnhandledException(e.Exception))
            {
                using (ErrorDisplay frmErrorDisplay = new ErrorDisplay(e.Exception))
                {
                    frmErrorDisplay.ShowDialog();
                }
            }
        }

        /// <summary>
        /// Returning true means the exception is ignored. Null exceptions, thread aborts and
        /// disposed objects are always ignored. The rest are matched by the exact start of their
        /// message text, so a differently worded or localized message is not filtered out.
        /// </summary>
        static bool FilterUnhandledException(Exception e)
        {
            if (e == null)
            {
                return true;
            }

            if (e is System.Threading.ThreadAbortException)
            {
                return true;
            }

            if (e is System.ObjectDisposedException)
            {
                return true;
            }

            if (e.Message.StartsWith("Object reference not set to an instance of an object."))
            {
                return true;
            }

            if (e.Message.StartsWith("'child' is not a child control of this parent."))
            {
                return true;
            }

            if (e.Message.StartsWith("A generic error occurred in GDI+"))
            {
                return true;
            }

            return false;
        }
    }
}
