// Stand-in for the syntax languages of the commercial ActiproSoftware SyntaxEditor 4 (ActiproSoftware.SyntaxEditor.Net20.dll,
// with its Addons.Dynamic namespace), which no package registry serves. A language here carries its key, its comment and
// string delimiters (used by the editor's comment/uncomment commands and by Token classification) and, for a dynamic
// language loaded from Actipro's XML definition, the keywords the definition lists.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace ActiproSoftware.SyntaxEditor
{
    public abstract class SyntaxLanguage
    {
        protected SyntaxLanguage(string key) { Key = key; }

        public string Key { get; set; }
        public string LineCommentDelimiter { get; set; }
        public string BlockCommentStart { get; set; }
        public string BlockCommentEnd { get; set; }
        public string StringDelimiters { get; set; } = "\"";
        public bool CaseSensitive { get; set; } = true;
        public List<string> Keywords { get; } = new List<string>();

        public override string ToString() => Key;
    }

    internal sealed class PlainTextSyntaxLanguage : SyntaxLanguage
    {
        internal static readonly PlainTextSyntaxLanguage Instance = new PlainTextSyntaxLanguage();
        private PlainTextSyntaxLanguage() : base("PlainText") { StringDelimiters = string.Empty; }
    }

    /// <summary>Base of languages written in code (the C# add-on derives from it).</summary>
    public abstract class MergableSyntaxLanguage : SyntaxLanguage
    {
        protected MergableSyntaxLanguage(string key) : base(key) { }
    }

    internal static class DynamicSyntaxLanguageLoader
    {
        /// <summary>Reads an Actipro dynamic language XML: the language key, comment and string patterns, and keywords.</summary>
        internal static SyntaxLanguage Load(Stream stream)
        {
            if (stream == null) throw new ArgumentNullException(nameof(stream));
            var doc = new XmlDocument { XmlResolver = null };
            doc.Load(stream);
            var root = doc.DocumentElement;
            var lang = new Addons.Dynamic.DynamicSyntaxLanguage(root.GetAttribute("Key"), false);
            lang.StringDelimiters = string.Empty;
            foreach (XmlElement state in root.GetElementsByTagName("State"))
            {
                string key = state.GetAttribute("Key");
                foreach (XmlElement scope in state.GetElementsByTagName("Scope"))
                {
                    string start = null, end = null;
                    foreach (XmlNode n in scope.ChildNodes)
                    {
                        var e = n as XmlElement;
                        if (e == null || !e.Name.EndsWith("PatternGroup", StringComparison.Ordinal)) continue;
                        string value = PatternOf(e);
                        if (e.Name == "RegexPatternGroup" && value.Contains("LineTerminator")) value = "\n";
                        if (e.GetAttribute("Type") == "StartScope") start = value;
                        if (e.GetAttribute("Type") == "EndScope") end = value;
                    }
                    if (string.IsNullOrEmpty(start)) continue;
                    if (key.IndexOf("Comment", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        if (string.IsNullOrEmpty(end) || end == "\n") lang.LineCommentDelimiter = lang.LineCommentDelimiter ?? start;
                        else { lang.BlockCommentStart = start; lang.BlockCommentEnd = end; }
                    }
                    else if (key.IndexOf("String", StringComparison.OrdinalIgnoreCase) >= 0 && start.Length == 1 && lang.StringDelimiters.IndexOf(start[0]) < 0)
                        lang.StringDelimiters += start;
                }
            }
            foreach (XmlElement group in root.GetElementsByTagName("ExplicitPatternGroup"))
            {
                string tokenKey = group.GetAttribute("TokenKey") + " " + group.GetAttribute("Key");
                if (tokenKey.IndexOf("Reserved", StringComparison.OrdinalIgnoreCase) < 0
                    && tokenKey.IndexOf("Keyword", StringComparison.OrdinalIgnoreCase) < 0) continue;
                foreach (var w in PatternOf(group).Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                    lang.Keywords.Add(w);
            }
            var caseAttr = root.GetAttribute("CaseSensitive");
            if (caseAttr.Length > 0) lang.CaseSensitive = bool.Parse(caseAttr.ToLowerInvariant());
            return lang;
        }

        /// <summary>The pattern text of a pattern group: its PatternValue/Patterns attribute or its ExplicitPatterns child.</summary>
        private static string PatternOf(XmlElement group)
        {
            string value = group.GetAttribute("PatternValue");
            if (value.Length == 0) value = group.GetAttribute("Patterns");
            if (value.Length == 0)
                foreach (XmlNode n in group.ChildNodes)
                    if (n is XmlElement e && e.Name == "ExplicitPatterns") value += " " + e.InnerText;
            return value.Trim();
        }
    }
}

namespace ActiproSoftware.SyntaxEditor.Addons.Dynamic
{
    /// <summary>A language defined by an XML definition (see Document.LoadLanguageFromXml).</summary>
    public class DynamicSyntaxLanguage : ActiproSoftware.SyntaxEditor.MergableSyntaxLanguage
    {
        public DynamicSyntaxLanguage(string key, bool secure) : base(key) { }

        public static DynamicSyntaxLanguage LoadFromXml(Stream stream, int encryptionKey)
            => (DynamicSyntaxLanguage)ActiproSoftware.SyntaxEditor.DynamicSyntaxLanguageLoader.Load(stream);

        public static DynamicSyntaxLanguage LoadFromXml(string path, int encryptionKey)
        {
            using (var s = File.OpenRead(path)) return LoadFromXml(s, encryptionKey);
        }
    }
}
