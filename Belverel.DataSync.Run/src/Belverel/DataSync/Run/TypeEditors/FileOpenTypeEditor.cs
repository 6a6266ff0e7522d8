/*
 * Property-grid editor that shows a button opening a file-open dialog and sets the property to the
 * full path of an existing file the user picks.
 */
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;

namespace Belverel.DataSync.Run.TypeEditors
{
    public class FileOpenTypeEditor : UITypeEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            // Modal style makes the grid show the ellipsis button that calls EditValue.
            return UITypeEditorEditStyle.Modal;
        }

        public override object EditValue(ITypeDescriptorContext context, System.IServiceProvider provider, object value)
        {
            using (var f = new OpenFileDialog())
            {
                f.CheckFileExists = true;
                f.CheckPathExists = true;

                // The dialog is shown without an owner window.
                if (f.ShowDialog() == DialogResult.OK)
                {
                    return f.FileName;
                }
            }

            // Cancelling returns the incoming value, so the property's old value is kept.
            return value;
        }
    }
}
