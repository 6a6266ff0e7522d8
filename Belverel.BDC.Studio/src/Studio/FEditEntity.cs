using System;
using System.Drawing;
using System.Windows.Forms;
using Belverel.BDC.Common;
using Belverel.BDC.Studio.Controls;

namespace Belverel.BDC.Studio
{
    /// <summary>
    /// Edits one entity: name, columns (display names, key and title flags), methods with their
    /// input parameters and filters, actions (FEditAction), associations (FEditAssociation) and
    /// properties. Grids edit the entity's own lists; OK recalculates identifiers and properties.
    /// </summary>
    class FEditEntity : Form
    {
        private readonly Entity theEntity;
        private readonly TextBox textName;
        private readonly DataGridWithToolbar gridColumns;
        private readonly DataGridWithToolbar gridMethods;
        private readonly DataGridWithToolbar gridParameters;
        private readonly DataGridWithToolbar gridFilters;
        private readonly DataGridWithToolbar gridActions;
        private readonly DataGridWithToolbar gridAssociations;
        private readonly DataGridWithToolbar gridProperties;
        private AssociationList associations;

        public FEditEntity(Entity entity)
        {
            theEntity = entity;

            Text = "Edit Entity";
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.Sizable;
            ClientSize = new Size(640, 460);
            UIHelper.SetDialogDefaults(this);

            Panel top = new Panel();
            top.Dock = DockStyle.Top;
            top.Height = 36;
            Label labelName = new Label();
            labelName.Text = "Name:";
            labelName.Location = new Point(8, 10);
            labelName.Size = new Size(60, 16);
            textName = new TextBox();
            textName.Location = new Point(70, 7);
            textName.Size = new Size(300, 20);
            textName.Text = entity.Name;
            top.Controls.Add(labelName);
            top.Controls.Add(textName);

            FlowLayoutPanel bottom = new FlowLayoutPanel();
            bottom.Dock = DockStyle.Bottom;
            bottom.Height = 40;
            bottom.FlowDirection = FlowDirection.RightToLeft;
            bottom.Padding = new Padding(4, 6, 4, 4);
            Button ok = new Button();
            ok.Text = "OK";
            ok.Click += ok_Click;
            Button cancel = new Button();
            cancel.Text = "Cancel";
            cancel.DialogResult = DialogResult.Cancel;
            bottom.Controls.Add(cancel);
            bottom.Controls.Add(ok);
            CancelButton = cancel;

            TabControl tabs = new TabControl();
            tabs.Dock = DockStyle.Fill;

            gridColumns = NewGrid(tabs, "Columns");
            gridColumns.LoadStandardBehaviour();
            Format(gridColumns, GridFormatterHelper.FormatColumnGrid, false);
            gridColumns.DataGrid.DataSource = entity.Columns;

            TabPage methodsPage = new TabPage("Methods");
            SplitContainer split = new SplitContainer();
            split.Dock = DockStyle.Fill;
            split.Orientation = Orientation.Horizontal;
            gridMethods = new DataGridWithToolbar();
            gridMethods.Dock = DockStyle.Fill;
            gridMethods.AddDeleteButton();
            split.Panel1.Controls.Add(gridMethods);
            TabControl methodDetail = new TabControl();
            methodDetail.Dock = DockStyle.Fill;
            gridParameters = NewGrid(methodDetail, "Input Parameters");
            gridParameters.LoadStandardBehaviour();
            gridFilters = NewGrid(methodDetail, "Filters");
            gridFilters.LoadStandardBehaviour();
            split.Panel2.Controls.Add(methodDetail);
            methodsPage.Controls.Add(split);
            tabs.TabPages.Add(methodsPage);
            Format(gridMethods, GridFormatterHelper.FormatMethodGrid, false);
            Format(gridParameters, GridFormatterHelper.FormatInputParametersGrid, false);
            Format(gridFilters, GridFormatterHelper.FormatFilterGrid, false);
            gridMethods.DataGrid.DataSource = entity.Methods;
            gridMethods.DataGrid.SelectionChanged += delegate { ShowMethodDetail(); };

            gridActions = NewGrid(tabs, "Actions");
            gridActions.AddButton("Add Action", ImageIndex.Add, addAction_Click);
            gridActions.AddDeleteButton();
            Format(gridActions, GridFormatterHelper.FormatActionGrid, true);
            gridActions.DataGrid.DataSource = entity.Actions;
            gridActions.DataGrid.CellContentClick += gridActions_CellContentClick;

            gridAssociations = NewGrid(tabs, "Associations");
            gridAssociations.AddButton("Add Association", ImageIndex.Add, addAssociation_Click);
            gridAssociations.AddDeleteButton();
            Format(gridAssociations, GridFormatterHelper.FormatAssociationsGrid, true);
            gridAssociations.ItemDeleted += delegate (object sender, EventArgs e, object item)
            {
                Project.Current.Associations.Remove(item as Association);
            };

            gridProperties = NewGrid(tabs, "Properties");
            gridProperties.LoadStandardBehaviour();
            Format(gridProperties, GridFormatterHelper.FormatPropertiesGrid, false);
            gridProperties.DataGrid.DataSource = entity.Properties;

            Controls.Add(tabs);
            Controls.Add(top);
            Controls.Add(bottom);

            LoadAssociations();
            ShowMethodDetail();
        }

