using System.Drawing;
using System.Media;

using Belverel.BDC;
using Belverel.BDC.Common;
using Belverel.BDC.Wizard;
using Belverel.BDC.Studio.Wizards.AddEntity.Pages;

using DatabaseSchema.SqlSchemaNavigator;

namespace Belverel.BDC.Studio.Wizards.AddEntity
{
    internal class AddEntityWizard : WizardSheet
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // AddEntityWizard
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(500, 334);
            this.Name = "AddEntityWizard";
            this.Text = "Entity Wizard";
            this.ResumeLayout(false);

        }

        #endregion

        #region New Wizard Methods
        public AddEntityWizard()
        {
            InitializeComponent();
            SetupSqlQueryPages(null);
        }

        public AddEntityWizard(Entity e)
        {
            InitializeComponent();
            Setup(e);
        }

        public AddEntityWizard(WsObjectEntity e)
        {
            InitializeComponent();
            SetupWebServicePages(e);
        }

        public AddEntityWizard(SqlObjectEntity obj)
        {
            InitializeComponent();
            EntityAdapter ea = new EntityAdapter();

            if (obj.TheObject.GetType() == typeof(SqlTable))
            {
                Entity e = ea.CreateFrom((SqlTable)obj.TheObject);
                SetupSqlTablePages(e, obj.TheObject);
            }

            if (obj.TheObject.GetType() == typeof(SqlView))
            {
                Entity e = ea.CreateFrom((SqlView)obj.TheObject);
                SetupSqlTablePages(e, obj.TheObject);
            }

            if (obj.TheObject.GetType() == typeof(SqlProcedure))
            {
                Entity e = null;
                SetupSqlStoredProcedurePages(e, obj.TheObject);
            }
        }

        private void Setup(Entity e)
        {
            Pages.Add(new AddEntityPageStart());
            Pages.Add(new AddEntityPageName() );
        }

        private void SetupSqlQueryPages(Entity e)
        {
            Setup(e);
            Pages.Add(new AddEntityPageFromSql());
            Pages.Add(new AddEntityPageKeyColumn());
            Pages.Add(new AddEntityPageTitleColumn());
            Pages.Add(new AddEntityPageFilterColumn());

            AddEntityController shared = new AddEntityController();
            shared.Entity = e;

            SharedData = shared;
        }

        private void SetupSqlTablePages(Entity e, SqlObject obj)
        {
            Setup(e);
            Pages.Add(new AddEntityPageKeyColumn());
            Pages.Add(new AddEntityPageTitleColumn());
            Pages.Add(new AddEntityPageFilterColumn());

            AddEntityController shared = new AddEntityController();
            shared.Entity = e;
            shared.TheSqlObject = obj;
        
            SharedData = shared;
        }

        private void SetupSqlStoredProcedurePages(Entity e, SqlObject obj)
        {
            Setup(e);
            Pages.Add(new AddEntityPageStoredProcedures());
            Pages.Add(new AddEntityPageKeyColumn());
            Pages.Add(new AddEntityPageTitleColumn());

            AddEntityController shared = new AddEntityController();
            shared.Entity = e;
            shared.TheSqlObject = obj;

            SharedData = shared;
        }

        private void SetupWebServicePages(WsObjectEntity e)
        {
            Setup(null);
            Pages.Add(new AddEntityPageKeyColumn());
            Pages.Add(new AddEntityPageTitleColumn());
            Pages.Add(new AddEntityPageWebServiceMethods());

            EntityAdapter ea = new EntityAdapter();
            AddEntityController shared = new AddEntityController();
            shared.Entity = ea.CreateFrom(e.TheObject);
            shared.TheWsObject = e;

            SharedData = shared;
        }
        #endregion
    }
}
