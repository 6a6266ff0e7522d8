/*
 * Supplies the Visual Basic syntax for the template generator: a Namespace holding a Public Class
 * with an optional Inherits line, whose Protected Overrides Sub WriteTemplate writes literals and
 * expressions through Response.Write and copies code blocks as plain lines. Compilation uses
 * VBCodeProvider with a /libpath set to the folder of the assembly that contains this type.
 */
using System;
using System.CodeDom.Compiler;
using Microsoft.VisualBasic;
using System.Reflection;
using System.IO;

namespace Belverel.SQLTools.Compiler
{
    internal class VBNetCodeCompiler : DefaultCodeCompiler
    {
        /// <summary>
        /// Name of the member the generated code writes through; it has to resolve inside the
        /// generated class, for example from the base class named by Inherits.
        /// </summary>
        private const string WRITER = "Response";

        public override CodeDomProvider Compiler()
        {
            return new VBCodeProvider();
        }

        public override string CompilerOptions()
        {
            // /libpath makes the VB compiler also search this assembly's folder when it resolves
            // referenced assemblies.
            return String.Format("/libpath:\"{0}\"", Path.GetDirectoryName(this.GetType().Assembly.Location));
        }

        protected override void WriteCode(StreamWriter writer, string codeText)
        {
            // Each block is written unchanged on one output line; script bodies at class level get
            // the same indentation.
            writer.WriteLine("\t\t\t{0}", codeText);
        }

        protected override void WriteVariable(StreamWriter writer, string variableText)
        {
            writer.WriteLine("\t\t\t{0}.Write({1})", WRITER, variableText);
        }

        protected override void WriteLiteral(StreamWriter writer, string literalText)
        {
            // literalText is already a quoted expression built by EscapeLine, so it goes to Write
            // unchanged.
            writer.WriteLine("\t\t\t{0}.Write({1})", WRITER, literalText);
        }

        protected override void WriteMethodStart(CodeCompiler codeCompiler, StreamWriter writer)
        {
            // Overrides needs an overridable WriteTemplate in a base class, so the generated class
            // compiles only when Inherits names such a class.
            writer.WriteLine("\t\tProtected Overrides Sub WriteTemplate()");
        }

        protected override void WriteMethodEnd(StreamWriter writer)
        {
            writer.WriteLine("\t\tEnd Sub");
        }

        protected override void WriteNamespaceEnd(StreamWriter writer)
        {
            writer.WriteLine("End Namespace");
        }

        protected override void WriteClassEnd(StreamWriter writer)
        {
            writer.WriteLine("\tEnd Class");
        }

        protected override void WriteClassStart(CodeCompiler codeCompiler, StreamWriter writer)
        {
            writer.WriteLine("\tPublic Class {0}", codeCompiler.ClassName);

            if (!string.IsNullOrEmpty(codeCompiler.Inherits))
            {
                writer.WriteLine("\t\tInherits {0} ", codeCompiler.Inherits);
            }
        }

        protected override void WriteNamespaceStart(CodeCompiler codeCompiler, StreamWriter writer)
        {
            writer.WriteLine("Namespace {0}", codeCompiler.DefaultNamespace);
        }

        protected override void WriteImport(StreamWriter writer, string import)
        {
            writer.WriteLine("Imports {0}", import);
        }
    }
}
