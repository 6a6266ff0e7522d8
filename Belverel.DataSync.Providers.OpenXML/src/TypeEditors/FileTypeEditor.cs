/*
 * Lets a property grid edit a file path through a modal open-file dialog that shows only .xlsx
 * files.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;

namespace Belverel.DataSync.Providers.OpenXML.TypeEditors
{
    public class FileTypeEditor : UITypeEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            // Modal makes the grid show an ellipsis button that calls EditValue.
            return UITypeEditorEditStyle.Modal;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            using (var dialog = new OpenFileDialog())
            {
                // The filter limits what the dialog lists. The chosen path is returned without
                // further checks.
                dialog.Filter = "Excel Files (*.xlsx)|*.xlsx";
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    return dialog.FileName;
                }
            }

            // On cancel the incoming value is returned unchanged, so the property keeps its
            // previous path.
            return value;
        }
    }
}
