/*
 * Modal property-grid editor that collects a username and password from the FCredentials dialog.
 * On OK it uses reflection to set same-named properties on the edited object and returns the
 * username; on cancel it returns an empty string.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Reflection;
using System.Windows.Forms;

namespace Belverel.DataSync.Providers.MySql
{
    public class CredentialsTypeEditor : UITypeEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            using (FCredentials fe = new FCredentials())
            {
                if (fe.ShowDialog() == DialogResult.OK)
                {
                    // These are looked up by name on the edited instance, so any object with these
                    // properties works, and a missing property is skipped.
                    PropertyInfo usernameProperty = context.Instance.GetType().GetProperty("Username");
                    PropertyInfo passwordProperty = context.Instance.GetType().GetProperty("Password");

                    if (usernameProperty != null)
                    {
                        usernameProperty.SetValue(context.Instance, fe.Username, null);
                    }

                    if (passwordProperty != null)
                    {
                        passwordProperty.SetValue(context.Instance, fe.Password, null);
                    }

                    return fe.Username;
                }

                // For ConnectionProperties the Credentials setter drops this value, so cancelling
                // leaves the stored credentials as they were.
                return string.Empty;
            }
        }
    }
}
