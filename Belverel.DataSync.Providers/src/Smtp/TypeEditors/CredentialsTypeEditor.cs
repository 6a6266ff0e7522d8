/*
 * Opens a modal FCredentials dialog from a property grid, prefilled with the edited instance's
 * Username read by reflection. On OK it writes Username and, when present, Password back to that
 * instance; the dialog's username is returned either way.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Reflection;
using System.Windows.Forms;

namespace Belverel.DataSync.Providers.Smtp.TypeEditors
{
    public class CredentialsTypeEditor : UITypeEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            // Modal makes the grid show an ellipsis button that calls EditValue.
            return UITypeEditorEditStyle.Modal;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            using (FCredentials form = new FCredentials())
            {
                var propRefUsername = context.Instance.GetType().GetProperty("Username");
                var propRefPassword = context.Instance.GetType().GetProperty("Password");

                form.Username = (string)propRefUsername.GetValue(context.Instance, null);

                if (form.ShowDialog() == DialogResult.OK)
                {
                    propRefUsername.SetValue(context.Instance, form.Username, null);

                    // Password is optional on the instance; without it only the username is
                    // stored.
                    if (propRefPassword != null)
                    {
                        propRefPassword.SetValue(context.Instance, form.Password, null);
                    }
                }

                return form.Username;
            }
        }
    }
}
