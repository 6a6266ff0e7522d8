/*
 * Writes the C# frame that TemplateManager wraps around a template: fixed using lines, a
 * namespace, and a public class deriving from baseClass with a parameterless constructor and a
 * WriteTemplate override whose body is the template code.
 */
using System.IO;

namespace Belverel.SQLTools.Common.TemplateEngine
{
	public class TemplateWriter : TemplateManager
	{
		public TemplateWriter()
		{
		}

		protected override void WriteClassStart(StreamWriter sw, string objectNameSpace, string objectClassName, string baseClass)
		{
			sw.WriteLine( "using System;" );
			sw.WriteLine( "using System.Data;" );
			sw.WriteLine( "using System.Windows.Forms;" );
			sw.WriteLine( "using Belverel.SQLTools.Common;" );
			sw.WriteLine();
			sw.WriteLine( "namespace {0} {{", objectNameSpace );
			sw.WriteLine( "\tpublic class {0} : {1} {{", objectClassName, baseClass );
			// GetInstance creates objects through this parameterless constructor.
			sw.WriteLine( "\t\tpublic {0}() {{", objectClassName );
			sw.WriteLine( "\t\t}" );
			sw.WriteLine();
		}

		protected override void WriteMethodStart(StreamWriter sw, string objectNameSpace, string objectClassName, string baseClass)
		{
			// Template code can use writer, Database, Table, View and Procedure. For the override
			// to compile, baseClass must declare a matching WriteTemplate.
			sw.WriteLine( "\t\tprotected override void WriteTemplate(System.IO.StreamWriter writer, SqlDatabase Database, SqlTable Table, SqlView View, SqlStoredProcedure Procedure) {" );
		}

		protected override void WriteMethodEnd(StreamWriter sw, string objectNameSpace, string objectClassName, string baseClass)
		{
			sw.WriteLine( "\t\t}" );
		}

		protected override void WriteClassEnd(StreamWriter sw, string objectNameSpace, string objectClassName, string baseClass)
		{
			sw.WriteLine( "\t}" );
			sw.WriteLine( "}" );
		}
	}
}
