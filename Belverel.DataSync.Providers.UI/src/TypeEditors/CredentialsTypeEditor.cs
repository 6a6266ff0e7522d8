using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;

namespace Belverel.DataSync.Providers.UI.TypeEditors
{
    /// <summary>
    /// Edits the Username and Password properties of the edited object together in a dialog; the
    /// grid row shows the user name.
    /// </summary>
    public class CredentialsTypeEditor : UITypeEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            var usernameProperty = context.Instance.GetType().GetProperty("Username");
            var passwordProperty = context.Instance.GetType().GetProperty("Password");

            using (var dialog = new CredentialsDialog())
            {
                dialog.Username = (string)usernameProperty.GetValue(context.Instance, null);

                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    usernameProperty.SetValue(context.Instance, dialog.Username, null);

                    if (passwordProperty != null)
                    {
                        passwordProperty.SetValue(context.Instance, dialog.Password, null);
                    }
                }

                return dialog.Username;
            }
        }

        private class CredentialsDialog : Form
        {
            private readonly TextBox textUsername;
            private readonly TextBox textPassword;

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
                ClientSize = new Size(320, 120);

                Controls.Add(new Label { Text = "Username", Location = new Point(10, 14), AutoSize = true });
                textUsername = new TextBox { Location = new Point(100, 10), Width = 205 };
                Controls.Add(textUsername);

                Controls.Add(new Label { Text = "Password", Location = new Point(10, 44), AutoSize = true });
                textPassword = new TextBox { Location = new Point(100, 40), Width = 205, UseSystemPasswordChar = true };
                Controls.Add(textPassword);

                var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(149, 80) };
                var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(230, 80) };
                Controls.Add(ok);
                Controls.Add(cancel);
                AcceptButton = ok;
                CancelButton = cancel;
            }
        }
    }
}
