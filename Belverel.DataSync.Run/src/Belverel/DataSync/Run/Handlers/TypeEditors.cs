using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;

namespace Belverel.DataSync.Run.Handlers
{
    /// <summary>
    /// Property-grid editor: picks an existing file; cancelling keeps the old value.
    /// </summary>
    public class FileNameEditor : UITypeEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            using (var f = CreateDialog())
            {
                f.FileName = value as string;
                return f.ShowDialog() == DialogResult.OK ? f.FileName : value;
            }
        }

        protected virtual FileDialog CreateDialog()
        {
            return new OpenFileDialog { CheckPathExists = true };
        }
    }

    /// <summary>
    /// Property-grid editor for a file that must exist (a file to upload).
    /// </summary>
    public class OpenFileNameEditor : FileNameEditor
    {
        protected override FileDialog CreateDialog()
        {
            return new OpenFileDialog { CheckFileExists = true, CheckPathExists = true };
        }
    }

    /// <summary>
    /// Property-grid editor for a file to be written (a download target).
    /// </summary>
    public class SaveFileNameEditor : FileNameEditor
    {
        protected override FileDialog CreateDialog()
        {
            return new SaveFileDialog { CheckPathExists = true };
        }
    }

    /// <summary>
    /// Property-grid editor: picks a folder; cancelling keeps the old value.
    /// </summary>
    public class FileFolderEditor : UITypeEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            using (var f = new FolderBrowserDialog())
            {
                f.SelectedPath = value as string;
                return f.ShowDialog() == DialogResult.OK ? f.SelectedPath : value;
            }
        }
    }

    /// <summary>
    /// Property-grid editor for a Username property: asks for the user name and password and
    /// writes the password to the Password property of the same object (hidden from the grid).
    /// </summary>
    public class UsernameEditor : UITypeEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            var instance = context?.Instance;
            var passwordProperty = instance == null ? null : TypeDescriptor.GetProperties(instance)["Password"];

            using (var form = new Form())
            {
                var user = new TextBox { Text = value as string, Dock = DockStyle.Top };
                var password = new TextBox { UseSystemPasswordChar = true, Dock = DockStyle.Top };
                if (passwordProperty != null)
                    password.Text = passwordProperty.GetValue(instance) as string;
                var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };

                form.Text = "Credentials";
                form.StartPosition = FormStartPosition.CenterParent;
                form.Size = new System.Drawing.Size(320, 160);
                form.Controls.Add(password);
                form.Controls.Add(new Label { Text = "Password", Dock = DockStyle.Top });
                form.Controls.Add(user);
                form.Controls.Add(new Label { Text = "Username", Dock = DockStyle.Top });
                form.Controls.Add(ok);
                form.AcceptButton = ok;

                if (form.ShowDialog() == DialogResult.OK)
                {
                    passwordProperty?.SetValue(instance, password.Text);
                    return user.Text;
                }
            }
            return value;
        }
    }
}
