using System;
using System.Drawing;
using System.Windows.Forms;
using Belverel.SQLTools.Common;

namespace Belverel.SQLTools.Explorer
{
    /// <summary>
    /// Lists one kind of object of a table (Items) with the script of the selected one, and drops the selected one.
    /// </summary>
    public abstract class FTableObjects : Form
    {
        private readonly SqlTable _table;
        private readonly ListBox listItems;
        private readonly TextBox textScript;

        protected FTableObjects(SqlTable table, string kind)
        {
            _table = table;
            Text = string.Format("{0} - {1}", table != null ? table.GetQualifiedName(table.Name) : string.Empty, kind);
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(560, 360);

            listItems = new ListBox { Dock = DockStyle.Left, Width = 200 };
            listItems.SelectedIndexChanged += new EventHandler(listItems_SelectedIndexChanged);
            textScript = new TextBox { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, WordWrap = false, Font = new Font(FontFamily.GenericMonospace, 9) };
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 34, FlowDirection = FlowDirection.RightToLeft };
            Button close = new Button { Text = "Close", DialogResult = DialogResult.Cancel };
            Button drop = new Button { Text = "Drop" };
            drop.Click += new EventHandler(drop_Click);
            buttons.Controls.Add(close);
            buttons.Controls.Add(drop);
            Controls.Add(textScript);
            Controls.Add(listItems);
            Controls.Add(buttons);
            CancelButton = close;
            LoadItems();
        }

        /// <summary>
        /// The objects of the table the form lists, read again after a drop.
        /// </summary>
        protected abstract SqlObjectCollection Items(SqlTable table);

        private void LoadItems()
        {
            listItems.Items.Clear();
            textScript.Text = string.Empty;
            if (_table == null)
                return;
            foreach (SqlObject o in Items(_table))
                listItems.Items.Add(o.Name);
        }

        private SqlObject SelectedItem
        {
            get { return listItems.SelectedIndex >= 0 ? Items(_table)[listItems.SelectedIndex] : null; }
        }

        private void listItems_SelectedIndexChanged(object sender, EventArgs e)
        {
            SqlObject o = SelectedItem;
            try
            {
                textScript.Text = o != null ? o.ScriptCreate().Replace("\r\n", "\n").Replace("\n", "\r\n") : string.Empty;
            }
            catch (Exception ex)
            {
                textScript.Text = ex.Message;
            }
        }

        private void drop_Click(object sender, EventArgs e)
        {
            SqlObject o = SelectedItem;
            if (o == null)
                return;
            if (MessageBox.Show(this, string.Format("Are you sure you wish to drop [{0}]?", o.Name), Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                return;
            try
            {
                _table.Database.ExecuteSqlInTransaction(Global.ApplicationSettings.QueryTimeout, o.ScriptDrop(), true, null, null);
                _table.Refresh();
                LoadItems();
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
