/*
 * Builds a starter data provider project on disk from the Template folder in the application
 * directory. Once the user confirms the dialog, it copies the template tree into a new folder
 * named after the chosen assembly. In file names and in .cs and .csproj contents, placeholder tags
 * are replaced by the assembly name or its last dotted segment. The copied project file then gets
 * its reference hint paths, RootNamespace and AssemblyName rewritten, a .csproj.user file is
 * written for debugging, and the folder is opened. The user file is written after the copy, which
 * never copies .user files from the template.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Xml;

namespace Belverel.DataSync.Studio.Actions
{
    /// <summary>
    /// Provides an action that creates a VS Solution containing a Data Provider template
    /// </summary>
    internal class ActionCreateDataProviderVSProject : UIAction
    {
        /// <summary>
        /// Placeholder for the class name prefix in .cs names and in file contents; in a .csproj
        /// file's name it is replaced by the full assembly name instead.
        /// </summary>
        private const string TEMPLATE_NAME_TAG = "_TEMPLATE_PROVIDER_";
        /// <summary>
        /// Placeholder replaced by the full assembly name in .cs and .csproj contents.
        /// </summary>
        private const string TEMPLATE_NAMESPACE_TAG = "_TEMPLATE_NAMESPACE_PROVIDER_";
        private const string TEMPLATE_DSPATH = @"C:\Program Files\Belverel\Data Synchronisation Studio 3.0";

        /// <summary>
        /// Returns Success only when the dialog is confirmed and every step finishes, and Failure
        /// when the dialog is cancelled. An exception from copying or writing reaches the caller
        /// after the finally block has reset the cursor.
        /// </summary>
        public override UIActionResult ExecuteAppAction(IUIContext state)
        {
            using (FCreateDataProviderVSProject form = new FCreateDataProviderVSProject())
            {
                if (form.ShowDialog(state.MainForm) == System.Windows.Forms.DialogResult.OK)
                {
                    try
                    {
                        // Set Cursor state to Busy
                        state.MainForm.Cursor = System.Windows.Forms.Cursors.WaitCursor;
                        
                        string templatePath = Path.Combine(Global.Instance.ApplicationDirectory, "Template");
                        string assemblyName = form.AssemblyName;
                        // The project goes into a subfolder named after the assembly, e.g. output
                        // folder Work and assembly Acme.Orders give Work\Acme.Orders.
                        string outputPath = Path.Combine(form.OutputPath, assemblyName);
                        
                        if (!Directory.Exists(outputPath))
                        {
                            Directory.CreateDirectory(outputPath);
                        }

                        //Create a Copy of the Project Template Directory
                        CopySourceFiles(templatePath, outputPath, assemblyName);

                        //Create User File with Debugging Search Paths Setup
                        CreateProjectUserFile(outputPath, assemblyName);

                        // Open the folder with the VS Project containing the Datasync Provider (the desktop's file manager; explorer.exe is Windows only)
                        ShellOpen.Open(state, outputPath);
                    }
                    finally
                    {
                        // Restore the cursor state
                        state.MainForm.Cursor = System.Windows.Forms.Cursors.Default;
                    }
                    return UIActionResult.Success;
                }
            }
            return UIActionResult.Failure;
        }

        /// <summary>
        /// Mirrors sourcePath into outputPath recursively, handling subfolders before the files of
        /// the current folder and skipping any folder named obj, case-insensitively, at every
        /// depth. File.Copy is called without overwrite, so copying into a folder that already
        /// holds one of these files throws IOException.
        /// </summary>
        private void CopySourceFiles(string sourcePath, string outputPath, string assemblyName)
        {
            var s = new DirectoryInfo(sourcePath);

            foreach (var d in s.GetDirectories())
            {
                // We should skip the "obj" folder.
                if (d.Name.ToLowerInvariant() == "obj")
                {
                    continue;
                }

                CopySourceFiles(d.FullName, Path.Combine(outputPath, d.Name), assemblyName);
            }

            // Create Output Path if it doesn't exist at this point
            if (!Directory.Exists(outputPath))
            {
                // Subfolder targets are first created here during recursion, and File.Copy needs
                // the directory to exist; a source folder with no files is still mirrored as an
                // empty folder.
                Directory.CreateDirectory(outputPath);
            }

            foreach (var file in s.GetFiles())
            {
                string extension = file.Extension.ToLowerInvariant();

                switch (extension)
                {
                    case ".dll":
                        break;
                    case ".pdb":
                        break;
                    case ".user":
                        break;
                    case ".csproj":
                        {
                            // With assembly Acme.Data.Orders, _TEMPLATE_PROVIDER_.csproj is copied
                            // as Acme.Data.Orders.csproj, the name tag inside its text becomes
                            // Orders, and the namespace tag becomes Acme.Data.Orders.
                            string name = file.Name.Replace(TEMPLATE_NAME_TAG, assemblyName);
                            File.Copy(file.FullName, Path.Combine(outputPath, name));
                            File.WriteAllText(Path.Combine(outputPath, name), 
                                File.ReadAllText(Path.Combine(outputPath, name))
                                .Replace(TEMPLATE_NAME_TAG, ClassNamePrefix(assemblyName))
                                .Replace(TEMPLATE_NAMESPACE_TAG, assemblyName));

                            // Fix up the Hint Paths in the csproj to look at the Application Directory for the supporting assemblies. 
                            var csproj = new XmlDocument();
                            csproj.Load(Path.Combine(outputPath, name));
                            var nsmg = new XmlNamespaceManager(csproj.NameTable);
                            // XPath needs a prefix bound to the MSBuild 2003 namespace, and
                            // elements outside that namespace are not matched, so in such a
                            // project file nothing below would change.
                            nsmg.AddNamespace("ns1", @"http://schemas.microsoft.com/developer/msbuild/2003");

                            // A HintPath whose text ends with one of the two core assembly file
                            // names, compared case-insensitively, is pointed at that file in the
                            // application directory; other references keep their paths.
                            foreach (XmlNode ndHintPaths in csproj.SelectNodes("//ns1:HintPath", nsmg))
                            {
                                if (ndHintPaths.InnerText.EndsWith("Belverel.DataSync.dll", StringComparison.OrdinalIgnoreCase))
                                {
                                    // This is pointing at the wrong place
                                    ndHintPaths.InnerText = Path.Combine(Global.Instance.ApplicationDirectory, "Belverel.DataSync.dll");
                                }

                                if (ndHintPaths.InnerText.EndsWith("Belverel.DataSync.Providers.dll", StringComparison.OrdinalIgnoreCase))
                                {
                                    // This is pointing at the wrong place
                                    ndHintPaths.InnerText = Path.Combine(Global.Instance.ApplicationDirectory, "Belverel.DataSync.Providers.dll");
                                }
                            }

                            // RootNamespace and AssemblyName are set to the full assembly name
                            // when present; an element that is missing is not added.
                            var rootNs = csproj.SelectSingleNode("//ns1:RootNamespace", nsmg);
                            if (rootNs != null)
                            {
                                rootNs.InnerText = assemblyName;
                            }

                            var assName = csproj.SelectSingleNode("//ns1:AssemblyName", nsmg);
                            if (assName != null)
                            {
                                assName.InnerText = assemblyName;
                            }

                            // Writes the edited XML back over the file that was just copied and
                            // tag-replaced.
                            csproj.Save(Path.Combine(outputPath, name));
                        }
                        break;
                    case ".cs":
                        {
                            // Unlike the project file, .cs names use the prefix, e.g.
                            // _TEMPLATE_PROVIDER_Reader.cs becomes OrdersReader.cs for
                            // Acme.Data.Orders.
                            string name = file.Name.Replace(TEMPLATE_NAME_TAG, ClassNamePrefix(assemblyName));
                            File.Copy(file.FullName, Path.Combine(outputPath, name));
                            File.WriteAllText(Path.Combine(outputPath, name), File.ReadAllText(Path.Combine(outputPath, name)).Replace(TEMPLATE_NAME_TAG, ClassNamePrefix(assemblyName)).Replace(TEMPLATE_NAMESPACE_TAG, assemblyName));
                        }
                        break;
                    default:
                        File.Copy(file.FullName, Path.Combine(outputPath, file.Name));
                        break;
                }
            }
        }

        /// <summary>
        /// Writes the user file, replacing any existing one, so that debugging the Debug|AnyCPU
        /// configuration starts the studio executable with -debug in the project's bin\Debug
        /// folder.
        /// </summary>
        private static void CreateProjectUserFile(string outputPath, string assemblyName)
        {
            // If we are going to start this assembly with debugging we need a user file then
            string[] lines =
            {
                @"<?xml version=""1.0"" encoding=""utf-8""?>",
                @"<Project ToolsVersion=""14.0"" xmlns=""http://schemas.microsoft.com/developer/msbuild/2003"">",
                "\t<PropertyGroup Condition=\"'$(Configuration)|$(Platform)' == 'Debug|AnyCPU'\">",
                "\t\t<StartAction>Program</StartAction>",
                "\t\t<StartProgram>" + Path.Combine(Global.Instance.ApplicationDirectory, "Belverel.DataSync.Studio.exe") + "</StartProgram>",
                "\t\t<StartWorkingDirectory>" + outputPath + @"\bin\Debug\</StartWorkingDirectory>",
                "\t\t<StartArguments>-debug</StartArguments>",
                "\t</PropertyGroup>",
                @"</Project>",
            };

            // The name lines up with the copied project file only when the template's project file
            // is named by the tag alone, since that tag becomes the full assembly name.
            File.WriteAllLines(Path.Combine(outputPath, String.Format("{0}.csproj.user", assemblyName)), lines);
        }

        /// <summary>
        /// Drops everything up to the first dot and recurses until no dot remains, e.g.
        /// Acme.Data.Orders → Data.Orders → Orders. A name without a dot is returned unchanged, and
        /// a trailing dot yields an empty string.
        /// </summary>
        private string ClassNamePrefix(string assemblyName)
        {
            // Strip off the NameSpace from the Assembly name
            if (assemblyName.Contains("."))
            {
                return ClassNamePrefix(assemblyName.Substring(assemblyName.IndexOf(".", StringComparison.Ordinal) + 1));
            }
            return assemblyName;
        }
    }
}
