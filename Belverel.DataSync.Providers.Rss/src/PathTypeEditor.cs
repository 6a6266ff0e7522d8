/*
 * Edits a path through a modal open-file dialog filtered to XML files. Choosing a file replaces
 * the value with the chosen file name, and cancelling returns the old value unchanged.
 */
using Belverel.DataSync;
using Belverel.DataSync.Providers.UI;
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;

namespace Belverel.DataSync.Providers.Rss
{
    public class PathTypeEditor : UITypeEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, Object value)
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Filter = "Xml Files (*.xml)|*.xml|All Files (*.*)|*.*";
                // Turned off so the user can name a file that does not exist yet; the reader's
                // Validate creates a missing local file.
                dialog.CheckFileExists = false;

                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    return dialog.FileName;
                }
            }

            return value;
        }
    }
}
