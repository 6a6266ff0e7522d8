/*
 * Shows a failed data transform in a dialog: its message, method, target type, the offending
 * property value with null and DBNull flags, an XML rendering in a syntax editor, and the related
 * table in a grid. The grid runs in virtual mode, so DataGridView_CellValueNeeded reads each cell
 * from the DataTableStore on demand. The dialog owns that store and disposes it when it is
 * replaced, when Close is clicked, and in Dispose. Save to File writes the editor's text to disk.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Belverel.DataSync;
using Belverel.DataSync.Engine;
using ActiproSoftware.Text.Implementation;

internal sealed class ExceptionDialog : Form
{
    /// <summary>
    /// Store that backs the grid rows; its ViewColumns order matches the grid's column order by
    /// position.
    /// </summary>
    private DataTableStore _previewdataStore;
    private IContainer components;
    private Button cmdClose;
    private DataGridView dataGridView1;
    private Label lblTitle;
    private TextBox txtExceptionMessage;
    private Label lblException;
    private TextBox txtMethod;
    private ActiproSoftware.UI.WinForms.Controls.SyntaxEditor.SyntaxEditor xmlTextEditor1;
    private Label label1;
    private Label label8;
    private TextBox txtTargetType;
    private Label label9;
    private CheckBox chkIsDBNull;
    private CheckBox chkIsNull;
    private TextBox txtPropertyValue;
    private Label lblPropertyValue;
    private Button cmdSave;
    /// <summary>
    /// -1 means no scale factor has been recorded yet; ScaleControl stores the first width factor
    /// it receives.
    /// </summary>
    private float _initialFormSize = -1.0f;

    public ExceptionDialog()
    {
        InitializeComponent();
        // With no exception, only text and styling are applied, leaving the grid unbound and the
        // fields empty.
        Initialize(null);
    }

    public ExceptionDialog(ExceptionWrapper<DataTransformException> exception)
    {
        InitializeComponent();
        Initialize(exception);
    }

    public DataTableStore GetDataStore()
    {
        return _previewdataStore;
    }

    public void SetDataStore(DataTableStore value)
    {
        // Rows are dropped before the old store is disposed, so the virtual grid holds no rows
        // that would read from it.
        DataGridView().RowCount = 0;
        DataGridView().Columns.Clear();

        // Passing the current store again keeps it alive; only a different previous store is
        // disposed.
        if (_previewdataStore != null && _previewdataStore != value)
        {
            _previewdataStore.Dispose();
        }

        _previewdataStore = value;

        if (_previewdataStore != null)
        {
            DataGridView().Columns.Clear();

            foreach (var dviewCol in GetDataStore().ViewColumns)
            { 
                DataGridView().Columns.Add(dviewCol.ColumnName, dviewCol.ColumnName);
            }

            // In virtual mode this sets how many rows the grid requests, one per KeyIndex entry.
            DataGridView().RowCount = GetDataStore().KeyIndex.Count;
        } 
    }

    private DataGridView DataGridView()
    {
        return dataGridView1;
    }

    private void Initialize(ExceptionWrapper<DataTransformException> exception)
    {
        ApplyLocalizedText();
        FormStyler.ApplyDarkmode(this);
        FormStyler.ApplyTheme(this);

        if (exception != null)
        {
            // Uses the inner exception when there is one, otherwise the transform exception
            // itself, as the source of the XML text.
            var transformException = new ExceptionWrapper<Exception>(exception.Exception?.InnerException ?? exception.Exception);
            // The handler is attached and VirtualMode set before SetDataStore assigns RowCount, so
            // cell values come from the store on request.
            this.DataGridView().CellValueNeeded += new DataGridViewCellValueEventHandler(DataGridView_CellValueNeeded);
            this.DataGridView().VirtualMode = true;
            this.txtExceptionMessage.Text = exception.Exception.Message;
            this.txtMethod.Text = exception.Exception.Method;
            this.txtTargetType.Text = exception.Exception.TargetType == null ? string.Empty : exception.Exception.TargetType.FullName;
            SyntaxLanguageDefinitionSerializer sldl = new SyntaxLanguageDefinitionSerializer();
            
            // Load the XML language and configure its look and feel.
            xmlTextEditor1.Document.Language = sldl.LoadFromStream(GetType().Assembly.GetManifestResourceStream("DataSync.Studio.Studios.Sync.Resources.XML.langdef.xml"));
            xmlTextEditor1.Document.SetText(transformException.ExceptionXml);
            SetDataStore(exception.Exception.Table);
            // DBNull and null are told apart by the two check boxes, because both leave the value
            // box empty.
            chkIsDBNull.Checked = exception.Exception.PropertyValue != null && exception.Exception.PropertyValue == DBNull.Value;
            chkIsNull.Checked = exception.Exception.PropertyValue == null;
            txtPropertyValue.Text = exception.Exception.PropertyValue == null ? string.Empty : exception.Exception.PropertyValue.ToString();
            // Must follow SetDataStore, since it restyles the grid columns that SetDataStore
            // created, matching them to ViewColumns by position.
            SetDataGridViewColumnDisplay(exception.Exception.Table, this.DataGridView(), true);
        }
    }

    public void ApplyLocalizedText()
    {
        this.Text = UiStrings.LoadString47();
        lblTitle.Text = UiStrings.LoadString41();
        lblException.Text = UiStrings.LoadString42();
        label9.Text = UiStrings.LoadString46();
        lblPropertyValue.Text = UiStrings.LoadString43();
        chkIsDBNull.Text = UiStrings.LoadString39();
        chkIsNull.Text = UiStrings.LoadString40();
        label1.Text = UiStrings.LoadString45();
        label8.Text = UiStrings.LoadString44();
        cmdClose.Text = UiStrings.LoadString03();
    }
    protected override void ScaleControl(SizeF factor, BoundsSpecified specified)
    {
        if (_initialFormSize == -1.0f)
            _initialFormSize = factor.Width;
        base.ScaleControl(factor, specified);
    }

    private void DataGridView_CellValueNeeded(object sender, DataGridViewCellValueEventArgs e)
    {
        // Maps the grid column to the store's own column index; for example, if
        // ViewColumns[0].Index is 3, grid column 0 shows field 3 of the row.
        e.Value = GetDataStore().Rows[e.RowIndex][GetDataStore().ViewColumns[e.ColumnIndex].Index];
    }

    private void SetDataGridViewColumnDisplay(DataTableStore dataStore, DataGridView dataGridView, bool readOnly)
    {
        // One width from settings is used for every column, including replacement columns.
        int columnWidth = AppContext.GetCurrent().GetSettings().GetPreviewColumnWidth();

        for (int i = 0; i < dataStore.ViewColumns.Count; i++)
        {
            var dataGridViewColumn = dataGridView.Columns[i];
            var dataTableStoreColumn = dataStore.Columns[dataStore.ViewColumns[i].Index];

            dataGridViewColumn.SortMode = DataGridViewColumnSortMode.NotSortable;
            dataGridViewColumn.HeaderText = dataTableStoreColumn.ColumnName;
            dataGridViewColumn.Width = columnWidth;
            dataGridViewColumn.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
            dataGridViewColumn.ReadOnly = readOnly;
            // Bool columns get no null text and are centred below; every other column shows
            // LoadString71 text for null cells.
            if (dataTableStoreColumn.DataType != typeof(bool))
            {
                dataGridViewColumn.DefaultCellStyle.NullValue = UiStrings.LoadString71();
            }

            if (dataTableStoreColumn.DataType == typeof(Date))
            {
                dataGridViewColumn.DefaultCellStyle.Format = AppContext.GetCurrent().GetSettings().GetDateFormat();
            }
            else if (dataTableStoreColumn.DataType == typeof(DateTimeOffset))
            {
                dataGridViewColumn.DefaultCellStyle.Format = AppContext.GetCurrent().GetSettings().GetDateTimeOffsetFormat();
            }
            else if (dataTableStoreColumn.DataType == typeof(DateTime))
            {
                dataGridViewColumn.DefaultCellStyle.Format = AppContext.GetCurrent().GetSettings().GetDateTimeFormat();
            }
            else if (dataTableStoreColumn.DataType == typeof(bool))
            {
                dataGridViewColumn.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            }
            else if (dataTableStoreColumn.DataType == typeof(byte[]))
            {
                var col = new DataGridViewTextBoxColumn()
                {
                    DataPropertyName = dataTableStoreColumn.ColumnName,
                    HeaderText = dataTableStoreColumn.ColumnName,
                    DefaultCellStyle = { NullValue = UiStrings.LoadString71() },
                    ReadOnly = readOnly,
                    Width = columnWidth
                };

                // The byte[] column is replaced at the same position; the new column carries only
                // the properties set in its initializer.
                dataGridView.Columns.RemoveAt(i);
                dataGridView.Columns.Insert(i, col);
            }
            else if (dataTableStoreColumn.DataType == typeof(string[]))
            {
                var col = new TemplateTextColumn
                {
                    DataPropertyName = dataTableStoreColumn.ColumnName,
                    HeaderText = dataTableStoreColumn.DisplayName,
                    DefaultCellStyle = { NullValue = UiStrings.LoadString71() },
                    Width = columnWidth
                };

                // Inserting at i pushes the old column to i+1, which is then removed, so the new
                // column ends at position i with the DisplayName header.
                dataGridView.Columns.Insert(i, col);
                dataGridView.Columns.RemoveAt(i+1);
            }
        }
    }

    private void CmdClose_OnClick(object sender, EventArgs e)
    {
        // Disposes the store before the form closes, so the grid's data is released as soon as the
        // user dismisses the dialog.
        _previewdataStore?.Dispose();
        DialogResult = DialogResult.OK;
        Close();
    }

    private void BtnSave_Click(object sender, EventArgs e)
    {
        using (var sfd = new SaveFileDialog())
        {
            sfd.Filter = DataSyncStudio.Strings.DataSaveDialogFilter;
            // The default name is the title text, a hyphen, today's date as yyyyMMdd, and ".xml".
            sfd.FileName = $"{lblTitle.Text}-{DateTime.Now:yyyyMMdd}.xml";
            sfd.CheckPathExists = true;

            if (sfd.ShowDialog(this) == DialogResult.OK)
            {
                // Writes the editor's current text with CR LF line endings.
                xmlTextEditor1.Document.SaveFile(sfd.FileName, ActiproSoftware.Text.LineTerminator.CarriageReturnNewline);
            }
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            if (components != null)
                components.Dispose();
            if (_previewdataStore != null)
            {
                // Nulled after disposal so the field no longer references the disposed store.
                _previewdataStore.Dispose();
                _previewdataStore = null;
            }
        }
        base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    private void InitializeComponent()
    {
        cmdClose = new Button();
        dataGridView1 = new DataGridView();
        lblTitle = new Label();
        txtExceptionMessage = new TextBox();
        lblException = new Label();
        txtMethod = new TextBox();
        xmlTextEditor1 = new ActiproSoftware.UI.WinForms.Controls.SyntaxEditor.SyntaxEditor();
        label1 = new Label();
        label8 = new Label();
        txtTargetType = new TextBox();
        label9 = new Label();
        chkIsNull = new CheckBox();
        chkIsDBNull = new CheckBox();
        txtPropertyValue = new TextBox();
        lblPropertyValue = new Label();
        cmdSave = new Button();
        ((System.ComponentModel.ISupportInitialize)dataGridView1).BeginInit();
        SuspendLayout();
        // 
        // cmdClose
        // 
        cmdClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        cmdClose.Location = new Point(474, 497);
        cmdClose.Name = "cmdClose";
        cmdClose.Size = new Size(75, 23);
        cmdClose.TabIndex = 3;
        cmdClose.Text = "&Close";
        cmdClose.UseVisualStyleBackColor = true;
        cmdClose.Click += CmdClose_OnClick;
        // 
        // dataGridView1
        // 
        dataGridView1.AllowUserToAddRows = false;
        dataGridView1.AllowUserToDeleteRows = false;
        dataGridView1.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        dataGridView1.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
        dataGridView1.Location = new Point(16, 372);
        dataGridView1.Name = "dataGridView1";
        dataGridView1.ReadOnly = true;
        dataGridView1.Size = new Size(534, 113);
        dataGridView1.TabIndex = 5;
        // 
        // lblTitle
        // 
        lblTitle.AutoSize = true;
        lblTitle.Location = new Point(16, 13);
        lblTitle.Name = "lblTitle";
        lblTitle.Size = new Size(133, 13);
        lblTitle.TabIndex = 6;
        lblTitle.Text = "Failed to process records";
        // 
        // txtExceptionMessage
        // 
        txtExceptionMessage.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        txtExceptionMessage.Location = new Point(183, 10);
        txtExceptionMessage.Name = "txtExceptionMessage";
        txtExceptionMessage.ReadOnly = true;
        txtExceptionMessage.Size = new Size(367, 20);
        txtExceptionMessage.TabIndex = 7;
        // 
        // lblException
        // 
        lblException.AutoSize = true;
        lblException.Location = new Point(111, 50);
        lblException.Name = "lblException";
        lblException.Size = new Size(100, 13);
        lblException.TabIndex = 8;
        lblException.Text = "Exception Message";
        // 
        // txtMethod
        // 
        txtMethod.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        txtMethod.Location = new Point(232, 47);
        txtMethod.Name = "txtMethod";
        txtMethod.ReadOnly = true;
        txtMethod.Size = new Size(317, 20);
        txtMethod.TabIndex = 9;
        // 
        // xmlTextEditor1
        // 
        xmlTextEditor1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        xmlTextEditor1.Font = new Font("Tahoma", 9.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
        xmlTextEditor1.Location = new Point(16, 199);
        xmlTextEditor1.Name = "xmlTextEditor1";
        xmlTextEditor1.Size = new Size(534, 130);
        xmlTextEditor1.TabIndex = 10;
        // 
        // label1
        // 
        label1.AutoSize = true;
        label1.Location = new Point(16, 172);
        label1.Name = "label1";
        label1.Size = new Size(67, 13);
        label1.TabIndex = 11;
        label1.Text = "XML Message";
        // 
        // label8
        // 
        label8.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
        label8.AutoSize = true;
        label8.Location = new Point(16, 343);
        label8.Name = "label8";
        label8.Size = new Size(58, 13);
        label8.TabIndex = 12;
        label8.Text = "Data Output";
        // 
        // txtTargetType
        // 
        txtTargetType.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        txtTargetType.Location = new Point(263, 91);
        txtTargetType.Name = "txtTargetType";
        txtTargetType.ReadOnly = true;
        txtTargetType.Size = new Size(205, 20);
        txtTargetType.TabIndex = 14;
        // 
        // label9
        // 
        label9.AutoSize = true;
        label9.Location = new Point(180, 94);
        label9.Name = "label9";
        label9.Size = new Size(68, 13);
        label9.TabIndex = 13;
        label9.Text = "Target Type:";
        // 
        // chkIsNull
        // 
        chkIsNull.AutoSize = true;
        chkIsNull.Enabled = false;
        chkIsNull.Location = new Point(114, 130);
        chkIsNull.Name = "chkIsNull";
        chkIsNull.Size = new Size(55, 17);
        chkIsNull.TabIndex = 17;
        chkIsNull.Text = "&Null";
        chkIsNull.UseVisualStyleBackColor = true;
        // 
        // chkIsDBNull
        // 
        chkIsDBNull.AutoSize = true;
        chkIsDBNull.Enabled = false;
        chkIsDBNull.Location = new Point(19, 130);
        chkIsDBNull.Name = "chkIsDBNull";
        chkIsDBNull.Size = new Size(70, 17);
        chkIsDBNull.TabIndex = 16;
        chkIsDBNull.Text = "DbNull";
        chkIsDBNull.UseVisualStyleBackColor = true;
        // 
        // txtPropertyValue
        // 
        txtPropertyValue.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        txtPropertyValue.Location = new Point(344, 127);
        txtPropertyValue.Name = "txtPropertyValue";
        txtPropertyValue.ReadOnly = true;
        txtPropertyValue.Size = new Size(205, 20);
        txtPropertyValue.TabIndex = 18;
        // 
        // lblPropertyValue
        // 
        lblPropertyValue.AutoSize = true;
        lblPropertyValue.Location = new Point(249, 131);
        lblPropertyValue.Name = "lblPropertyValue";
        lblPropertyValue.Size = new Size(79, 13);
        lblPropertyValue.TabIndex = 19;
        lblPropertyValue.Text = "Property Val";
        // 
        // cmdSave
        // 
        cmdSave.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        cmdSave.Location = new Point(344, 497);
        cmdSave.Name = "cmdSave";
        cmdSave.Size = new Size(107, 23);
        cmdSave.TabIndex = 20;
        cmdSave.Text = "Save to File";
        cmdSave.UseVisualStyleBackColor = true;
        cmdSave.Click += BtnSave_Click;
        // 
        // ExceptionDialog
        // 
        AcceptButton = cmdClose;
        AutoScaleDimensions = new SizeF(6F, 13F);
        AutoScaleMode = AutoScaleMode.Font;
        ClientSize = new Size(561, 532);
        Controls.Add(cmdSave);
        Controls.Add(lblPropertyValue);
        Controls.Add(txtPropertyValue);
        Controls.Add(chkIsNull);
        Controls.Add(chkIsDBNull);
        Controls.Add(txtTargetType);
        Controls.Add(label9);
        Controls.Add(label8);
        Controls.Add(label1);
        Controls.Add(xmlTextEditor1);
        Controls.Add(txtMethod);
        Controls.Add(lblException);
        Controls.Add(txtExceptionMessage);
        Controls.Add(lblTitle);
        Controls.Add(dataGridView1);
        Controls.Add(cmdClose);
        Name = "DataPreview";
        ShowIcon = false;
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterParent;
        Text = "Failed to process Transaction Record";
        ((System.ComponentModel.ISupportInitialize)dataGridView1).EndInit();
        ResumeLayout(false);
        PerformLayout();
    }

    #endregion
}
