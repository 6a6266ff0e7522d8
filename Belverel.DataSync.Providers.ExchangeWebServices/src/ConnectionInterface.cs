using System.ComponentModel;
using System.Windows.Forms;

namespace Belverel.DataSync.Providers.ExchangeWebServices
{
    /// <summary>
    /// User Control Connection Interface
    /// </summary>
    public class ConnectionInterface : UserControl
    {
        private IContainer components;
        private System.Windows.Forms.PropertyGrid propertyGrid1;

        /// <summary>
        /// Access to the Control Of the User Control
        /// </summary>
        public PropertyGrid PropertyGrid
        {
            get { return propertyGrid1; }
        }

        /// <summary>
        /// Creates an Instance of the Connection User Control
        /// </summary>
        public ConnectionInterface()
        {
            // Setup must run after InitializeComponent, because it reaches propertyGrid1 through
            // PropertyGrid and that field stays null until the designer code creates it.
            this.InitializeComponent();
            this.Setup();
        }

        /// <summary>
        /// Setup User Interface
        /// </summary>
        public void Setup()
        {
            PropertyGrid.LineColor = System.Drawing.Color.WhiteSmoke;
        }

        /// <summary>
        /// Releases unmanaged resources and optionally releases managed resources.
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            // InitializeComponent never assigns components, so it is null here and the null check
            // is what keeps Dispose from throwing.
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
            // propertyGrid1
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
    }
}
