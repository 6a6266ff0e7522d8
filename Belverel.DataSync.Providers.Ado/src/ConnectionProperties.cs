/*
 * Describes a connection string and provider name for a property grid. The string is edited in a
 * modal text dialog through TextEditTypeEditor, and the provider name gets a drop-down of
 * installed ADO.NET providers through DbProviderTypeConverter.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using Belverel.DataSync.Providers.Ado.TypeConverters;

namespace Belverel.DataSync.Providers.Ado
{
    internal class ConnectionProperties
    {
        [Category("Connection")]
        [DisplayName("Connection String")]
        [Description("The connection string used to connect to your Database.")]
        [Editor(typeof(TextEditTypeEditor), typeof(UITypeEditor))]
        public String ConnectionString { get; set; }

        [ReadOnlyAttribute(false)]
        [Category("Connection")]
        [Description("The ADO.NET Provider to use.")]
        [TypeConverter(typeof(DbProviderTypeConverter))]
        public String ProviderName { get; set; }
    }

    internal class TextEditTypeEditor : UITypeEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            // Modal style makes the grid show a button that opens EditValue instead of editing
            // inline.
            return UITypeEditorEditStyle.Modal;
        }

        public override Object EditValue(ITypeDescriptorContext context, IServiceProvider provider, Object value)
        {
            string selectVal = string.Empty;

            // The using block disposes the dialog on both return paths.
            using (var form = new FEdit())
            {
                // A non-string value is ignored, so the dialog opens empty and a cancel returns an
                // empty string instead of the original value.
                if (value != null && value is string)
                {
                    selectVal = (string)value;
                    form.EditText = selectVal;
                }

                // Only OK returns the edited text; any other dialog result keeps the previous
                // string.
                if (form.ShowDialog() == DialogResult.OK)
                {
                    return form.EditText;
                }
            }
            return selectVal;
        }
    }
}
