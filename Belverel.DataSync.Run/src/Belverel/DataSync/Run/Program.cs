using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using System.Security.Principal;
using System.ComponentModel;
using System.Reflection;
using System.Threading;
using Belverel.Licensing;
using Mono.Options;
using System.Runtime.CompilerServices;

namespace Belverel.DataSync.Run
{
    [LicenseProvider(typeof(MyLicenseProvider))]
    class Program
    {
        public static int Return_Value = 0;

        [STAThread]
        static int Main(String[] args)
        {
            //Check Licenses Valid                                    
            if (Activation_ValidateLicense() == false)
            {
                // Unattended scheduled runs are not interactive, so no message box blocks them.
                // Mono's UserInteractive is always false: there an X display stands for the desktop.
                if (Environment.UserInteractive || Environment.GetEnvironmentVariable("DISPLAY") != null)
                {
                    MessageBox.Show("No Valid License Found! \n\n Please Register Data Synchronisation Studio.", Global.Instance.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }

                return Return_Value;
            }

            string windowState = FormWindowState.Normal.ToString();
            bool execute = false;

            // -execute takes no value; -window takes a value, e.g. -window:minimize as written by
            // the scheduled task. Unmatched arguments, such as the project file, come back as
            // extra.
            var options = new OptionSet() {
                { "e|execute",  v => execute = true },
                { "w|window=",  v => windowState = v },
            };

            List<string> extra = options.Parse(args);

            Application.ThreadException += new ThreadExceptionEventHandler(Application_ThreadException);
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Processes pending messages before the main form starts.
            Application.DoEvents();

            //This has to happen before anything hits the dlls in the AppDomain
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;

            Application.Run(new FMain(extra.ToArray(), execute, windowState));
            return Return_Value;
        }
 
        /// <summary>
        /// Joins the messages of the whole inner-exception chain, one per line, for a single error
        /// box.
        /// </summary>
        static void Application_ThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
        {
            Exception ex = e.Exception;
            if (ex != null)
            {
                String txt = ex.Message;
                var innerException = ex.InnerException;
                while (innerException != null)
                {
                    txt = String.Format("{0}\r\n{1}", txt, innerException.Message);
                    innerException = innerException.InnerException;
                }

                // Mono's UserInteractive is always false: there an X display stands for the desktop.
                if (Environment.UserInteractive || Environment.GetEnvironmentVariable("DISPLAY") != null)
                {
                    MessageBox.Show(txt, Global.Instance.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        [System.Diagnostics.DebuggerStepThrough]
        static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            string folderPath = Path.GetDirectoryName(typeof(Program).Assembly.Location);

            //This handler is called only when the common language runtime tries to bind to the assembly and fails.             
            string[] files = Directory.GetFiles(folderPath, "*.dll");

            // Assemblies in this list are never loaded through this handler.
            Dictionary<string, string> excludedAssemblies = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            excludedAssemblies.Add("ActiproSoftware.Shared.Net20.dll", null);
            excludedAssemblies.Add("ActiproSoftware.SyntaxEditor.Net20.dll", null);
            excludedAssemblies.Add("ActiproSoftware.SyntaxEditor.Addons.DotNet.Net20.dll", null);
            excludedAssemblies.Add("ActiproSoftware.UIStudio.Bar.Net20.dll", null);
            excludedAssemblies.Add("ActiproSoftware.UIStudio.Dock.Net20.dll", null);
            excludedAssemblies.Add("ActiproSoftware.UIStudio.NavigationBar.Net20.dll", null);
            excludedAssemblies.Add("ActiproSoftware.WinUICore.Net20.dll", null);
            excludedAssemblies.Add("Belverel.DataSync.Synchronization.dll", null);
            excludedAssemblies.Add("Belverel.DataSync.dll", null);

            foreach (string dllPath in files)
            {
                string fileName = Path.GetFileName(dllPath);

                if (!excludedAssemblies.ContainsKey(fileName))
                {
                    try
                    {
                        Assembly dll = Assembly.LoadFile(dllPath);
                        // Only the simple name part of args.Name is compared, so a request
                        // carrying version or culture still matches here.
                        if (dll.GetName().Name.Equals(new AssemblyName(args.Name).Name))
                        {
                            return dll;
                        }
                    }
                    catch (ReflectionTypeLoadException)
                    {
                        // Skip this assembly
                    }
                    catch (BadImageFormatException)
                    {
                        // Skip this assembly
                    }
                }
            }
            // Null lets the runtime report the original load failure.
            return null;
        }

        /// <summary>
        /// Any exception from the provider counts as no licence; only a trial or standard edition
        /// licence passes.
        /// </summary>
        public static bool Activation_ValidateLicense()
        {
            License license = null;
            try
            {               
                MyLicenseProvider myLicenseProvider = new MyLicenseProvider();
                license = myLicenseProvider.GetLicense(null, typeof(Program), null, false);
            }
            catch
            {
                //Swallow Licensing Problems!
                return false;
            }

            // accept only valid licenses, thus rendering component inactive when validation check fails
            if (license is TrialLicense) return true;
            if (license is StdEditionLicense) return true;

            return false;
        }
    }
}
