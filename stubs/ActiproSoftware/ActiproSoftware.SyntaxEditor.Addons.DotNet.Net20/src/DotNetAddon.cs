// Stand-in for the .NET languages add-on of the commercial ActiproSoftware SyntaxEditor 4
// (ActiproSoftware.SyntaxEditor.Addons.DotNet.Net20.dll: Addons.CSharp, Addons.DotNet.Dom), which no package registry serves.
// CSharpSyntaxLanguage gives the editor C# comment and string delimiters; DotNetProjectResolver keeps the references,
// snippet folders and extra source code the programs register (there is no semantic parser to feed, so it only keeps
// them, and PruneCache really empties its cache folder); TypeMemberDropDownList lists the types and members
// declared in the editor's text and moves the caret to the one chosen.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace ActiproSoftware.SyntaxEditor.Addons.DotNet
{
    /// <summary>Base of the C# and VB languages.</summary>
    public abstract class DotNetSyntaxLanguage : ActiproSoftware.SyntaxEditor.MergableSyntaxLanguage
    {
        protected DotNetSyntaxLanguage(string key) : base(key) { }
    }
}

namespace ActiproSoftware.SyntaxEditor.Addons.CSharp
{
    public class CSharpSyntaxLanguage : ActiproSoftware.SyntaxEditor.Addons.DotNet.DotNetSyntaxLanguage
    {
        public CSharpSyntaxLanguage() : base("C#")
        {
            LineCommentDelimiter = "//";
            BlockCommentStart = "/*";
            BlockCommentEnd = "*/";
            StringDelimiters = "\"'";
            Keywords.AddRange(new[]
            {
                "abstract", "as", "base", "bool", "break", "byte", "case", "catch", "char", "checked", "class", "const",
                "continue", "decimal", "default", "delegate", "do", "double", "else", "enum", "event", "explicit", "extern",
                "false", "finally", "fixed", "float", "for", "foreach", "goto", "if", "implicit", "in", "int", "interface",
                "internal", "is", "lock", "long", "namespace", "new", "null", "object", "operator", "out", "override",
                "params", "private", "protected", "public", "readonly", "ref", "return", "sbyte", "sealed", "short",
                "sizeof", "stackalloc", "static", "string", "struct", "switch", "this", "throw", "true", "try", "typeof",
                "uint", "ulong", "unchecked", "unsafe", "ushort", "using", "var", "virtual", "void", "volatile", "while",
            });
        }
    }
}

namespace ActiproSoftware.SyntaxEditor.Addons.DotNet.Dom
{
    /// <summary>A folder of code snippets for a language.</summary>
    public class CodeSnippetFolder
    {
        public CodeSnippetFolder(string name, string path)
        {
            Name = name;
            Path = path;
        }

        public string Name { get; }
        public string Path { get; }

        /// <summary>The snippet files (*.snippet) the folder holds now.</summary>
        public string[] GetSnippetFiles() => Directory.Exists(Path) ? Directory.GetFiles(Path, "*.snippet", SearchOption.AllDirectories) : new string[0];
    }

    /// <summary>Extra source code (by key) the resolver knows besides the editor's own text.</summary>
    public class SourceProjectContent
    {
        private readonly Dictionary<string, string> code = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public void LoadForCode(ActiproSoftware.SyntaxEditor.SyntaxLanguage language, string key, string sourceCode)
        {
            code[key] = sourceCode ?? string.Empty;
        }

        public void Clear() => code.Clear();
        public int Count => code.Count;
        public string GetCode(string key) => code.TryGetValue(key, out var c) ? c : null;
    }

    /// <summary>Keeps the assemblies, snippet folders and source the C# editors resolve against.</summary>
    public class DotNetProjectResolver : IDisposable
    {
        private readonly List<Assembly> references = new List<Assembly>();

        public string CachePath { get; set; }
        public List<CodeSnippetFolder> CodeSnippetFolders { get; } = new List<CodeSnippetFolder>();
        public SourceProjectContent SourceProjectContent { get; } = new SourceProjectContent();
        public IList<Assembly> ExternalReferences => references.AsReadOnly();

