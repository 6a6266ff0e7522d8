using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Belverel.SQLTools.Explorer
{
    /// <summary>
    /// Picks a list of columns (the unique or the ignored columns of a data compare) from the
    /// table's columns.
    /// </summary>
    public class FDataCompareEditKeys : Form
    {
        private readonly Label labelSource;
        private readonly Label labelChosen;
        private readonly ListBox listSource;
        private readonly ListBox listChosen;

        public FDataCompareEditKeys(List<string> columns, List<string> chosen)
        {
            Text = "Choose Columns";
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new Size(420, 300);

            labelSource = new Label { Location = new Point(12, 8), AutoSize = true, Text = "Columns" };
            labelChosen = new Label { Location = new Point(240, 8), AutoSize = true, Text = "Chosen" };
            listSource = new ListBox { Location = new Point(12, 28), Size = new Size(168, 220) };
            listChosen = new ListBox { Location = new Point(240, 28), Size = new Size(168, 220) };
            foreach (string c in columns)
            {
                if (!chosen.Contains(c))
                    listSource.Items.Add(c);
            }
            foreach (string c in chosen)
                listChosen.Items.Add(c);

            Button add = new Button { Text = ">", Location = new Point(190, 90), Width = 40 };
            add.Click += delegate { Move(listSource, listChosen); };
            Button remove = new Button { Text = "<", Location = new Point(190, 130), Width = 40 };
            remove.Click += delegate { Move(listChosen, listSource); };
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(252, 262) };
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(333, 262) };
            Controls.AddRange(new Control[] { labelSource, labelChosen, listSource, listChosen, add, remove, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
        }

        private static void Move(ListBox from, ListBox to)
        {
            if (from.SelectedItem == null)
                return;
            object item = from.SelectedItem;
            from.Items.Remove(item);
            to.Items.Add(item);
        }

        public void SetLabels(string title, string sourceLabel, string chosenLabel)
        {
            Text = title;
            labelSource.Text = sourceLabel;
            labelChosen.Text = chosenLabel;
        }

        /// <summary>
        /// The chosen columns joined with ", ", or DBNull when none is chosen.
        /// </summary>
        public object GetColumnList()
        {
            if (listChosen.Items.Count == 0)
                return DBNull.Value;
            List<string> names = new List<string>();
            foreach (object o in listChosen.Items)
                names.Add(o.ToString());
            return string.Join(", ", names.ToArray());
        }
    }
}
