using System;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using ActiproSoftware.SyntaxEditor;
using Belverel.SQLTools.Explorer;

namespace Belverel.SQLTools.Controls
{
    /// <summary>
    /// An editor for a code template (*.tpl) file. A template has no server or database.
    /// </summary>
    public class TemplateScriptWindow : ScriptWindow
    {
        private readonly SyntaxEditor editor;

        public TemplateScriptWindow(string fullName)
            : base(fullName)
        {
            _title = ShortName;
            editor = new SyntaxEditor();
            editor.Dock = DockStyle.Fill;
            editor.LineNumberMarginVisible = true;
            editor.DocumentTextChanged += new DocumentModificationEventHandler(Editor_TextChanged);
            Controls.Add(editor);
            IsTemplate = true;
        }

        public override SyntaxEditor Editor
        {
            get { return editor; }
        }

        public override void SetLanguage(string lang)
        {
            editor.Tag = lang;
        }

        public override void SetFont(string FontFamily, int FontSize)
        {
            try
            {
                editor.Font = new Font(FontFamily, FontSize);
            }
            catch (ArgumentException)
            {
                editor.Font = new Font(System.Drawing.FontFamily.GenericMonospace, FontSize);
            }
        }

        protected override void OnFileLoaded(string fileName)
        {
            if (!string.IsNullOrEmpty(fileName) && File.Exists(fileName))
            {
                editor.Document.LoadFile(fileName, Encoding.UTF8);
                IsDirty = false;
            }
        }
    }
}
