/*
 * A dialog that shows the details of a data transform failure: the message, the method, the target
 * type, the failing property value with its null and DBNull flags, the exception XML in a
 * syntax-highlighted editor, and the table being processed in a virtual-mode grid. The wrapper
 * constructor calls SetUp, which localizes the form, fills the text fields, and assigns
 * DataSource. Assigning DataSource builds the grid columns and sets the row count, and FormatGrid
 * then styles those columns or replaces some of them. Grid cells are read on demand from the store
 * through CellValueNeeded. The store held in DataSource is disposed when another one replaces it,
 * when the dialog is closed with OK, and when the form is disposed.
 */
using System;
using System.Windows.Forms;
using ActiproSoftware.SyntaxEditor;
using Belverel.DataSync.Engine;

namespace Belverel.DataSync.Studio
{
    internal sealed partial class FDataTransformException : Form
    {
        #region Get/Set

        private DataTableStore _dataSource;
        public DataTableStore DataSource
        {
            get => _dataSource;

            // Clearing the rows and columns first means the grid has nothing left that points into
            // the old store. The old store is disposed only when a different instance is assigned,
            // so assigning the same store again keeps it alive. The grid then gets one column per
            // view column and one row per KeyIndex entry: three view columns and fifty keys give a
            // 3 by 50 grid.
            set
            {
                DataGrid.RowCount = 0;
                DataGrid.Columns.Clear();

                if (_dataSource != null && _dataSource != value)
                    _dataSource.Dispose();

                _dataSource = value;

                if (_dataSource != null)
                {
                    DataGrid.Columns.Clear();

                    foreach (var item in DataSource.ViewColumns)
                        DataGrid.Columns.Add(item.ColumnName, item.ColumnName);

                    DataGrid.RowCount = DataSource.KeyIndex.Count;
                }
            }
        }

        private DataGridView DataGrid => dataGridView;

        #endregion

        #region Constructor

        /// <summary>
        /// With no exception, the form is only localized and styled. Its fields stay empty, and the
        /// grid is never put into virtual mode.
        /// </summary>
        public FDataTransformException()
        {
            InitializeComponent();
            
            SetUp(null);
        }

        public FDataTransformException(ExceptionWrapper<DataTransformException> exception)
        {
            InitializeComponent();

            SetUp(exception);
        }

        private void SetUp(ExceptionWrapper<DataTransformException> exception)
        {
            Localize();
            UIHelper.SetDialogDefaults(this);
            UIHelper.SetFont(this);

            if (exception == null)
                return;

            // The handler is attached and VirtualMode is turned on before DataSource sets
            // RowCount. As a result, the grid rows hold no values of their own, and each cell
            // shown is fetched through DataGrid_CellValueNeeded.
            DataGrid.CellValueNeeded += DataGrid_CellValueNeeded;
            DataGrid.VirtualMode = true;
            textException.Text = exception.Message;
            textMethod.Text = exception.Method;
            textTargetType.Text = exception.Exception.TargetType == null ? string.Empty : exception.Exception.TargetType.FullName;
            // The XML language definition is loaded from an embedded resource before the text is
            // set, so the exception XML is highlighted.
            textStackTrace.Document.LoadLanguageFromXml(GetType().Assembly.GetManifestResourceStream(@"Belverel.DataSync.Studio.ActiproSoftware.XML.xml"), 0);
            textStackTrace.Document.Text = exception.ExceptionXml;
            DataSource = exception.Exception.Table;
            // The two flags never both end up checked. DBNull.Value checks only IsDBNull, null
            // checks only IsNull, and any other value leaves both unchecked.
            checkIsDBNull.Checked = exception.Exception.PropertyValue != null && exception.Exception.PropertyValue == DBNull.Value;
            checkIsNull.Checked = exception.Exception.PropertyValue == null;
            // A null value shows as empty text, so only checkIsNull tells null apart from an empty
            // string.
            textPropertyValue.Text = exception.Exception.PropertyValue == null ? string.Empty : exception.Exception.PropertyValue.ToString();

            // This must run after DataSource has been assigned, because FormatGrid indexes the
            // grid columns that the setter created, by position.
            FormatGrid(exception.Exception.Table, dataGridView, true);
        }

        public void Localize()
        {
            Text = StringTable.FDataTransformException_Title;
            labelException.Text = StringTable.FDataTransformException_Label_Exception;
            labelPropertyOrMethod.Text = StringTable.FDataTransformException_Label_PropertyOrMethod;
            labelTarget.Text = StringTable.FDataTransformException_Label_TargetType;
            labelValue.Text = StringTable.FDataTransformException_Label_PropertyValue;
            checkIsDBNull.Text = StringTable.FDataTransformException_Check_IsDBNull;
            checkIsNull.Text = StringTable.FDataTransformException_Check_IsNull;
            labelStackTrace.Text = StringTable.FDataTransformException_Label_StackTrace;
            labelRowData.Text = StringTable.FDataTransformException_Label_RowData;
            buttonOK.Text = StringTable.Close;
        }

