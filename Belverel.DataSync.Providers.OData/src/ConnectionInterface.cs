using System.Windows.Forms;

namespace Belverel.DataSync.Providers.OData
{
    public class ConnectionInterface : UserControl
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.PropertyGrid propertyGrid1;

        public PropertyGrid PropertyGrid
        {
            get
            {
                return this.propertyGrid1;
            }
        }

        public ConnectionInterface()
        {
            this.InitializeComponent();
            this.Setup();
        }

        #region Component Designer generated code

        public void Setup()
        {
            this.PropertyGrid.LineColor = System.Drawing.Color.WhiteSmoke;
        }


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

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.propertyGrid1 = new System.Windows.Forms.PropertyGrid();
            this.SuspendLayout();
            //
            // PropertyGrid
            //
            this.propertyGrid1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.propertyGrid1.Location = new System.Drawing.Point(0, 0);
            this.propertyGrid1.Name = "propertyGrid1";
            this.propertyGrid1.Size = new System.Drawing.Size(313, 306);
            this.propertyGrid1.TabIndex = 0;
            // 
            // ConnectionInterface
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.Controls.Add(this.propertyGrid1);
            this.Name = "ConnectionInterface";
            this.Size = new System.Drawing.Size(313, 306);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
