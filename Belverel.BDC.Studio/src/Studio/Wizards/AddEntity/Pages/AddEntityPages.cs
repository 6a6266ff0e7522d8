using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

using Belverel.BDC.Common;
using Belverel.BDC.Wizard;
using DatabaseSchema.SqlSchemaNavigator;

namespace Belverel.BDC.Studio.Wizards.AddEntity.Pages
{
    /// <summary>
    /// First page: tells what the wizard does.
    /// </summary>
    public class AddEntityPageStart : AddEntityInternalWizardPage
    {
        public AddEntityPageStart()
        {
            Name = "AddEntityPageStart";
            Title = "Entity Wizard";
            SubTitle = "This wizard creates a Business Data Catalog entity";

            Label text = new Label();
            text.Location = new Point(60, 91);
            text.Size = new Size(393, 120);
            text.Text = "An entity describes one kind of business data (a table, a view, a stored procedure, " +
                "a query or a web service method) together with its identifier, title column and the " +
                "methods SharePoint uses to find it.\n\nClick Next to continue.";
            Controls.Add(text);
        }

        public override void OnSetActive(CancelEventArgs e)
        {
            base.OnSetActive(e);
            SetWizardButtons(WizardButtons.Next);
        }
    }

    /// <summary>
    /// Entity name; for an entity built from a schema object it starts as that entity's name.
    /// </summary>
    public class AddEntityPageName : AddEntityInternalWizardPage
    {
        private readonly TextBox textName;

        public AddEntityPageName()
        {
            Name = "AddEntityPageName";
            Title = "Entity Name";
            SubTitle = "Set the name of the entity";

            Label label = new Label();
            label.Location = new Point(60, 110);
            label.Size = new Size(100, 16);
            label.Text = "Entity name:";
            textName = new TextBox();
            textName.Location = new Point(160, 107);
            textName.Size = new Size(250, 20);
            textName.TextChanged += delegate { UpdateButtons(); };
            Controls.Add(label);
            Controls.Add(textName);
        }

        public override void OnSetActive(CancelEventArgs e)
        {
            base.OnSetActive(e);
            if (SharedData.Entity != null && string.IsNullOrEmpty(textName.Text))
                textName.Text = SharedData.Entity.Name;
            else if (!string.IsNullOrEmpty(SharedData.EntityName))
                textName.Text = SharedData.EntityName;
            UpdateButtons();
        }

        private void UpdateButtons()
        {
            bool last = Wizard != null && Wizard.Pages[Wizard.Pages.Count - 1].Equals(this);
            WizardButtons next = last ? WizardButtons.Finish : WizardButtons.Next;
            SetWizardButtons(WizardButtons.Back | (string.IsNullOrEmpty(textName.Text) ? WizardButtons.None : next));
        }

        public override void OnWizardNext(WizardPageEventArgs e)
        {
            UpdateData();
            base.OnWizardNext(e);
        }

        public override void OnWizardFinish(CancelEventArgs e)
        {
            UpdateData();
            base.OnWizardFinish(e);
        }

        private void UpdateData()
        {
            SharedData.EntityName = textName.Text;
            if (SharedData.Entity != null)
                SharedData.Entity.Name = textName.Text;
        }
    }

    /// <summary>
    /// Marks the key (identifier) columns of the entity.
    /// </summary>
    public class AddEntityPageKeyColumn : AddEntityInternalWizardPage
    {
        private readonly CheckedListBox listColumns;

        public AddEntityPageKeyColumn()
        {
            Name = "AddEntityPageKeyColumn";
            Title = "Set Key Columns";
            SubTitle = "Choose the columns that identify one instance of the entity";

            listColumns = new CheckedListBox();
            listColumns.CheckOnClick = true;
            listColumns.Location = new Point(60, 80);
            listColumns.Size = new Size(393, 210);
            Controls.Add(listColumns);
        }

        public override void OnSetActive(CancelEventArgs e)
        {
            base.OnSetActive(e);
            bool last = Wizard.Pages[Wizard.Pages.Count - 1].Equals(this);
            SetWizardButtons(WizardButtons.Back | (last ? WizardButtons.Finish : WizardButtons.Next));

            listColumns.Items.Clear();
            if (SharedData.Entity == null) return;
            foreach (EntityColumn c in SharedData.Entity.Columns)
            {
                listColumns.Items.Add(c.OriginalName, c.IsKey);
            }
        }

        public override void OnWizardNext(WizardPageEventArgs e)
        {
            if (!UpdateData()) { e.Cancel = true; return; }
            base.OnWizardNext(e);
        }

        public override void OnWizardFinish(CancelEventArgs e)
        {
            if (!UpdateData()) { e.Cancel = true; return; }
            base.OnWizardFinish(e);
        }

