using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;

namespace Belverel.DataSync.Providers
{
    /// <summary>
    /// Shows a file dialog from the grid's "..." button and returns the chosen path.
    /// </summary>
    public class PathTypeEditor : UITypeEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            using (var dialog = new OpenFileDialog())
            {
                dialog.CheckFileExists = false;

                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    return dialog.FileName;
                }
            }

            return value;
        }
    }

    /// <summary>
    /// Edits a text value in a multi-line box shown in a dialog.
    /// </summary>
    public class TextEditTypeEditor : UITypeEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            using (var form = new Form { Text = context?.PropertyDescriptor?.DisplayName ?? "Edit", Width = 500, Height = 350, StartPosition = FormStartPosition.CenterParent })
            using (var text = new TextBox { Multiline = true, Dock = DockStyle.Fill, ScrollBars = ScrollBars.Both, AcceptsReturn = true, Text = value as string })
            using (var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom })
            {
                form.Controls.Add(text);
                form.Controls.Add(ok);
                form.AcceptButton = ok;

                if (form.ShowDialog() == DialogResult.OK)
                {
                    return text.Text;
                }
            }

            return value;
        }
    }

    /// <summary>
    /// Restricts a text property to the names returned by DataTypeList.GetDataTypeList.
    /// </summary>
    class DataTypeListConverter : StringConverter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return true;
        }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            return new StandardValuesCollection(DataTypeList.GetDataTypeList());
        }
    }
}
