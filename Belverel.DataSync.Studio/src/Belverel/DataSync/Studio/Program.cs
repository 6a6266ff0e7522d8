/*
 * Starts the desktop studio: it attaches assembly-resolve and unhandled-exception hooks, then
 * prepares the process before running the main form. That preparation covers command-line
 * overrides, extra debug assemblies, removal of "__" connector folders, mapping rules, background
 * cache clearing and the parser service. A splash form runs on a pool thread and shares an
 * AutoResetEvent with FMain, which is signalled once FMain has been constructed. UI-thread
 * exceptions are logged and then shown in a dialog chosen by exception type, while domain-wide
 * unhandled exceptions are only logged. Both logging methods append to a monthly text file in the
 * user's Personal folder and swallow any SystemException raised while writing.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using System.Windows.Forms;
using ActiproSoftware.SyntaxEditor;
using Belverel.DataSync.Engine;
using Belverel.Licensing;
using Task = System.Threading.Tasks.Task;

namespace Belverel.DataSync.Studio
{
    static class Program
    {
        [STAThread]
        private static void Main(string[] commandline)
        {
            // Handle unexpected exceptions
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            // Keeping the startup work in a separate method means the types it references are
            // loaded only when Start is JIT-compiled, which is after the resolve handler above is
            // attached.
            Start(commandline);
        }

        private static void Start(string[] commandline)
        {
            AssemblyVerifier.VerifyAssembly();

            // Exceptions raised on the WinForms message loop go to logging and a custom dialog
            // instead of the default WinForms error box.
            Application.ThreadException += Application_ThreadException;
            Application.EnableVisualStyles();
            // This must run before any window is created, which is why it comes before the splash
            // task starts.
            Application.SetCompatibleTextRenderingDefault(false);
            DataSyncSession.SetInteractiveMode(true);

            // The event starts unsignalled, and the same handle goes to both the splash form and
            // FMain.
            EventWaitHandle splashScreenWaitHandle = new AutoResetEvent(false);
            // The splash runs its own modal loop on another thread, so the main thread keeps
            // loading while it is visible.
            Task.Run(() => { ShowSplashScreen(splashScreenWaitHandle); });
            Application.DoEvents();

            // Reads "-registry" or "-r" from the full process arguments rather than the
            // commandline parameter, and sets the variable in process scope only, so nothing is
            // persisted.
            string registryOverride = CommandLineParser.GetCommandLineValue(Environment.GetCommandLineArgs(), "registry", "r", null, null);
            if (!string.IsNullOrEmpty(registryOverride))
            {
                Environment.SetEnvironmentVariable("DATASYNCREGISTRYPATH", registryOverride, EnvironmentVariableTarget.Process);
            }

            // A non-null result yields a directory whose *.dll files are loaded, unless it is the
            // folder holding this assembly, compared case-insensitively.
            string debugOverride = CommandLineParser.GetCommandLineValue(Environment.GetCommandLineArgs(), "debug", "d", Environment.CurrentDirectory, null);
            if (debugOverride != null)
            {
                string localAssemblyPath = Path.GetDirectoryName(typeof (Program).Assembly.Location);

                if (!debugOverride.Equals(localAssemblyPath, StringComparison.OrdinalIgnoreCase))
                {
                    string[] files = Directory.GetFiles(debugOverride, "*.dll");

                    foreach (string file in files)
                    {
                        AssemblyResolver.LoadAssembly(file);
                    }
                }
            }

            // Subfolders of the connector folder whose names start with "__" are removed
            // recursively. A failed delete, such as one blocked by a locked file, is ignored, and
            // the folder is tried again on the next start.
            foreach (string directory in Directory.GetDirectories(ProductInfo.ConnectorPath))
            {
                DirectoryInfo d = new DirectoryInfo(directory);

                if (d.Name.StartsWith("__"))
                    try { Directory.Delete(d.FullName, true); }
                    catch (SystemException) { }
            }

            // Mapping rules are in place before FMain is constructed.
            LoadMappingRules();

            // Returns at once, because the deletion runs on a pool thread that Start never waits
            // for.
            ClearDSCacheFolder();

            SemanticParserService.Start();

            // FMain receives the original Main arguments, not the process-wide ones read above.
            using (FMain form = new FMain(commandline, splashScreenWaitHandle))
            {
                // Signalled only after FMain's constructor has returned.
                splashScreenWaitHandle.Set();
                Application.DoEvents();
                
                // If the constructor disposed the form, no message loop runs and Start goes
                // straight on to stop the parser service.
                if (!form.IsDisposed)
                {
                    form.Show();
                    form.Activate();
                    Application.Run(form);
                }
            }

            // IOException and PlatformNotSupportedException from stopping the service are ignored
            // so that shutdown completes.
            try
            {
                SemanticParserService.Stop();
            }
            catch (IOException)
            {      
            }
            catch (PlatformNotSupportedException)
            {
            }
        }

        private static void ShowSplashScreen(EventWaitHandle handle)
        {
            // Mono's WinForms drives X11 and Pango from one UI thread only: a splash on a second UI
            // thread garbles or crashes the main window's text there, so no splash is shown under Mono.
            if (Type.GetType("Mono.Runtime") != null) return;

            using (FSplash splash = new FSplash(handle))
            {
                splash.ShowDialog();
            }
        }

        private static void LoadMappingRules()
        {
            // The user rules file is optional; when it is missing, UserRules is left unchanged. A
            // parse error is logged but not shown, and system rules are still loaded afterwards.
            if (File.Exists(Global.Instance.UserMappingRulesFileName))
            {
                try
                {
                    MappingRulesDatabase.Current.UserRules = MappingRuleSerializer.FromXml(new System.Xml.XmlTextReader(Global.Instance.UserMappingRulesFileName));
                }
                catch (Exception ex)
                {
                    LogApplicationException(ex);
                }
            }

            try
            {
                // System rules are read from an internal resource rather than a file on disk.
                MappingRulesDatabase.Current.SystemRules = MappingRuleSerializer.FromXml(new System.Xml.XmlTextReader(InternalResourceResolver.GetResource(Global.Instance.SystemMappingRulesFileName)));
            }
            catch (Exception ex)
            {
                LogApplicationException(ex);
            }
        }

        /// <summary>
        /// Tries the internal resolver first and the satellite lookup second. Returning null lets
        /// the runtime report the load failure as usual, and DebuggerStepThrough keeps the debugger
        /// from stepping into this frequent callback.
        /// </summary>
        [DebuggerStepThrough]
        private static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            Assembly assembly;
            assembly = GetInternalAssembly(args.Name);

            if (assembly != null)
                return assembly;

            assembly = GetSatelliteAssembly(args.Name);

            if (assembly != null)
                return assembly;

            return null;
        }

        private static Assembly GetInternalAssembly(string name)
        {
            Assembly assembly = InternalAssemblyResolver.ResolveAssembly(name);

            if (assembly != null)
                return assembly;

            return null;
        }

        private static Assembly GetSatelliteAssembly(string name)
        {
            // Type.GetType gives null when this type cannot be found, and in that case the method
            // falls through to null.
            Type ar = Type.GetType("Belverel.DataSync.AssemblyResolver, Belverel.DataSync");

            if (ar != null)
            {
                // Calls the public static ResolveAssembly by reflection, and any result that is
                // not an Assembly becomes null through the "as" cast.
                Assembly assembly = ar.InvokeMember("ResolveAssembly", BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.Static, null, ar, new object[] { name }) as Assembly;

                if (assembly != null)
                    return assembly;
            }

            return null;
        }

        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject is typed as object, so a thrown value that is not an Exception is
            // not logged; this handler never shows a dialog.
            if (e.ExceptionObject is Exception ex)
            {
                LogApplicationException(ex);
            }
        } 

        private static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            // Logging happens before the dialog so the record exists even if showing the dialog
            // fails.
            LogApplicationException(e.Exception);
            Application_ThreadExceptionShow(sender, e);
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private static void Application_ThreadExceptionShow(object sender, ThreadExceptionEventArgs e)
        {
            FDataTransformException fdnw;

            // With no open form, the exception is only logged and traced, never shown.
            if (Application.OpenForms.Count > 0)
            {
                // When called off the UI thread, the call is re-run synchronously on the thread
                // that owns the first open form and then returns.
                if (Application.OpenForms[0].InvokeRequired)
                {
                    Application.OpenForms[0].Invoke(new Action<object, ThreadExceptionEventArgs>(Application_ThreadExceptionShow), new object[] { sender, e });
                    return;
                }

                Exception ex = e.Exception;

                if (ex != null)
                {
                    ExceptionWrapper<Exception> ew = new ExceptionWrapper<Exception>(ex);

                    Trace.TraceError(ew.FormattedMessage);
                    
                    // The checks run in order, DataTransformException first, then
                    // CompileException, and the generic dialog covers everything else. Each dialog
                    // is modal to the first open form and is disposed when closed.
                    if (ex is DataTransformException dex)
                    {
                        using (fdnw = new FDataTransformException(new ExceptionWrapper<DataTransformException>(dex)))
                            fdnw.ShowDialog(Application.OpenForms[0]);
                    }
                    else if (ex is CompileException cex)
                    {
                        using (FCompileError ce = new FCompileError(cex) { Text = ex.Message })
                        {
                            ce.ShowDialog(Application.OpenForms[0]);
                        }
                    }
                    else
                    {
                        using (FApplicationException fdne = new FApplicationException(ew))
                        {
                            fdne.ShowDialog(Application.OpenForms[0]);
                        }
                    }
                }
            }
        }

        public static void LogApplicationException(Exception e)
        {
            try
            {
                // Empty strings stand in when no project is loaded or a side has no data, so the
                // header line is still written.
                string projectFileNamePath = string.Empty;
                string sourceDataType = string.Empty;
                string destDataType = string.Empty;

                if (Project.Current != null)
                {
                    projectFileNamePath = Project.Current.FileName;
                }

                if (Project.Current != null && Project.Current.SourceData != null)
                {
                    sourceDataType = Project.Current.SourceData.GetType().FullName;
                }

                if (Project.Current != null && Project.Current.DestData != null)
                {
                    destDataType = Project.Current.DestData.GetType().FullName;
                }

                // The year-month stamp in the name gives one log file per month, such as
                // DATASYNCSTUDIO-ERROR-yyyy-MM.txt with the current values filled in.
                using (StreamWriter sw = File.AppendText(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), $"DATASYNCSTUDIO-ERROR-{DateTime.Now:yyyy-MM}.txt")))
                {
                    // The header holds a millisecond timestamp, the project file, and the full
                    // type names of the source (A) and destination (B) data.
                    sw.WriteLine("{0:yyyy-MM-dd HH:mm:ss.fff} Project:{1}, A:{2}, B:{3}", DateTime.Now, projectFileNamePath, sourceDataType, destDataType);
                    sw.WriteLine("------------------------------------------------------------------------------------");
                    sw.WriteLine(e);
                    // Walks the InnerException chain and writes each level after a blank line
                    // until it reaches null.
                    Exception q = e.InnerException;
                    while (q != null)
                    {
                        sw.WriteLine();
                        sw.WriteLine(q);
                        q = q.InnerException;
                    }
                    sw.WriteLine("------------------------------------------------------------------------------------");
                    sw.WriteLine();
                }
            }
            catch (SystemException)
            {
            }
        }

        public static void LogApplicationMessage(string message)
        {
            try
            {
                Trace.TraceError(message);
                // Unlike LogApplicationException, this also writes to Trace, and it stamps the
                // entry with DateTime's default format.
                using (StreamWriter sw = File.AppendText(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), $"DATASYNCSTUDIO-ERROR-{DateTime.Now:yyyy-MM}.txt")))
                {
                    sw.WriteLine(DateTime.Now);
                    sw.WriteLine("------------------------------------------------------------------------------------");
                    sw.WriteLine(message);
                    sw.WriteLine("------------------------------------------------------------------------------------");
                    sw.WriteLine();
                }
            }
            catch (SystemException)
            {
            }
        }

        private static void ClearDSCacheFolder()
        {
            Task.Run(() =>
            {
                DirectoryInfo dir = new DirectoryInfo(ProductInfo.CachePath);
                // Only *.dscache files directly in the cache folder are matched; subfolders are
                // not searched.
                var files = dir.GetFiles("*.dscache");

                foreach (var f in files)
                {
                    try
                    {
                        // Each file is deleted separately, so one locked file does not stop the
                        // rest from being removed.
                        File.Delete(f.FullName);
                    }
                    catch (IOException)
                    {
                        // Ignore it, because we don't want to error if we can't clear the cache.   
                    }
                }
            });
        }
    }
}
