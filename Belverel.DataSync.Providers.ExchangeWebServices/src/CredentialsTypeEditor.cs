/*
 * Provides a modal dialog for editing connection credentials in a property grid, reading and
 * writing the edited object's Username, Password and Domain properties by reflection.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Reflection;

namespace Belverel.DataSync.Providers.ExchangeWebServices
{
    public class CredentialsTypeEditor : UITypeEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            using (FCredentials form = new FCredentials())
            {
                // Properties are found by name on whatever object the grid is editing. Password is
                // only written back and is never loaded into the dialog.
                PropertyInfo usernameProperty = context.Instance.GetType().GetProperty("Username");
                PropertyInfo passwordProperty = context.Instance.GetType().GetProperty("Password");
                PropertyInfo domainProperty = context.Instance.GetType().GetProperty("Domain");

                form.Username = (string)usernameProperty.GetValue(context.Instance, null);
                form.Domain = (string)domainProperty.GetValue(context.Instance, null);

                if (form.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    if (usernameProperty != null) usernameProperty.SetValue(context.Instance, form.Username, null);
                    if (passwordProperty != null) passwordProperty.SetValue(context.Instance, form.Password, null);
                    if (domainProperty != null) domainProperty.SetValue(context.Instance, form.Domain, null);
                }

                // Returns the dialog's username even when the dialog was not confirmed; in that
                // case nothing was written back to the edited object.
                return form.Username;
            }
        }
    }
}
