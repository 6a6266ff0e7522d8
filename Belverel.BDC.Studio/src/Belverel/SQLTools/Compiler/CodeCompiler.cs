using System;
using System.Text;
using System.CodeDom.Compiler;
using System.Reflection;
using System.IO;
using System.Text.RegularExpressions;
using System.Collections.Generic;

namespace Belverel.SQLTools.Compiler
{
	public class CodeCompiler 
	{
        #region Public Properties

        /// <summary>
        /// Base type name taken from an Inherits directive; it stays null unless a directive or the
        /// caller sets it.
        /// </summary>
        private string inherits;

        public string Inherits
        {
            get { return inherits; }
            set { inherits = value; }
        }

        private string defaultNamespace;

        public string DefaultNamespace
        {
            get { return defaultNamespace; }
            set { defaultNamespace = value; }
        }

        private string className;

        public string ClassName
        {
            get { return className; }
            set { className = value; }
        }

        private string lanuguage;

        public string Lanuguage
        {
            get { return lanuguage; }
            set { lanuguage = value; }
        }

        /// <summary>
        /// Assembly names are stored without extension, and CompileClass appends .dll to each, so
        /// the default System becomes System.dll. Reference directives append to this list without
        /// filtering duplicates.
        /// </summary>
        private List<string> referencedAssembiles = new List<string>();

        public List<string> ReferencedAssembiles
        {
            get { return referencedAssembiles; }
            set { referencedAssembiles = value; }
        }

        /// <summary>
        /// Namespaces from Import directives are added after the default System, kept in the order
        /// they were added, duplicates included.
        /// </summary>
        private List<string> importNamespaces = new List<string>();

        public List<string> ImportNamespaces
        {
            get { return importNamespaces; }
            set { importNamespaces = value; }
        }

        #endregion

        /// <summary>
        /// Matches a line holding a &lt;%@ ... %&gt; block. ParseDirectives tests one line at a
        /// time, so a directive spread over several lines is not recognised even with the
        /// Singleline option.
        /// </summary>
        private static readonly Regex directiveRegEx = new Regex(@"<%@(.+)%>", RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.IgnoreCase);
        /// <summary>
        /// The captured value is made of characters such as word characters, dots, underscores and
        /// '#', so Namespace="System.Data" captures System.Data. A value containing a space or
        /// hyphen does not match at all, because the closing quote must follow the captured
        /// characters.
        /// </summary>
        private static readonly Regex importsRegEx = new Regex(@"Import Namespace=""([].[_#\w]*)""", RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.IgnoreCase);
        private static readonly Regex referenceRegEx = new Regex(@"Reference Assembly=""([].[_#\w]*)""", RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.IgnoreCase);
        /// <summary>
        /// Both Language="C#" and Language="VB.NET" fit this pattern.
        /// </summary>
        private static readonly Regex languageRegEx = new Regex(@"Language=""([].[_#\w]*)""", RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.IgnoreCase);
        private static readonly Regex inheritsRegEx = new Regex(@"Inherits=""([].[_#\w]*)""", RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.IgnoreCase);

        #region Constructor

        public CodeCompiler() 
        {
            lanuguage = "C#";
            defaultNamespace = "CodeCompiler";
            // Formatting a GUID's hash code with X8 always gives eight hex digits, for example
            // AutoClass_1A2B3C4D, so each instance starts with a freshly generated class name.
            className = string.Format("AutoClass_{0}", Guid.NewGuid().GetHashCode().ToString("X8"));
            ReferencedAssembiles.Add("System");
            ImportNamespaces.Add("System");
        }

        #endregion
        
        #region Public Methods

        /// <summary>
        /// Opens the template as text and closes it once generation finishes. A missing file makes
        /// OpenText throw.
        /// </summary>
        public string GenerateClass(string templateFileName)
        {
            using (StreamReader sr = System.IO.File.OpenText(templateFileName))
            {
                return GenerateClass(sr);
            }
        }

        /// <summary>
        /// Directives are parsed before the factory runs because a Language directive can change
        /// which compiler it returns. Returns null when Lanuguage names neither C# nor VB.NET.
        /// </summary>
        public string GenerateClass(StreamReader sr) 
        {
            //First Process any Compiler Directives
            string code = ParseDirectives(sr);

            DefaultCodeCompiler cc = CodeCompilerFactory();

            if (cc != null)
            {
                return cc.GenerateClass(this, code);
            }
            
            return null;
            
        }