        /// <summary>
        /// The grids make their columns when they are bound on screen, so each grid is formatted
        /// whenever its binding completes.
        /// </summary>
        private static void Format(DataGridWithToolbar grid, Action<DataGridView, bool> formatter, bool readOnly)
        {
            grid.DataGrid.DataBindingComplete += delegate { formatter(grid.DataGrid, readOnly); };
        }

        private static DataGridWithToolbar NewGrid(TabControl tabs, string title)
        {
            TabPage page = new TabPage(title);
            DataGridWithToolbar grid = new DataGridWithToolbar();
            grid.Dock = DockStyle.Fill;
            page.Controls.Add(grid);
            tabs.TabPages.Add(page);
            return grid;
        }

        private Method SelectedMethod
        {
            get
            {
                DataGridViewRow row = gridMethods.DataGrid.CurrentRow;
                return row != null && row.Index >= 0 && row.Index < theEntity.Methods.Count ? theEntity.Methods[row.Index] : null;
            }
        }

        private void ShowMethodDetail()
        {
            Method m = SelectedMethod;
            gridParameters.DataGrid.DataSource = m != null ? m.InputParameters : null;
            gridFilters.DataGrid.DataSource = m != null ? m.Filters : null;
        }

        private void LoadAssociations()
        {
            associations = Project.Current.GetAssociations(theEntity);
            gridAssociations.DataGrid.DataSource = associations;
        }

        private void addAction_Click(object sender, EventArgs e)
        {
            using (FEditAction f = new FEditAction(theEntity))
            {
                if (f.ShowDialog(this) == DialogResult.OK)
                {
                    Belverel.BDC.Common.Action a = new Belverel.BDC.Common.Action();
                    f.GetAction(a);
                    theEntity.Actions.Add(a);
                }
            }
        }

        /// <summary>
        /// The action name is a link that opens the action for editing.
        /// </summary>
        private void gridActions_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex < 0 || e.RowIndex >= theEntity.Actions.Count) return;
            if (!(gridActions.DataGrid.Columns[e.ColumnIndex] is DataGridViewLinkColumn)) return;

            Belverel.BDC.Common.Action a = theEntity.Actions[e.RowIndex];
            using (FEditAction f = new FEditAction(theEntity, a))
            {
                if (f.ShowDialog(this) == DialogResult.OK)
                {
                    f.GetAction(a);
                    gridActions.DataGrid.Refresh();
                }
            }
        }

        private void addAssociation_Click(object sender, EventArgs e)
        {
            using (FEditAssociation f = new FEditAssociation(theEntity, null, false))
            {
                if (f.ShowDialog(this) == DialogResult.OK)
                {
                    Association a = new Association();
                    a.Name = f.AssociationName;
                    a.SourceEntity = f.AssociationSourceEntity;
                    a.Entity = theEntity;
                    a.Method = f.AssociationMethod;
                    Project.Current.Associations.Add(a);
                    LoadAssociations();
                }
            }
        }

        private void ok_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(textName.Text))
            {
                MessageBox.Show(this, "Name cannot be Empty", Global.Instance.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            theEntity.Name = textName.Text;
            theEntity.RecalculateIdentifiers();
            theEntity.RecalculateProperties();

            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