        public void AddExternalReference(Assembly assembly)
        {
            if (assembly != null && !references.Contains(assembly)) references.Add(assembly);
        }

        public void AddExternalReference(string assemblyName)
        {
            AddExternalReference(Assembly.Load(assemblyName));
        }

        public void AddExternalReferenceForMSCorLib() => AddExternalReference(typeof(object).Assembly);

        public void AddExternalReferenceForSystemAssembly(string name) => AddExternalReference(Assembly.Load(name));

        /// <summary>Deletes the cached reflection data in CachePath.</summary>
        public void PruneCache()
        {
            if (string.IsNullOrEmpty(CachePath) || !Directory.Exists(CachePath)) return;
            foreach (var f in Directory.GetFiles(CachePath))
            {
                try { File.Delete(f); } catch (IOException) { } catch (UnauthorizedAccessException) { }
            }
        }

        public void Dispose()
        {
            references.Clear();
            SourceProjectContent.Clear();
        }
    }

    /// <summary>Two drop-downs above a C# editor: the types declared in its text and the members of the chosen type.</summary>
    public class TypeMemberDropDownList : UserControl
    {
        private static readonly Regex TypeRegex = new Regex(@"\b(class|struct|interface|enum)\s+([A-Za-z_][A-Za-z0-9_]*)", RegexOptions.Compiled);
        private static readonly Regex MemberRegex = new Regex(
            @"^\s*(?:(?:public|private|protected|internal|static|virtual|override|abstract|sealed|async|new|readonly|const)\s+)*[A-Za-z_][A-Za-z0-9_<>,\[\]\.\s]*?\s+([A-Za-z_][A-Za-z0-9_]*)\s*(\(|\{|=|;)",
            RegexOptions.Compiled | RegexOptions.Multiline);

        private readonly ComboBox types = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Dock = DockStyle.Left, Width = 250 };
        private readonly ComboBox members = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Dock = DockStyle.Fill };
        private ActiproSoftware.SyntaxEditor.SyntaxEditor editor;

        private class Entry
        {
            public string Name;
            public int Offset;
            public int End;
            public override string ToString() => Name;
        }

        public TypeMemberDropDownList()
        {
            Controls.Add(members);
            Controls.Add(types);
            Height = types.PreferredHeight;
            types.DropDown += (s, e) => RefreshTypes();
            types.SelectionChangeCommitted += (s, e) => { Jump(types.SelectedItem as Entry); FillMembers(); };
            members.SelectionChangeCommitted += (s, e) => Jump(members.SelectedItem as Entry);
        }

        public ActiproSoftware.SyntaxEditor.SyntaxEditor SyntaxEditor
        {
            get { return editor; }
            set { editor = value; RefreshTypes(); }
        }

        private void RefreshTypes()
        {
            types.Items.Clear();
            if (editor == null) return;
            string text = editor.Document.Text;
            var matches = TypeRegex.Matches(text);
            for (int i = 0; i < matches.Count; i++)
            {
                int end = i + 1 < matches.Count ? matches[i + 1].Index : text.Length;
                types.Items.Add(new Entry { Name = matches[i].Groups[2].Value, Offset = matches[i].Index, End = end });
            }
        }

        private void FillMembers()
        {
            members.Items.Clear();
            var type = types.SelectedItem as Entry;
            if (type == null || editor == null) return;
            string text = editor.Document.Text;
            int bodyStart = text.IndexOf('{', type.Offset);
            if (bodyStart < 0 || bodyStart >= type.End) return;
            foreach (Match m in MemberRegex.Matches(text.Substring(bodyStart + 1, type.End - bodyStart - 1)))
            {
                var name = m.Groups[1].Value;
                if (name == "if" || name == "while" || name == "for" || name == "foreach" || name == "switch" || name == "return") continue;
                members.Items.Add(new Entry { Name = name, Offset = bodyStart + 1 + m.Groups[1].Index });
            }
        }

        private void Jump(Entry entry)
        {
            if (entry == null || editor == null) return;
            editor.Caret.Offset = entry.Offset;
            editor.Focus();
        }
    }
}
