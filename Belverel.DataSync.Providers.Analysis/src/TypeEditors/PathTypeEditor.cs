/*
 * Modal file picker for project paths that returns the chosen file, or the old value if the dialog
 * is cancelled.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;

namespace Belverel.DataSync.Providers.Analysis.TypeEditors
{
    public class PathTypeEditor : System.Drawing.Design.UITypeEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            using (var f = new OpenFileDialog())
            {
                // Shows .dsprj files first, with all files as the second choice.
                f.Filter = "Data Sync Project Files (*.dsprj)|*.dsprj|All Files (*.*)|*.*";

                if (f.ShowDialog() == DialogResult.OK)
                {
                    return f.FileName;
                }
            }

            return value;
        }
    }
}
