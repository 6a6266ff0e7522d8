using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

// ReSharper disable once CheckNamespace
// A wizard page that lets the user pick a database from the server.
public sealed partial class DatabaseSelectionControl
{
	private IContainer components;

	// Caption of the database list.
	private Label databaseLabel;

	// Used to select a database name from the ones available on the server.
	private System.Windows.Forms.ComboBox comboBox1;

	#region Component Designer generated code

	/// <summary>
	/// Required method for Designer support - do not modify
	/// the contents of this method with the code editor.
	/// </summary>
	private void InitializeComponent()
	{
	    databaseLabel = new Label();
	    comboBox1 = new ComboBox();
	    SuspendLayout();
	    // 
	    // databaseLabel
	    // 
	    databaseLabel.AutoSize = true;
	    databaseLabel.Location = new Point(36, 100);
	    databaseLabel.Name = ResourceStrings.GetString(-1051498871);
	    databaseLabel.Size = new Size(56, 13);
	    databaseLabel.TabIndex = 1;
	    databaseLabel.Text = ResourceStrings.GetString(-1051509316);
	    // 
	    // comboBox1
	    // 
	    comboBox1.DropDownStyle = ComboBoxStyle.DropDownList;
	    comboBox1.FormattingEnabled = true;
	    comboBox1.Location = new Point(113, 97);
	    comboBox1.Name = ResourceStrings.GetString(-1051509332);
	    comboBox1.Size = new Size(288, 21);
	    comboBox1.TabIndex = 2;
	    comboBox1.SelectedIndexChanged += OnDatabaseSelectionChanged;
	    // 
	    // DatabaseSelectionControl
	    // 
	    AutoScaleDimensions = new SizeF(6F, 13F);
	    AutoScaleMode = AutoScaleMode.Font;
	    Controls.Add(databaseLabel);
	    Controls.Add(comboBox1);
	    Name = ResourceStrings.GetString(-1051509296);
	    SetActive = ResourceStrings.GetString(-1051509254);
	    BeforeNext = ResourceStrings.GetString(-1051509232);
	    Controls.SetChildIndex(comboBox1, 0);
	    Controls.SetChildIndex(databaseLabel, 0);
	    ResumeLayout(false);
	    PerformLayout();
	}

	#endregion
}
