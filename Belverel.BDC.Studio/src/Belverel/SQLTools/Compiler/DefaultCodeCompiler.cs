/*
 * Turns a text template into the source of one class, in a language chosen by a subclass that
 * supplies every piece of syntax through the abstract Write methods. GenerateClass writes the
 * imports and the namespace and class openings, then the bodies of the <script> blocks as
 * class-level code, then one method whose body ParseTemplate builds from the rest of the template,
 * then the closing lines. In that body, text outside <% %> becomes literal output, <%= expr %>
 * becomes a written value, and other <% %> blocks are copied as statements. EscapeLine turns
 * literal text into a quoted string expression that keeps tabs, line breaks and quotes outside the
 * quotes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.CodeDom.Compiler;
using System.IO;
using System.Text.RegularExpressions;
using Microsoft.VisualBasic;
using Microsoft.CSharp;

namespace Belverel.SQLTools.Compiler
{

    internal abstract class DefaultCodeCompiler
    
    {

        /// <summary>
        /// Lazily captures the text between each &lt;script&gt; and &lt;/script&gt; pair, ignoring
        /// case; a block holding a character outside the listed class does not match, so it stays
        /// in the template and reaches ParseTemplate as ordinary text.
        /// </summary>
        private static readonly Regex scriptRegEx = new Regex("<script>([-\\]\\\\!\"£$%^&*()_+=|{}[#';:@~.,<>/?+\\w\\s]+?)</script>", RegexOptions.IgnoreCase | RegexOptions.Multiline);

        protected abstract void WriteNamespaceEnd(StreamWriter writer);
        protected abstract void WriteClassEnd(StreamWriter writer);
        protected abstract void WriteMethodEnd(StreamWriter writer);
        protected abstract void WriteClassStart(CodeCompiler codeCompiler, StreamWriter writer);
        protected abstract void WriteMethodStart(CodeCompiler codeCompiler, StreamWriter writer);
        protected abstract void WriteNamespaceStart(CodeCompiler codeCompiler, StreamWriter writer);
        protected abstract void WriteImport(StreamWriter writer, string import);
        protected abstract void WriteLiteral(StreamWriter writer, string literalText);
        protected abstract void WriteVariable(StreamWriter writer, string variableText);
        protected abstract void WriteCode(StreamWriter writer, string codeText);

        /// <summary>
        /// Compiler and CompilerOptions are set per language by each subclass, so the provider and
        /// the option syntax match the source that the Write methods produce.
        /// </summary>
        public abstract CodeDomProvider Compiler();

        public abstract string CompilerOptions();

        public virtual string GenerateClass(CodeCompiler codeCompiler, string template)
        {
            using (MemoryStream memoryStream = new MemoryStream())
            {
                using (StreamWriter writer = new StreamWriter(memoryStream))
                {
                    GenerateClass(codeCompiler, template, writer);

                    // Flushing pushes buffered text into the stream, and rewinding lets the reader
                    // return everything written from the start; without both the result would be
                    // empty or cut short.
                    writer.Flush();

                    memoryStream.Seek(0, SeekOrigin.Begin);

                    using (StreamReader reader = new StreamReader(memoryStream))
                    {
                        return reader.ReadToEnd();
                    }
                }
            }
        }

        public virtual void GenerateClass(CodeCompiler codeCompiler, string template, StreamWriter writer)
        {
            //Add Imports
            foreach (string import in codeCompiler.ImportNamespaces)
            {
                WriteImport(writer, import);
            }

            writer.WriteLine();

            WriteNamespaceStart(codeCompiler, writer);

            writer.WriteLine();

            WriteClassStart(codeCompiler, writer);

            writer.WriteLine();

            {
                //Find all the <script>..</script> tags and write them out as class code
                MatchCollection matches = scriptRegEx.Matches(template);

                // Each script body is written before the method opens, so it lands at class level,
                // for example as field or helper method declarations; the blocks are then stripped
                // so they are not also emitted as literals.
                foreach (Match match in matches)
                {
                    WriteCode(writer, match.Result("$1"));
                }

                // and replace with an empty string.
                template = scriptRegEx.Replace(template, string.Empty);

                //Add Method Start
                WriteMethodStart(codeCompiler, writer);
                writer.WriteLine();

                //Parse the template
                ParseTemplate(template, writer);

                //Method End
                WriteMethodEnd(writer);
                writer.WriteLine();

                //Class End
                WriteClassEnd(writer);

                WriteNamespaceEnd(writer);
            }
        }

        /// <summary>
        /// Walks the template from one &lt;% to the next, with nEnd marking where the current run
        /// of plain text begins and nStart the next marker. If a &lt;% has no later %&gt;, the loop
        /// stops with nEnd unchanged, so that marker and everything after it are written as literal
        /// text. The text after the last marker is always written, even when it is empty, and
        /// EscapeLine then yields an empty quoted string.
        /// </summary>
        protected virtual void ParseTemplate(string template, StreamWriter writer)
        {
            //Look for marker <%

            int nStart = 0;
            int nEnd = 0;

            while ((nStart = template.IndexOf("<%", nStart)) > -1)
            {
                int nMarkerEnd = template.IndexOf("%>", nStart);

                if (nMarkerEnd > -1)
                {
                    //Grab the text
                    if (nStart - nEnd > 0)
                    {
                        // Text between the previous %> (or the start) and this <% is emitted as a
                        // literal; this is skipped when one marker directly follows another.
                        WriteLiteral(writer, EscapeLine(template.Substring(nEnd, nStart - nEnd)));
                    }

                    string text = template.Substring(nStart + 2, nMarkerEnd - nStart - 2).Trim();

                    if (text != null)
                    {
                        // A leading = marks an expression whose value is written, so <%= Name %>
                        // gives the variable text Name; anything else, including an empty <%%>, is
                        // passed on as code.
                        if (text.Length > 0 && text.StartsWith("="))
                        {
                            WriteVariable(writer, text.Substring(1).Trim());
                        }
                        else
                        {
                            WriteCode(writer, text.Trim());
                        }
                    }
                    // Resume after the two-character %> so the next search cannot find this marker
                    // again.
                    nStart = nMarkerEnd + 2;
                }
                else
                {
                    break;
                }

                nEnd = nStart;
            }

            //Add End Incase Template is just Text;
            WriteLiteral(writer, EscapeLine(template.Substring(nEnd, template.Length - nEnd)));
        }

        /// <summary>
        /// Builds a concatenation expression from line: plain runs become quoted strings, and each
        /// tab, LF, CR or quote becomes a reference to the matching Chars member, all joined with
        /// +. For example, a"b gives the indexes [1, 3], which traces to "a" + Chars.Quote + "b". A
        /// line with none of these characters is only wrapped in quotes and gets no other escaping.
        /// </summary>
        protected virtual string EscapeLine(string line)
        {
            List<Int32> list = new List<int>();

            StringBuilder sb = new StringBuilder();

            int pieces = 0;
            int i = 0;

            // Collects the index of every special character in order; i++ steps past each hit so
            // that IndexOfAny finds the next one.
            while ((i = line.IndexOfAny(new char[] { Convert.ToChar(Chars.Tab), Convert.ToChar(Chars.Lf), Convert.ToChar(Chars.Cr), Convert.ToChar(Chars.Quote) }, i)) != -1)
            {
                list.Add(i);
                i++;
            }

            if (list.Count > 0)
            {
                // line.Length is added as an end sentinel so the last loop pass emits the run
                // after the final special character.
                if (list[list.Count-1] != line.Length)
                {
                    list.Add(line.Length);
                }

                i = 0;

                for (int p = 0; p < list.Count; p++)
                {
                    // run is the plain text between the character after the previous special index
                    // (i) and this index.
                    string run = line.Substring(i, list[p] - i);

                    // Empty runs between adjacent special characters are skipped so no "" pieces
                    // appear; the counter pieces decides whether a " +" separator is needed.
                    if (list[p] != p && run.Length > 0)
                    {
                        if (pieces > 0)
                        {
                            sb.Append(" + ");
                        }

                        sb.Append("\"");
                        sb.Append(run);
                        sb.Append("\"");

                        pieces++;
                    }

                    // The sentinel has no character to emit, while real indexes append the Chars
                    // name for their character. A special character at the very start gives a
                    // leading space, so a tab followed by x yields  Chars.Tab + "x".
                    if (list[p] < line.Length)
                    {
                        if (line.Substring(list[p], 1) == Chars.Cr)
                        {
                            if (pieces > 0)
                            {
                                sb.Append(" +");
                            }

                            sb.Append(" Chars.Cr");

                            pieces++;
                        }
                        else
                        {
                            if (line.Substring(list[p], 1) == Chars.Lf)
                            {
                                if (pieces > 0)
                                {
                                    sb.Append(" +");
                                }

                                sb.Append(" Chars.Lf");

                                pieces++;
                            }
                            else
                            {
                                if (line.Substring(list[p], 1) == Chars.Tab)
                                {
                                    if (pieces > 0)
                                    {
                                        sb.Append(" +");
                                    }

                                    sb.Append(" Chars.Tab");

                                    pieces++;
                                }
                                else
                                {
                                    if (line.Substring(list[p], 1) == Chars.Quote)
                                    {
                                        if (pieces > 0)
                                        {
                                            sb.Append(" +");
                                        }

                                        sb.Append(" Chars.Quote");

                                        pieces++;
                                    }
                                }
                            }
                        }
                    }

                    // Skip the special character itself so the next run starts just after it.
                    i = list[p] + 1;
                }
            }
            else
            {
                return string.Format("\"{0}\"", line);
            }

            return sb.ToString();
        }
    }
}
