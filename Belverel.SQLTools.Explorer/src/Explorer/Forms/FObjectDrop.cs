using System;
using System.Drawing;
using System.Windows.Forms;
using Belverel.SQLTools.Common;

namespace Belverel.SQLTools.Explorer
{
    /// <summary>
    /// Drops several objects at once: the ticked objects of the list are dropped in list order.
    /// </summary>
    public class FObjectDrop : Form
    {
        private readonly CheckedListBox listObjects;
        private readonly SqlObjectCollection _objects;

        public FObjectDrop(SqlObjectCollection objects)
        {
            _objects = objects;
            Text = "Drop Objects";
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(400, 360);

            listObjects = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true };
            foreach (SqlObject o in objects)
                listObjects.Items.Add(o.GetQualifiedName(o.Name));

            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 34, FlowDirection = FlowDirection.RightToLeft };
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            Button drop = new Button { Text = "Drop" };
            drop.Click += new EventHandler(drop_Click);
            buttons.Controls.Add(cancel);
            buttons.Controls.Add(drop);
            Controls.Add(listObjects);
            Controls.Add(buttons);
            CancelButton = cancel;
        }

        private void drop_Click(object sender, EventArgs e)
        {
            if (listObjects.CheckedIndices.Count == 0)
                return;
            if (MessageBox.Show(this, string.Format("Are you sure you wish to drop the {0} selected objects?", listObjects.CheckedIndices.Count), Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                return;

            Cursor = Cursors.WaitCursor;
            try
            {
                foreach (int index in listObjects.CheckedIndices)
                    _objects[index].Drop();
                DialogResult = DialogResult.OK;
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }
    }
}