        private bool UpdateData()
        {
            if (SharedData.Entity == null) return true;
            if (listColumns.CheckedItems.Count == 0)
            {
                MessageBox.Show(this, "Choose at least one key column.", Global.Instance.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return false;
            }
            for (int i = 0; i < listColumns.Items.Count; i++)
            {
                SharedData.Entity.Columns[i].IsKey = listColumns.GetItemChecked(i);
            }
            SharedData.Entity.RecalculateIdentifiers();
            return true;
        }
    }

    /// <summary>
    /// Last page for tables, views and queries: the columns the finder method filters on. Finish
    /// builds the finder, specific finder and id enumerator methods.
    /// </summary>
    public class AddEntityPageFilterColumn : AddEntityInternalWizardPage
    {
        private readonly CheckedListBox listColumns;

        public AddEntityPageFilterColumn()
        {
            Name = "AddEntityPageFilterColumn";
            Title = "Set Filter Columns";
            SubTitle = "Choose the columns users can search the entity by";

            listColumns = new CheckedListBox();
            listColumns.CheckOnClick = true;
            listColumns.Location = new Point(60, 80);
            listColumns.Size = new Size(393, 210);
            Controls.Add(listColumns);
        }

        public override void OnSetActive(CancelEventArgs e)
        {
            base.OnSetActive(e);
            bool last = Wizard.Pages[Wizard.Pages.Count - 1].Equals(this);
            SetWizardButtons(WizardButtons.Back | (last ? WizardButtons.Finish : WizardButtons.Next));

            listColumns.Items.Clear();
            if (SharedData.Entity == null) return;
            foreach (EntityColumn c in SharedData.Entity.Columns)
            {
                listColumns.Items.Add(c.OriginalName, c.IsTitle);
            }
        }

        public override void OnWizardNext(WizardPageEventArgs e)
        {
            UpdateData();
            base.OnWizardNext(e);
        }

        public override void OnWizardFinish(CancelEventArgs e)
        {
            UpdateData();
            base.OnWizardFinish(e);
        }

        private void UpdateData()
        {
            Entity entity = SharedData.Entity;
            if (entity == null) return;

            List<EntityColumn> filterColumns = new List<EntityColumn>();
            for (int i = 0; i < listColumns.Items.Count; i++)
            {
                if (listColumns.GetItemChecked(i)) filterColumns.Add(entity.Columns[i]);
            }

            ISqlSchemaProvider provider = SharedData.TheSqlObject != null ? SharedData.TheSqlObject.Provider
                : Project.Current.Connection.TheSqlServerConnection.Provider;
            MethodHelper helper = new MethodHelper(provider);

            entity.RecalculateIdentifiers();
            entity.Methods.Clear();
            if (string.IsNullOrEmpty(SharedData.SqlQuery))
            {
                entity.Methods.Add(helper.CreateDefaultFinderMethod(entity, filterColumns));
                entity.Methods.Add(helper.CreateDefaultSpecificFinderMethod(entity));
                entity.Methods.Add(helper.CreateDefaultIDEnumeratorMethod(entity));
            }
            else
            {
                entity.Methods.Add(helper.CreateDefaultFinderMethod(entity, SharedData.SqlQuery, filterColumns));
                entity.Methods.Add(helper.CreateDefaultSpecificFinderMethod(entity, SharedData.SqlQuery));
                entity.Methods.Add(helper.CreateDefaultIDEnumeratorMethod(entity, SharedData.SqlQuery));
            }
            entity.RecalculateProperties();
        }
    }

    /// <summary>
    /// For a stored procedure entity: the procedures that list, find one and enumerate ids. The
    /// entity's columns come from what the finder procedure returns.
    /// </summary>
    public class AddEntityPageStoredProcedures : AddEntityInternalWizardPage
    {
        private readonly ComboBox listFinder;
        private readonly ComboBox listSpecificFinder;
        private readonly ComboBox listIdEnumerator;

        public AddEntityPageStoredProcedures()
        {
            Name = "AddEntityPageStoredProcedures";
            Title = "Set Stored Procedures";
            SubTitle = "Choose the stored procedures of the entity's methods";

            listFinder = AddRow("Finder:", 90);
            listSpecificFinder = AddRow("Specific finder:", 130);
            listIdEnumerator = AddRow("Id enumerator:", 170);
        }

        private ComboBox AddRow(string text, int top)
        {
            Label label = new Label();
            label.Location = new Point(60, top + 3);
            label.Size = new Size(110, 16);
            label.Text = text;
            ComboBox list = new ComboBox();
            list.DropDownStyle = ComboBoxStyle.DropDownList;
            list.Location = new Point(170, top);
            list.Size = new Size(280, 21);
            Controls.Add(label);
            Controls.Add(list);
            return list;
        }

        private SqlDatabase Database
        {
            get { return Project.Current.Connection.TheSqlServerConnection; }
        }

