/*
 * Dialog that lists certificate files from a CertificateManager. Each record becomes a row showing
 * name, remarks, notes and created date, and the record's Summary is kept in the row's Tag as the
 * key for deletion. Add opens CertificateFileForm and reloads the list only after OK. Delete asks
 * for confirmation, then deletes the selected row's file and reloads. When no manager is given,
 * the list stays empty.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

internal sealed class ItemListForm : Form
{
    private readonly CertificateManager _certificateManager;
    private IContainer components;
    private ListView listViewItems;
    private ColumnHeader columnName;
    private ColumnHeader columnCreated;
    private Label labelInfo;
    private Button buttonAdd;
    private Button buttonDelete;
    private Button buttonClose;
    private ColumnHeader columnRemarks;
    private ColumnHeader columnNotes;

    public ItemListForm()
    {
        InitializeComponent();
        Initialize();
    }

    public ItemListForm(CertificateManager certificateManager)
    {
        _certificateManager = certificateManager;
        InitializeComponent();
        Initialize();
    }

    private void Initialize()
    {
        FormStyler.ApplyTheme(this);
        FormStyler.ApplyDpiScaling(this);
        RefreshList();
    }

    private void RefreshList()
    {
        // Delete is disabled on every reload, so only a fresh selection enables it again.
        buttonDelete.Enabled = false;
        listViewItems.Items.Clear();

        if (_certificateManager == null)
            return;

        foreach (MetadataRecord record in _certificateManager.ListCertificateFiles())
        {
            // Subitems must follow the column order set in InitializeComponent: Name, Remarks,
            // Notes, Created. The name falls back to Title when Subtitle is null.
            var item = new ListViewItem(record.Subtitle ?? record.Title);
            item.SubItems.Add(record.Remarks);
            item.SubItems.Add(record.Notes);
            item.SubItems.Add(DateTimeExtensions.FormatDate(record.CreatedAt));
            // The delete handler reads this Tag back and passes it to DeleteCertificateFile.
            item.Tag = record.Summary;
            listViewItems.Items.Add(item);
        }
    }

    private void buttonClose_Click(object sender, EventArgs e)
    {
        DialogResult = DialogResult.Cancel;
        Close();
    }

    private void buttonAdd_Click(object sender, EventArgs e)
    {
        using (var dialog = new CertificateFileForm(_certificateManager))
        {
            if (dialog.ShowDialog(this) == DialogResult.OK)
            {
                RefreshList();
            }
        }
    }

    private void buttonDelete_Click(object sender, EventArgs e)
    {
        if (listViewItems.SelectedItems.Count > 0)
        {
            // Only the first selected row is deleted, even when several rows are selected, because
            // the ListView keeps its default multiple selection.
            var item = listViewItems.SelectedItems[0];
            string message = string.Format("Delete '{0}'?", item.Text);

            if (MessageBox.Show(this, message, this.Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                _certificateManager.DeleteCertificateFile(item.Tag as string);
                RefreshList();
            }
        }
    }

    private void listViewItems_SelectedIndexChanged(object sender, EventArgs e)
    {
        buttonDelete.Enabled = listViewItems.SelectedItems.Count > 0;
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        this.listViewItems = new ListView();
        this.columnName = new ColumnHeader();
        this.columnRemarks = new ColumnHeader();
        this.columnNotes = new ColumnHeader();
        this.columnCreated = new ColumnHeader();
        this.labelInfo = new Label();
        this.buttonAdd = new Button();
        this.buttonDelete = new Button();
        this.buttonClose = new Button();
        this.SuspendLayout();
        //
        // listViewItems
        //
        this.listViewItems.Columns.AddRange(new ColumnHeader[] { this.columnName, this.columnRemarks, this.columnNotes, this.columnCreated });
        this.listViewItems.HideSelection = false;
        this.listViewItems.Location = new Point(12, 52);
        this.listViewItems.Name = "listViewItems";
        this.listViewItems.Size = new Size(552, 200);
        this.listViewItems.TabIndex = 0;
        this.listViewItems.UseCompatibleStateImageBehavior = false;
        this.listViewItems.View = View.Details;
        this.listViewItems.FullRowSelect = true;
        this.listViewItems.SelectedIndexChanged += new EventHandler(this.listViewItems_SelectedIndexChanged);
        //
        // columnName
        //
        this.columnName.Text = "Name";
        this.columnName.Width = 200;
        //
        // columnRemarks
        //
        this.columnRemarks.Text = "Remarks";
        this.columnRemarks.Width = 120;
        //
        // columnCreated
        //
        this.columnCreated.Text = "Created";
        this.columnCreated.Width = 160;
        //
        // columnNotes
        //
        this.columnNotes.Text = "Notes";
        this.columnNotes.Width = 120;
        //
        // labelInfo
        //
        this.labelInfo.AutoSize = true;
        this.labelInfo.Location = new Point(9, 21);
        this.labelInfo.Name = "labelInfo";
        this.labelInfo.Size = new Size(239, 13);
        this.labelInfo.TabIndex = 1;
        this.labelInfo.Text = "Certificate files stored on this machine:";
        //
        // buttonAdd
        //
        this.buttonAdd.Location = new Point(343, 281);
        this.buttonAdd.Name = "buttonAdd";
        this.buttonAdd.Size = new Size(99, 23);
        this.buttonAdd.TabIndex = 2;
        this.buttonAdd.Text = "Add...";
        this.buttonAdd.UseVisualStyleBackColor = true;
        this.buttonAdd.Click += new EventHandler(this.buttonAdd_Click);
        //
        // buttonDelete
        //
        this.buttonDelete.Location = new Point(12, 281);
        this.buttonDelete.Name = "buttonDelete";
        this.buttonDelete.Size = new Size(99, 23);
        this.buttonDelete.TabIndex = 3;
        this.buttonDelete.Text = "Delete";
        this.buttonDelete.UseVisualStyleBackColor = true;
        this.buttonDelete.Click += new EventHandler(this.buttonDelete_Click);
        //
        // buttonClose
        //
        this.buttonClose.Location = new Point(465, 281);
        this.buttonClose.Name = "buttonClose";
        this.buttonClose.Size = new Size(99, 23);
        this.buttonClose.TabIndex = 4;
        this.buttonClose.Text = "Close";
        this.buttonClose.UseVisualStyleBackColor = true;
        this.buttonClose.Click += new EventHandler(this.buttonClose_Click);
        //
        // ItemListForm
        //
        this.AutoScaleDimensions = new SizeF(6F, 13F);
        this.AutoScaleMode = AutoScaleMode.Font;
        this.ClientSize = new Size(576, 320);
        this.Controls.Add(this.buttonClose);
        this.Controls.Add(this.buttonDelete);
        this.Controls.Add(this.buttonAdd);
        this.Controls.Add(this.labelInfo);
        this.Controls.Add(this.listViewItems);
        this.FormBorderStyle = FormBorderStyle.FixedDialog;
        this.Name = "ItemListForm";
        this.ShowInTaskbar = false;
        this.StartPosition = FormStartPosition.CenterParent;
        this.Text = "Certificate Files";
        this.ResumeLayout(false);
        this.PerformLayout();
    }
}