        /// <summary>
        /// Compiles the generated Class
        /// </summary>
        /// <param name="code"></param>
        /// <param name="results"></param>
        /// <returns></returns>
        public Assembly CompileClass(string code, StringBuilder results) 
        {
            // Returns null without writing anything to results when the language is unknown.
            // Otherwise it appends the compiler's output lines and then each error text, one per
            // line.
            DefaultCodeCompiler cc = CodeCompilerFactory();

            if (cc != null)
            {
                //Output as a dll
                CompilerParameters compilerParams = new CompilerParameters();
                compilerParams.GenerateExecutable = false;
                // A class library rather than an executable, made available as an in-memory
                // Assembly so CreateInstance can use the returned object directly.
                compilerParams.GenerateInMemory = true;
                compilerParams.CompilerOptions = cc.CompilerOptions();
                
                //Add in the biolerplate references
                foreach (string assemblyName in ReferencedAssembiles)
                {
                    // Each stored name gets the extension added here, so a name already ending in
                    // .dll would get it twice.
                    compilerParams.ReferencedAssemblies.Add(assemblyName + ".dll");
                }
                
                // The provider is disposed after this single compilation, and a new one is
                // obtained from cc on every call.
                using (CodeDomProvider Compiler = cc.Compiler())
                {
                    //Compile the code
                    CompilerResults compilerResults = Compiler.CompileAssemblyFromSource(compilerParams, new string[1] { code });

                    foreach (string line in compilerResults.Output)
                        results.AppendFormat("{0} \r\n", line);


                    foreach (CompilerError err in compilerResults.Errors)
                        results.AppendFormat("{0} \r\n", err.ErrorText);

                    // Warnings count in Errors too, so only real errors make this return null.
                    if (!compilerResults.Errors.HasErrors)
                    {
                        results.Append("Build Completed Sucessfully.\r\n");
                        //Return the generated Assembly
                        return compilerResults.CompiledAssembly;
                    }
                }
            }
            return null;
        }

        public object CreateInstance(Assembly theAssembly)
        {
            string asm = string.Format("{0}.{1}", DefaultNamespace, ClassName);
            
            return theAssembly.CreateInstance(asm);
        }

        #endregion

        private DefaultCodeCompiler CodeCompilerFactory()
        {
            DefaultCodeCompiler defaultCompiler = null;

            // ToUpper lets c# and vb.net match as well. Any other value, including an empty
            // string, yields null, which both public callers turn into a null result.
            switch (Lanuguage.ToUpper())
            {
                case "C#":
                    defaultCompiler = new CSharpCodeCompiler();
                    break;

                case "VB.NET":
                    defaultCompiler = new VBNetCodeCompiler();
                    break;

            }
            return defaultCompiler;
        }

        #region Helper Functions

        /// <summary>
        /// Removes the Directives from the Raw Code File
        /// </summary>
        /// <param name="sr"></param>
        /// <returns></returns>
        private string ParseDirectives(StreamReader sr)
        {
            //Check whether we have any directives
            int DirectivesFoundCount = 0;

            // Non-directive lines are copied into a memory buffer that is then read back as one
            // string. ReadLine drops the original line endings and WriteLine writes the writer's
            // own newline instead.
            using (MemoryStream ms = new MemoryStream())
            using (StreamWriter writer = new StreamWriter(ms))
            {
           
                // Read in the markup that is not in a code block
                string lineInput = string.Empty;

                while ((lineInput = sr.ReadLine()) != null)
                {
                    // Empty lines are written back as blank lines, so the code keeps its vertical
                    // layout.
                    if (!String.IsNullOrEmpty(lineInput))
                    {
                        Match match = directiveRegEx.Match(lineInput);

                        // A line holding a directive is dropped whole, together with any code
                        // sharing that line.
                        if (match.Success)
                        {
                            ProcessDirectives(lineInput);
                            DirectivesFoundCount++;
                        }
                        else
                        {
                            writer.WriteLine(lineInput);
                        }
                    }
                    else
                    {
                        writer.WriteLine();
                    }
                }

                // Flushing before rewinding is required, or text still buffered in the writer
                // would be missing from what is read back.
                writer.Flush();
                ms.Seek(0L, System.IO.SeekOrigin.Begin);
                
                // Only a template with no directive lines at all gets defaults, through the
                // virtual LoadDefaultDirectives hook, which does nothing in this class.
                if (DirectivesFoundCount == 0)
                {
                    LoadDefaultDirectives();
                }

                using (StreamReader codeReader = new StreamReader(ms))
                {
                    return codeReader.ReadToEnd();
                }
            }
        }

        /// <summary>
        /// Sets up with some default Refereces when there are no Directives
        /// </summary>
        protected virtual void LoadDefaultDirectives()
        {
        }

        /// <summary>
        /// Tests the patterns in order and stops after an Import or a Reference, so any later
        /// attribute on that line is ignored. Inherits does not stop the checks, so one directive
        /// line can set both base type and language. A line matching none of the patterns has no
        /// effect.
        /// </summary>
        private void ProcessDirectives(string line)
        {

            Match m = importsRegEx.Match(line);
            if (m.Success)
            {
                ImportNamespaces.Add(m.Result("$1"));
                return;
            }

            m = referenceRegEx.Match(line);
            if (m.Success)
            {
                ReferencedAssembiles.Add(m.Result("$1"));
                return;
            }

            m = inheritsRegEx.Match(line);
            if (m.Success)
            {
                Inherits = m.Result("$1");
            }
            
            m = languageRegEx.Match(line);
            if (m.Success) {
                Lanuguage = m.Result("$1").ToUpper();
            }           
        }

        #endregion


    }
}