        public override void OnSetActive(CancelEventArgs e)
        {
            base.OnSetActive(e);
            SetWizardButtons(WizardButtons.Back | WizardButtons.Next);

            SqlProcedure chosen = SharedData.TheSqlObject as SqlProcedure;
            foreach (ComboBox list in new ComboBox[] { listFinder, listSpecificFinder, listIdEnumerator })
            {
                list.Items.Clear();
                list.Items.Add("<NONE>");
                foreach (SqlProcedure p in Database.Procedures)
                {
                    list.Items.Add(p.Name);
                }
                list.SelectedIndex = 0;
                if (chosen != null)
                {
                    int ix = list.Items.IndexOf(chosen.Name);
                    if (ix > 0) list.SelectedIndex = ix;
                }
            }
        }

        private SqlProcedure Selected(ComboBox list)
        {
            return list.SelectedIndex > 0 ? Database.Procedures[list.SelectedIndex - 1] : null;
        }

        public override void OnWizardNext(WizardPageEventArgs e)
        {
            try
            {
                UpdateData();
                base.OnWizardNext(e);
            }
            catch (Exception ex)
            {
                e.Cancel = true;
                MessageBox.Show(this, ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void UpdateData()
        {
            SqlProcedure finder = Selected(listFinder);
            if (finder == null)
                throw new ApplicationException("Choose the finder stored procedure.");

            Entity entity = new EntityAdapter().CreateFrom(finder);
            if (!string.IsNullOrEmpty(SharedData.EntityName))
                entity.Name = SharedData.EntityName;

            MethodHelper helper = new MethodHelper(finder.Provider);
            entity.Methods.Clear();
            entity.Methods.Add(helper.CreateDefaultFinderMethod(entity, finder));
            SqlProcedure specificFinder = Selected(listSpecificFinder);
            if (specificFinder != null)
                entity.Methods.Add(helper.CreateDefaultSpecificFinderMethod(entity, specificFinder));
            SqlProcedure idEnumerator = Selected(listIdEnumerator);
            if (idEnumerator != null)
                entity.Methods.Add(helper.CreateDefaultIDEnumeratorMethod(entity, idEnumerator));

            SharedData.Entity = entity;
        }
    }

    /// <summary>
    /// Last page for a web service entity: the service methods that list, find one and enumerate
    /// ids. Finish builds the entity's methods from them.
    /// </summary>
    public class AddEntityPageWebServiceMethods : AddEntityInternalWizardPage
    {
        private readonly ComboBox listFinder;
        private readonly ComboBox listSpecificFinder;
        private readonly ComboBox listIdEnumerator;

        public AddEntityPageWebServiceMethods()
        {
            Name = "AddEntityPageWebServiceMethods";
            Title = "Set Web Service Methods";
            SubTitle = "Choose the web service methods of the entity's methods";

            listFinder = AddRow("Finder:", 90);
            listSpecificFinder = AddRow("Specific finder:", 130);
            listIdEnumerator = AddRow("Id enumerator:", 170);
        }

        private ComboBox AddRow(string text, int top)
        {
            Label label = new Label();
            label.Location = new Point(60, top + 3);
            label.Size = new Size(110, 16);
            label.Text = text;
            ComboBox list = new ComboBox();
            list.DropDownStyle = ComboBoxStyle.DropDownList;
            list.Location = new Point(170, top);
            list.Size = new Size(280, 21);
            Controls.Add(label);
            Controls.Add(list);
            return list;
        }

        public override void OnSetActive(CancelEventArgs e)
        {
            base.OnSetActive(e);
            SetWizardButtons(WizardButtons.Back | WizardButtons.Finish);

            ReflectionHelper helper = new ReflectionHelper();
            Type type = SharedData.TheWsObject.TheObject;
            Type serviceType = helper.GetServiceMethod(type.Assembly);

            foreach (ComboBox list in new ComboBox[] { listFinder, listSpecificFinder, listIdEnumerator })
            {
                list.Items.Clear();
                list.Items.Add("<NONE>");
                if (serviceType != null)
                {
                    foreach (MethodInfo mi in helper.GetServiceMethods(serviceType))
                    {
                        list.Items.Add(mi.Name);
                    }
                }
                list.SelectedIndex = 0;
            }
        }

        public override void OnWizardFinish(CancelEventArgs e)
        {
            Entity entity = SharedData.Entity;
            Type type = SharedData.TheWsObject.TheObject;
            MethodHelper helper = new MethodHelper();

            entity.RecalculateIdentifiers();
            entity.Methods.Clear();
            if (listFinder.SelectedIndex > 0)
                entity.Methods.Add(helper.CreateDefaultFinderMethod(entity, type, listFinder.Text));
            if (listSpecificFinder.SelectedIndex > 0)
                entity.Methods.Add(helper.CreateDefaultSpecificFinderMethod(entity, type, listSpecificFinder.Text));
            if (listIdEnumerator.SelectedIndex > 0)
                entity.Methods.Add(helper.CreateDefaultIDEnumeratorMethod(entity, type, listIdEnumerator.Text));
            entity.RecalculateProperties();

            base.OnWizardFinish(e);
        }
    }
}
