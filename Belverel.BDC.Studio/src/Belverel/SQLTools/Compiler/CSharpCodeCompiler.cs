using System;
using System.CodeDom.Compiler;
using System.IO;
using Microsoft.CSharp;

namespace Belverel.SQLTools.Compiler
{
    class CSharpCodeCompiler : DefaultCodeCompiler
    {
        /// <summary>
        /// Generated statements call Write on a member of this name, so the compiled class or its
        /// base must expose one.
        /// </summary>
        private const String WRITER = "Response";

        public override CodeDomProvider Compiler()
        {
            return new CSharpCodeProvider();
        }
        
        public override string CompilerOptions()
        {
            // Adds this assembly's own directory to the compiler's reference search path, so
            // assemblies stored beside it resolve; for example, a location of C:\App\x.dll yields
            // /lib:"C:\App". The quotes keep a path that contains spaces as a single argument.
            return String.Format("/lib:\"{0}\"", Path.GetDirectoryName(this.GetType().Assembly.Location));
        }

        protected override void WriteCode(StreamWriter writer, string codeText)
        {
            writer.WriteLine("\t\t\t{0}", codeText);
        }

        protected override void WriteVariable(StreamWriter writer, string variableText)
        {
            // The text is inserted as an expression, so "entity.Name" becomes
            // "Response.Write(entity.Name);".
            writer.WriteLine("\t\t\t{0}.Write({1});", WRITER, variableText);
        }

        protected override void WriteLiteral(StreamWriter writer, string literalText)
        {
            // The literal text is emitted unquoted, so it must already be a valid C# expression.
            // A backslash can only come from the template text, so it is doubled to stay literal.
            writer.WriteLine("\t\t\t{0}.Write({1});", WRITER, literalText.Replace("\\", "\\\\"));
        }

        protected override void WriteMethodStart(CodeCompiler codeCompiler, StreamWriter writer)
        {
            // The class named by Inherits must declare an overridable WriteTemplate for this
            // override to compile.
            writer.WriteLine("\t\tprotected override void WriteTemplate() {");
        }

        protected override void WriteMethodEnd(StreamWriter writer)
        {
            writer.WriteLine("\t\t}");
        }

        protected override void WriteNamespaceEnd(StreamWriter writer)
        {
            writer.WriteLine("}");
        }

        protected override void WriteClassEnd(StreamWriter writer)
        {
            writer.WriteLine("\t}");
        }

        protected override void WriteClassStart(CodeCompiler codeCompiler, StreamWriter writer)
        {
            // Write rather than WriteLine keeps the optional base type and the brace on one line,
            // giving for example "public class T : Base {".
            writer.Write("\tpublic class {0} ", codeCompiler.ClassName);

            if (!String.IsNullOrEmpty(codeCompiler.Inherits))
            {
                writer.Write(": {0} ", codeCompiler.Inherits);
            }

            writer.WriteLine("{");
        }

        protected override void WriteNamespaceStart(CodeCompiler codeCompiler, StreamWriter writer)
        {
            // The doubled brace is String.Format's escape for a literal "{".
            writer.WriteLine("namespace {0} {{", codeCompiler.DefaultNamespace);
        }

        protected override void WriteImport(StreamWriter writer, string import)
        {
            writer.WriteLine("using {0};", import);
        }
    }
}
