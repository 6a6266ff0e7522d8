/*
 * Hosts one docked, single-select, two-column details ListView and hands that same instance out
 * through GetListView, so callers fill and read its rows directly.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

public sealed class DetailsListControl : UserControl
{
	private IContainer components = null;
	private ListView listView1;
	private ColumnHeader columnHeader1;
	private ColumnHeader columnHeader2;

	public DetailsListControl()
	{
		InitializeComponent();
	}

	public ListView GetListView() {
		return listView1;
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing)
			components?.Dispose();

		base.Dispose(disposing);
	}

	private void InitializeComponent()
	{
		listView1 = new ListView();
		columnHeader1 = new ColumnHeader();
		columnHeader2 = new ColumnHeader();
		SuspendLayout();

		listView1.Columns.AddRange(new ColumnHeader[] { columnHeader1, columnHeader2 });
		listView1.Dock = DockStyle.Fill;
		listView1.FullRowSelect = true;
		listView1.HeaderStyle = ColumnHeaderStyle.Nonclickable;
		listView1.HideSelection = false;
		listView1.Location = new Point(0, 0);
		listView1.MultiSelect = false;
		listView1.Name = ResourceStrings.GetString(-1051493540);
		listView1.Size = new Size(707, 444);
		listView1.TabIndex = 1;
		listView1.UseCompatibleStateImageBehavior = false;
		listView1.View = View.Details;

		columnHeader1.Text = ResourceStrings.GetString(-1051495235);
		columnHeader1.Width = 150;

		columnHeader2.Text = ResourceStrings.GetString(-1051495211);
		columnHeader2.Width = 350;

		AutoScaleDimensions = new SizeF(6f, 13f);
		AutoScaleMode = AutoScaleMode.Font;
		Controls.Add(listView1);
		Name = ResourceStrings.GetString(-1051493567);
		Size = new Size(707, 444);
		ResumeLayout(false);
	}
}
