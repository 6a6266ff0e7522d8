/*
 * Lets a property grid edit a username and password pair through a modal credentials dialog, and
 * writes the results back onto the edited object by reflection.
 */
using System;
using System.Drawing.Design;
using Belverel.DataSync.Providers.Csv;
using System.ComponentModel;
using System.Windows.Forms;

namespace Belverel.DataSync.Providers.Csv.TypeEditors
{
    /// <summary>
    /// Credentials Type Editor
    /// </summary>
    public class CredentialsTypeEditor : UITypeEditor
    {
        /// <summary>
        /// Get Edit Style
        /// </summary>
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            // Modal makes the grid offer an ellipsis button that opens EditValue.
            return UITypeEditorEditStyle.Modal;
        }

        /// <summary>
        /// Edit Value
        /// </summary>
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            using (FCredentials f = new FCredentials())
            {
                // Properties are found by name on the edited object, so it must expose a readable
                // Username property.
                var prop_username = context.Instance.GetType().GetProperty("Username");
                var prop_password = context.Instance.GetType().GetProperty("Password");

                f.Username = (string)prop_username.GetValue(context.Instance, null);

                if (f.ShowDialog() == DialogResult.OK)
                {
                    prop_username.SetValue(context.Instance, f.Username, null);

                    // Password is optional, so an object without it only gets its username written
                    // back.
                    if (prop_password != null)
                    {
                        prop_password.SetValue(context.Instance, f.Password, null);
                    }
                }

                // On cancel nothing is written back, but the dialog's Username is still returned
                // as the property value.
                return f.Username;
            }
        }
    }
}
