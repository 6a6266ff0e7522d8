using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Reflection;
using System.Windows.Forms;

namespace Belverel.DataSync.Providers.Email.TypeEditors
{
    /// <summary>
    /// Modal editor for the Credentials property. It opens a dialog filled with the current user
    /// name, and on OK writes user name and password back through reflection.
    /// </summary>
    public class CredentialsTypeEditor : UITypeEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            using (var form = new CredentialsDialog())
            {
                PropertyInfo usernameProperty = context.Instance.GetType().GetProperty("Username");
                PropertyInfo passwordProperty = context.Instance.GetType().GetProperty("Password");

                form.Username = (string)usernameProperty?.GetValue(context.Instance, null);

                if (form.ShowDialog() == DialogResult.OK)
                {
                    if (usernameProperty != null) usernameProperty.SetValue(context.Instance, form.Username, null);
                    if (passwordProperty != null) passwordProperty.SetValue(context.Instance, form.Password, null);
                }

                return form.Username;
            }
        }

        private class CredentialsDialog : Form
        {
            private readonly TextBox textUsername = new TextBox { Location = new Point(100, 10), Width = 205 };
            private readonly TextBox textPassword = new TextBox { Location = new Point(100, 40), Width = 205, UseSystemPasswordChar = true };

            public string Username
            {
                get => textUsername.Text;
                set => textUsername.Text = value;
            }

            public string Password => textPassword.Text;

            public CredentialsDialog()
            {
                Text = "Credentials";
                FormBorderStyle = FormBorderStyle.FixedDialog;
                StartPosition = FormStartPosition.CenterParent;
                MaximizeBox = false;
                MinimizeBox = false;
                ClientSize = new Size(320, 110);

                Controls.Add(new Label { Text = "Username", Location = new Point(10, 14), AutoSize = true });
                Controls.Add(textUsername);
                Controls.Add(new Label { Text = "Password", Location = new Point(10, 44), AutoSize = true });
                Controls.Add(textPassword);

                var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(149, 75) };
                var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(230, 75) };
                Controls.Add(ok);
                Controls.Add(cancel);
                AcceptButton = ok;
                CancelButton = cancel;
            }
        }
    }
}
