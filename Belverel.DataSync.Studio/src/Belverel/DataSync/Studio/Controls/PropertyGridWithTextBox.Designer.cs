namespace Belverel.DataSync.Studio.Controls
{
    partial class PropertyGridWithTextBox
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.propertyGrid = new System.Windows.Forms.PropertyGrid();
            this.textBox = new FilterTextBox();
            this.SuspendLayout();
            // 
            // propertyGrid
            // 
            this.propertyGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.propertyGrid.Location = new System.Drawing.Point(0, 33);
            this.propertyGrid.Name = "propertyGrid";
            this.propertyGrid.Size = new System.Drawing.Size(300, 260);
            this.propertyGrid.TabIndex = 1;
            this.propertyGrid.ToolbarVisible = false;
            // 
            // textBox
            // 
            this.textBox.Dock = System.Windows.Forms.DockStyle.Top;
            this.textBox.Location = new System.Drawing.Point(0, 0);
            this.textBox.Margin = new System.Windows.Forms.Padding(3, 3, 3, 9);
            this.textBox.Name = "textBox";
            this.textBox.Size = new System.Drawing.Size(300, 33);
            this.textBox.TabIndex = 0;
            // 
            // PropertyGridWithTextBox
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.propertyGrid);
            this.Controls.Add(this.textBox);
            this.Name = "PropertyGridWithTextBox";
            this.Size = new System.Drawing.Size(300, 293);
            this.ResumeLayout(false);
        }

        #endregion

        private FilterTextBox textBox;
        private System.Windows.Forms.PropertyGrid propertyGrid;
    }
}
