using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Linq;
using System.Windows.Forms;

namespace Belverel.DataSync.Providers.ExchangeWebServices.TypeEditors
{
    /// <summary>
    /// Edits the mailbox list as text, one mailbox per line. The list is changed in place, so the
    /// reader that owns it sees the new entries.
    /// </summary>
    public class MailboxPropertyEditor : UITypeEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            var list = value as List<string> ?? new List<string>();

            using (var form = new Form { Text = "Mailboxes", ClientSize = new Size(400, 300), StartPosition = FormStartPosition.CenterParent, MinimizeBox = false, MaximizeBox = false })
            {
                var text = new TextBox { Multiline = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Fill, Text = string.Join(Environment.NewLine, list) };
                var panel = new Panel { Dock = DockStyle.Bottom, Height = 35 };
                var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(230, 6) };
                var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(315, 6) };
                panel.Controls.Add(ok);
                panel.Controls.Add(cancel);
                form.Controls.Add(text);
                form.Controls.Add(panel);
                form.CancelButton = cancel;

                if (form.ShowDialog() == DialogResult.OK)
                {
                    list.Clear();
                    list.AddRange(text.Lines.Select(l => l.Trim()).Where(l => l.Length > 0));
                }
            }

            return list;
        }
    }
}
