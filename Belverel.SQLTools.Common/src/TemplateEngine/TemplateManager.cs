/*
 * Turns a text template into a compiled C# class and keeps it per file name. CompileTemplate reads
 * the template and lets a subclass write the class and method frame through the four abstract
 * Write hooks. Literal text becomes writer.Write calls and <% %> blocks become code, and the
 * temporary source is compiled in memory. GetInstanceOfEngine compiles a file on its first
 * request, stores the assembly in a TemplateEngine under that name, and creates a new instance
 * from it on each call. Dispose empties the cache.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.CodeDom.Compiler;
using System.Collections;
using System.Reflection;
using System.Runtime.Serialization;
using Microsoft.CSharp;

namespace Belverel.SQLTools.Common.TemplateEngine
{
	public abstract class TemplateManager : IDisposable
	{
		/// <summary>
		/// Maps template file name to TemplateEngine. Keys compare as exact strings, so one file
		/// reached through two different path strings is compiled and stored twice.
		/// </summary>
		protected Hashtable m_templateEngines = new Hashtable();
		public Hashtable TemplateEngines { get { return( m_templateEngines ); } }	

		protected TemplateManager() 
		{
		}

		/// <summary>
		/// CompileTemplate calls these hooks in this order: class start, then any &lt;include&gt;
		/// text, method start, the template body statements, method end and class end. Together
		/// they must produce source that compiles around the body.
		/// </summary>
		protected abstract void WriteClassStart(StreamWriter sw, string objectNameSpace, string objectClassName, string baseClass);
		protected abstract void WriteMethodStart(StreamWriter sw, string objectNameSpace, string objectClassName, string baseClass);
		protected abstract void WriteMethodEnd(StreamWriter sw, string objectNameSpace, string objectClassName, string baseClass);
		protected abstract void WriteClassEnd(StreamWriter sw, string objectNameSpace, string objectClassName, string baseClass);

		/// <summary>
		/// Drops the cached engine so the next GetInstanceOfEngine call with compile arguments
		/// compiles the file again; Hashtable.Remove ignores a name that is not cached.
		/// </summary>
		public void RemoveInstanceOfEngine(string templateFileName)
		{
			this.TemplateEngines.Remove( templateFileName );
		}

		public bool Exists( string templateFileName ) 
		{ 
			return( this.TemplateEngines.ContainsKey( templateFileName ) );
		}

		/// <summary>
		/// Looks only in the cache and never compiles. A name that was not compiled earlier raises
		/// TemplateEngineNotFoundException with the file name as its message.
		/// </summary>
		public object GetInstanceOfEngine( string templateFileName )
		{
			try
			{
				if ( !TemplateEngines.Contains( templateFileName ) ) 
					throw new TemplateEngineNotFoundException( templateFileName );
			
				TemplateEngine te = (TemplateEngine) TemplateEngines[ templateFileName ];
			
				return( te.GetInstance() );
			}
			catch( Exception )
			{
				throw;
			}
		}
		
		/// <summary>
		/// Uses the full type name of StreamWriterTemplateBase as the base class of the generated
		/// class.
		/// </summary>
		public object GetInstanceOfEngine(string templateFileName, string objectNameSpace, string objectClassName)
		{
			return( GetInstanceOfEngine( templateFileName, objectNameSpace, objectClassName, typeof(StreamWriterTemplateBase).FullName ) );
		}

		public object GetInstanceOfEngine(string templateFileName, string objectNameSpace, string objectClassName, string baseClass)
		{
		    return ( GetInstanceOfEngine( templateFileName, objectNameSpace, objectClassName, baseClass, null ) );
		}

		public object GetInstanceOfEngine(string templateFileName, string objectNameSpace, string objectClassName, string baseClass, string[] referencedAssemblies)
		{
			// Compiles only on a cache miss. Once an entry is stored, this method reuses it
			// without reading the file again; the file's last write time is only recorded in the
			// engine.
			if ( !TemplateEngines.Contains( templateFileName ) )
			{
				Assembly asm = this.CompileTemplate( templateFileName, objectNameSpace, objectClassName, baseClass, referencedAssemblies );
				this.TemplateEngines.Add( templateFileName, new TemplateEngine( asm, objectNameSpace,
					objectClassName, File.GetLastWriteTime(templateFileName) ) );
			}
			
			TemplateEngine te = (TemplateEngine)TemplateEngines[templateFileName];
			// Each call returns a new object from the cached assembly.
			return( te.GetInstance() );
		}

		public Assembly CompileTemplate(string templateFile, string objectNameSpace, string objectClassName, string baseClass)
		{
			return ( CompileTemplate( templateFile, objectNameSpace, objectClassName, baseClass, null ) );
		  }

		/// <summary>
		/// Opens the file and hands a reader to the stream overload; both are closed when
		/// compilation returns or throws.
		/// </summary>
		public Assembly CompileTemplate(string templateFile, string objectNameSpace, string objectClassName, string baseClass, string[] referencedAssemblies)
		{
			using(FileStream rsfile = File.OpenRead(templateFile))
			{
				using( StreamReader sr = new StreamReader( rsfile ) )
				{
					return CompileTemplate( sr, objectNameSpace, objectClassName, baseClass, referencedAssemblies );
				}
			}
		}

		public virtual Assembly CompileTemplate(StreamReader sr, string objectNameSpace, string objectClassName, string baseClass)
		{
			return ( CompileTemplate( sr, objectNameSpace, objectClassName, baseClass, null ) );
		}

		public virtual Assembly CompileTemplate(StreamReader sr, string objectNameSpace, string objectClassName, string baseClass, string[] referencedAssemblies)
		{
            // The temporary .cs file belongs to a TempFileCollection, which deletes it on dispose,
            // after the compile and the error path have read it.
            using (var tempFiles = new TempFileCollection()) {
                string tempFile = tempFiles.AddExtension("cs");
			
                using(StreamWriter sw = File.CreateText(tempFile))
                {
                    this.WriteClassStart( sw, objectNameSpace, objectClassName, baseClass );

                    // Now read the entire template so we can grab any <include> sections and place them on the top of the file
                    string template = sr.ReadToEnd();
                    // Each <include>...</include> body is copied out before the method start; with
                    // TemplateWriter it lands inside the class after the constructor, so it can
                    // hold fields or helper methods. The match is non-greedy, so several include
                    // blocks are found separately, and the tags are then removed so their text is
                    // not emitted again as a literal.
                    foreach (Match m in Regex.Matches(template, @"<include>([-\]\\!""£$%^&*()_+=|{}[#';:@~.,<>/?+\w\s]+?)</include>", RegexOptions.Multiline | RegexOptions.IgnoreCase) )
                    {
                        sw.WriteLine(m.Result("$1"));
                    }
                    template = Regex.Replace(template,@"<include>([-\]\\!""£$%^&*()_+=|{}[#';:@~.,<>/?+\w\s]+?)</include>",
                        string.Empty,RegexOptions.IgnoreCase |RegexOptions.Multiline);

                    this.WriteMethodStart( sw, objectNameSpace, objectClassName, baseClass );
                    // last marks where the next literal starts; index is where the search for the
                    // next opener begins.
                    int last = 0;
                    int index = 0;
                    // Scans for each "<%" and pairs it with the next "%>". An opener with no
                    // closer ends the scan; that text falls through to the trailing
                    // literal write after the loop.
                    while( ( index = template.IndexOf( "<%", index ) ) > -1 )
                    {
                        // For "Hi <%= Table.Name %>!" the opener is at 3 and the close at 18. "Hi
                        // " is written as a literal, Table.Name as an expression, and "!" by the
                        // trailing write after the loop.
                        int close = template.IndexOf( "%>", index );

                        if ( close > -1 )
                        {
                            // Skips the literal when two blocks touch, so no empty Write is
                            // emitted between them.
                            if ( (index - last ) > 0 )
                            {
                                // Text between blocks becomes a string literal. CR is dropped;
                                // backslashes, quotes, LF and tab are escaped.
                                sw.WriteLine( string.Format("\t\t\twriter.Write(\"{0}\");", template.Substring( last, index - last).Replace("\r","").Replace("\\","\\\\").Replace("\"","\\\"").Replace("\n","\\n").Replace("\t", "\\t") ) );
                            }
                            // Takes the text between the markers and trims it. A leading "=" makes
                            // it an expression passed to writer.Write. Anything else is copied as
                            // a statement line, so it must be valid C# for the method body,
                            // including its own semicolons.
                            string outString = template.Substring( index + 2, close - index - 2 ).Trim();
                            if ( ( outString != null ) && ( outString.Length > 0 ) && outString.StartsWith("=") )
                            {
                                sw.WriteLine( string.Format("\t\t\twriter.Write({0});", outString.Substring( 1 ).Trim() ) );
                            }
                            else
                            {
                                sw.WriteLine( "\t\t\t" + outString.Trim());
                            }
                            // Resumes after "%>", and last moves there too, so the next literal
                            // starts at the end of this block.
                            index = close + 2;
                        }
                        else
                            break;
                        last = index;
                    }
                    // Writes the rest of the template after the last closed block, escaped the
                    // same way. This runs even when the rest is empty, emitting writer.Write(""),
                    // and it also carries any unclosed "<%" text as a literal.
                    sw.WriteLine( string.Format("\t\t\twriter.Write(\"{0}\");", template.Substring( last, template.Length - last).Replace("\r","").Replace("\\","\\\\").Replace("\"","\\\"").Replace("\n","\\n").Replace("\t", "\\t"))  );
                    this.WriteMethodEnd( sw, objectNameSpace, objectClassName, baseClass );

                    this.WriteClassEnd( sw, objectNameSpace, objectClassName, baseClass );
                }

                var compilerParameters = new CompilerParameters {
                    GenerateExecutable = false,
                    GenerateInMemory = true
                };
                // Base references for the generated code. GetType().Assembly is the assembly of
                // the runtime type, so a subclass in another assembly makes its own types
                // available to templates.
                compilerParameters.ReferencedAssemblies.Add("System.dll");
                compilerParameters.ReferencedAssemblies.Add("System.Data.dll");
                compilerParameters.ReferencedAssemblies.Add("System.Xml.dll");
                compilerParameters.ReferencedAssemblies.Add("System.Windows.Forms.dll");
                compilerParameters.ReferencedAssemblies.Add(GetType().Assembly.Location);
			
                // Caller-supplied references are added after the defaults; null means none.
                if ( referencedAssemblies != null )
                {
                    foreach( string assembly in referencedAssemblies )
                    {
                        compilerParameters.ReferencedAssemblies.Add(assembly);
                    }
                }

                ICodeCompiler compiler = new CSharpCodeProvider().CreateCompiler();

                CompilerResults result = compiler.CompileAssemblyFromFile( compilerParameters, tempFile );

                // Only real errors fail the compile; warnings also sit in Errors. The generated source
                // is attached to the exception so reported line numbers can be matched to it.
                if( ( result == null ) || ( result.Errors.HasErrors ) )
                {
                    if( result != null ) 
                    {
                        using( StreamReader osr = File.OpenText(tempFile) ) 
                        {
                            throw new TemplateEngineCompilationException(result, osr.ReadToEnd());
                        }
                    } 
                    else 
                    {
                        // A missing result is reported as an ArgumentException with no message.
                        throw new ArgumentException();
                    }
                }

                // With GenerateInMemory the assembly is loaded into the current process, and the
                // cache keeps a reference to it.
                return( result.CompiledAssembly );
            }
        }
		#region IDisposable Members

		/// <summary>
		/// Forwards to the explicit interface method, which only clears the engine cache.
		/// </summary>
		public virtual void Dispose()
		{
			((IDisposable)this).Dispose();
		}

		void IDisposable.Dispose() 
		{
			this.TemplateEngines.Clear();
		}
		#endregion
		
		/// <summary>
		/// Cache entry: the compiled assembly, the namespace and class name needed to create the
		/// template object, and the template file's last write time at compile time.
		/// </summary>
		public class TemplateEngine {
			public Assembly TheAssembly;
			public string	ObjectNamespace;
			public string	ObjectClassName;
			public DateTime ModifiedTime;

			public TemplateEngine()
			{
			}

			public TemplateEngine( Assembly theAssembly, string objectNameSpace, string objectClassName, DateTime modified ) 
			{
				TheAssembly = theAssembly;
				ObjectNamespace = objectNameSpace;
				ObjectClassName = objectClassName;
				ModifiedTime = modified;
			}

			public object GetInstance()
			{
				// Assembly.CreateInstance uses the public parameterless constructor and returns
				// null if no type has that full name.
				return( TheAssembly.CreateInstance( String.Format( "{0}.{1}", ObjectNamespace, ObjectClassName ) ) );
			}
		}
	}

	[Serializable]
	public class TemplateEngineNotFoundException : Exception 
	{
		public TemplateEngineNotFoundException() 
		{}

		public TemplateEngineNotFoundException(string message) : base(message) 
		{}
		
		public TemplateEngineNotFoundException(string message, Exception innerException) : base(message, innerException) 
		{}
		
		protected TemplateEngineNotFoundException(SerializationInfo info, StreamingContext context) : base(info, context) 
		{}
	}

	[Serializable]
	public class TemplateEngineCompilationException : Exception
	{
		protected CompilerResults m_compilerResults;
		public CompilerResults CompilerResults { get { return( m_compilerResults ); } }

		protected string m_source = String.Empty;
		public string SourceCode { get { return( m_source ); } }
	
		public TemplateEngineCompilationException(){}

		public TemplateEngineCompilationException(CompilerResults compilerResults, string source)
		{
			m_compilerResults = compilerResults;
			m_source = source;
		}

		public TemplateEngineCompilationException(string message) :  base(message) 
		{}

		public TemplateEngineCompilationException(string message, Exception innerException) : base(message, innerException) 
		{}
		
		protected TemplateEngineCompilationException(SerializationInfo info, StreamingContext context) : base(info, context) 
		{}
	
		/// <summary>
		/// When the exception is built from compiler results, ToString gives the compiler's output
		/// lines instead of the usual message and stack trace.
		/// </summary>
		public override string ToString() 
		{
			if ( CompilerResults == null )
				return( base.ToString() );
			return(CompilerResults.Output.ToString());
		}
	}

}
