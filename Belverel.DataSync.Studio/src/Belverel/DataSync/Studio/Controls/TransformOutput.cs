using System.Windows.Forms;
using ActiproSoftware.SyntaxEditor;

namespace Belverel.DataSync.Studio.Controls
{
    /// <summary>
    /// Read-only view of the source code a build generated.
    /// </summary>
    internal class TransformOutput : UserControl
    {
        public TransformOutput()
        {
            SourceCodeEditor = new SyntaxEditor { Dock = DockStyle.Fill };
            SourceCodeEditor.Document.ReadOnly = true;
            Controls.Add(SourceCodeEditor);
        }

        public SyntaxEditor SourceCodeEditor { get; }
    }
}