        #endregion

        #region Scaling Hackery

        /// <summary>
        /// -1 means no factor has been recorded yet. Only the first width factor is kept: if the
        /// first call passes 1.25, later calls leave scaleX at 1.25.
        /// </summary>
        private float scaleX = -1;
        protected override void ScaleControl(System.Drawing.SizeF factor, BoundsSpecified specified)
        {
            if (scaleX == -1)
                scaleX = factor.Width;

            base.ScaleControl(factor, specified);
        }

        #endregion

        #region DataGrid Event Handlers

        private void DataGrid_CellValueNeeded(object sender, DataGridViewCellValueEventArgs e)
        {
            // The grid column index selects a ViewColumns entry, and that entry's Index selects
            // the field in the row. For example, if ViewColumns[0].Index is 4, column 0 of row r
            // shows Rows[r][4].
            e.Value = DataSource.Rows[e.RowIndex][DataSource.ViewColumns[e.ColumnIndex].Index];
        }

        private void FormatGrid(DataTableStore dt, DataGridView dg, bool readOnly)
        {
            // Each grid column i is assumed to match ViewColumns[i], in the same order the
            // DataSource setter added them. Every column starts at the width from the application
            // settings.
            var defWidth = Global.Instance.ApplicationSettings.ColumnWidth;

            for (var i = 0; i < dt.ViewColumns.Count; i++)
            {
                var c = dg.Columns[i];
                var column = dt.Columns[dt.ViewColumns[i].Index];

                //Set-up Common Properties
                c.SortMode = DataGridViewColumnSortMode.NotSortable;
                c.HeaderText = column.ColumnName;
                c.Width = defWidth;
                c.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
                c.ReadOnly = readOnly;

                // Boolean columns get no null text. Every other column shows StringTable.NullText
                // for null values.
                if (column.DataType != typeof(bool))
                    c.DefaultCellStyle.NullValue = StringTable.NullText;

                if (column.DataType == typeof(Date))
                {
                    c.DefaultCellStyle.Format = Global.Instance.ApplicationSettings.DateFormat;
                }
                else if (column.DataType == typeof(DateTimeOffset))
                {
                    c.DefaultCellStyle.Format = Global.Instance.ApplicationSettings.DateTimeOffsetFormat;
                }
                else if (column.DataType == typeof(DateTime))
                {
                    c.DefaultCellStyle.Format = Global.Instance.ApplicationSettings.DateTimeFormat;
                }
                else if (column.DataType == typeof(bool))
                {
                    c.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
                }
                else if (column.DataType == typeof(byte[]))
                {
                    var col = new DataGridViewTextBoxColumn
                    {
                        DataPropertyName = column.ColumnName,
                        HeaderText = column.ColumnName,
                        DefaultCellStyle =
                        {
                            NullValue = StringTable.NullText
                        },
                        ReadOnly = readOnly,
                        Width = defWidth
                    };

                    // The new column is put at the same position as the old one, so the grid
                    // columns stay aligned with ViewColumns.
                    dg.Columns.RemoveAt(i);
                    dg.Columns.Insert(i, col);
                }
                else if (column.DataType == typeof(string[]))
                {
                    // For string arrays, the header comes from DisplayName instead of ColumnName,
                    // and ReadOnly is not taken from the readOnly argument.
                    var col = new DataGridViewTextBoxStringArrayColumn
                    {
                        DataPropertyName = column.ColumnName,
                        HeaderText = column.DisplayName,
                        DefaultCellStyle =
                        {
                            NullValue = StringTable.NullText
                        },
                        Width = defWidth
                    };

                    // Inserting first moves the old column to i + 1, which is why that index is
                    // the one removed.
                    dg.Columns.Insert(i, col);
                    dg.Columns.RemoveAt(i + 1);
                }
            }
        }

        #endregion

        private void buttonOK_Click(object sender, EventArgs e)
        {
            DataSource?.Dispose();
            DialogResult = DialogResult.OK;
            Close();
        }

        #region Save Error Button

        private void buttonSaveErrorAs_Click(object sender, EventArgs e)
        {
            using (var sfd = new SaveFileDialog())
            {
                sfd.Filter = @"XML Files|*.xml";
                // The suggested name is the exception label text followed by the current local
                // time in brackets, formatted as yyyyMMddHHmmss.
                sfd.FileName = this.labelException.Text + "[" + DateTime.Now.ToString("yyyyMMddHHmmss") + "].xml";
                sfd.CheckPathExists = true;
                if (sfd.ShowDialog(this) == DialogResult.OK)
                {
                    // This writes the exception XML held in the editor, with CRLF line endings.
                    textStackTrace.Document.SaveFile(sfd.FileName, LineTerminator.CarriageReturnNewline);
                }
            }
        }

        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                components?.Dispose();
                if (_dataSource != null)
                {
                    // The field is set to null after disposal, so the store is not reached again
                    // through this form.
                    _dataSource.Dispose();
                    _dataSource = null;
                }
            }
            base.Dispose(disposing);
        }
    }
}
