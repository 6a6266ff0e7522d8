using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace Belverel.DataSync.Providers.UI.TypeEditors
{
    /// <summary>
    /// Edits a text property (SQL statements, filters) in a multi-line box dropped down under the
    /// grid row; closing the drop-down keeps the text.
    /// </summary>
    public class MultiLineEditor : UITypeEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.DropDown;
        }

        public override bool IsDropDownResizable => true;

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            var service = provider?.GetService(typeof(IWindowsFormsEditorService)) as IWindowsFormsEditorService;

            if (service == null)
            {
                return value;
            }

            using (var text = new TextBox
            {
                Multiline = true,
                AcceptsReturn = true,
                AcceptsTab = true,
                ScrollBars = ScrollBars.Both,
                WordWrap = false,
                Size = new Size(400, 200),
                Font = new Font(FontFamily.GenericMonospace, 9F),
                Text = value as string
            })
            {
                service.DropDownControl(text);
                return text.Text;
            }
        }
    }
}
