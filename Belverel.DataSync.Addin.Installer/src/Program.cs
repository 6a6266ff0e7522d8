/*
 * Picks the wizard from the first command-line argument, compared case-insensitively: "UnInstall"
 * opens the uninstall wizard, and any other argument or none opens the install wizard. Unhandled
 * UI-thread exceptions are shown in an error message box.
 */
using System;
using System.Windows.Forms;

namespace Belverel.DataSync.Addin.Installer
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.ThreadException += new System.Threading.ThreadExceptionEventHandler(Application_ThreadException);

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            if (args != null && args.Length > 0 && args[0].Equals("Install", StringComparison.OrdinalIgnoreCase))
            {
                Application.Run(new FInstallWizard());
            }
            else if (args != null && args.Length > 0 && args[0].Equals("UnInstall", StringComparison.OrdinalIgnoreCase))
            {
                if (args.Length == 2)
                {
                    // With exactly two arguments, the second is taken as the add-in ID, and new
                    // Guid throws FormatException if it is not a valid GUID.
                    Application.Run(new FUnInstallWizard(new Guid(args[1])));
                }
                else
                {
                    // One argument, or more than two, leaves the ID as Guid.Empty.
                    Application.Run(new FUnInstallWizard());
                }
            }
            else
            {
                Application.Run(new FInstallWizard());    
            }
        }

        // Centrailized Try/Catch for Errors.
        static void Application_ThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
        {
            MessageBox.Show("Unhandled Error :" + e.Exception.Message, "Belverel.DataSync.Addin.Installer", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }      
    }
}
