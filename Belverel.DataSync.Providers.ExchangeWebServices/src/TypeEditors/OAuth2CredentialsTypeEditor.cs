using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;

// Also compiled into 044 (Email provider), which defines EMAIL_PROVIDER so that the editor stands in its namespace
// and edits its own OAuth2ConnectionProperties.
#if EMAIL_PROVIDER
namespace Belverel.DataSync.Providers.Email.TypeEditors
#else
namespace Belverel.DataSync.Providers.ExchangeWebServices.TypeEditors
#endif
{
    /// <summary>
    /// Edits the OAuth2 app registration (tenant, client id and secret) in a dialog. Clearing the
    /// client id removes OAuth2, so the connection goes back to user credentials.
    /// </summary>
    public class OAuth2CredentialsTypeEditor : UITypeEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            var current = value as OAuth2ConnectionProperties;

            using (var dialog = new OAuth2Dialog(current))
            {
                if (dialog.ShowDialog() != DialogResult.OK)
                    return value;

                if (string.IsNullOrEmpty(dialog.ClientId))
                    return null;

                return new OAuth2ConnectionProperties
                {
                    Tenant = dialog.Tenant,
                    ClientId = dialog.ClientId,
                    ClientSecret = dialog.ClientSecret
                };
            }
        }

        private class OAuth2Dialog : Form
        {
            private readonly TextBox textTenant = new TextBox { Location = new Point(100, 10), Width = 255 };
            private readonly TextBox textClientId = new TextBox { Location = new Point(100, 40), Width = 255 };
            private readonly TextBox textClientSecret = new TextBox { Location = new Point(100, 70), Width = 255, UseSystemPasswordChar = true };

            public string Tenant => textTenant.Text;
            public string ClientId => textClientId.Text;
            public string ClientSecret => textClientSecret.Text;

            public OAuth2Dialog(OAuth2ConnectionProperties current)
            {
                Text = "OAuth Credentials";
                FormBorderStyle = FormBorderStyle.FixedDialog;
                StartPosition = FormStartPosition.CenterParent;
                MaximizeBox = false;
                MinimizeBox = false;
                ClientSize = new Size(370, 140);

                textTenant.Text = current?.Tenant;
                textClientId.Text = current?.ClientId;

                Controls.Add(new Label { Text = "Tenant", Location = new Point(10, 14), AutoSize = true });
                Controls.Add(textTenant);
                Controls.Add(new Label { Text = "Client Id", Location = new Point(10, 44), AutoSize = true });
                Controls.Add(textClientId);
                Controls.Add(new Label { Text = "Client Secret", Location = new Point(10, 74), AutoSize = true });
                Controls.Add(textClientSecret);

                var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(199, 105) };
                var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(280, 105) };
                Controls.Add(ok);
                Controls.Add(cancel);
                AcceptButton = ok;
                CancelButton = cancel;
            }
        }
    }
}
