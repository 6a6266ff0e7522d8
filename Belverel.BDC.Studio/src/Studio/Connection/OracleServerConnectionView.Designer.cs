namespace Belverel.BDC.Studio.Connection
{
    partial class OracleServerConnectionView
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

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

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            ActiproSoftware.SyntaxEditor.Document document1 = new ActiproSoftware.SyntaxEditor.Document();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.textSchema = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.textConnectionString = new ActiproSoftware.SyntaxEditor.SyntaxEditor();
            this.label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // textBox1
            // 
            this.textBox1.BackColor = System.Drawing.Color.LemonChiffon;
            this.textBox1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.textBox1.Location = new System.Drawing.Point(15, 200);
            this.textBox1.Multiline = true;
            this.textBox1.Name = "textBox1";
            this.textBox1.ReadOnly = true;
            this.textBox1.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.textBox1.Size = new System.Drawing.Size(329, 139);
            this.textBox1.TabIndex = 9;
            this.textBox1.Text = "Examples\r\n\r\nOracle:\r\nData Source=MyServer;User ID=username;Password=password";
            this.textBox1.WordWrap = false;
            // 
            // textSchema
            // 
            this.textSchema.Location = new System.Drawing.Point(15, 163);
            this.textSchema.Name = "textSchema";
            this.textSchema.Size = new System.Drawing.Size(127, 20);
            this.textSchema.TabIndex = 8;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(12, 137);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(322, 13);
            this.label2.TabIndex = 7;
            this.label2.Text = "Database Schema: (Only show database objects from this schema)";
            // 
            // textConnectionString
            // 
            this.textConnectionString.Document = document1;
            this.textConnectionString.IndicatorMarginVisible = false;
            this.textConnectionString.Location = new System.Drawing.Point(15, 35);
            this.textConnectionString.Name = "textConnectionString";
            this.textConnectionString.Size = new System.Drawing.Size(329, 89);
            this.textConnectionString.SplitType = ActiproSoftware.SyntaxEditor.SyntaxEditorSplitType.None;
            this.textConnectionString.TabIndex = 6;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(143, 13);
            this.label1.TabIndex = 5;
            this.label1.Text = "Database Connection String:";
            // 
            // OracleServerConnectionView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.Controls.Add(this.textBox1);
            this.Controls.Add(this.textSchema);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.textConnectionString);
            this.Controls.Add(this.label1);
            this.Name = "OracleServerConnectionView";
            this.Size = new System.Drawing.Size(366, 355);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.TextBox textBox1;
        private System.Windows.Forms.TextBox textSchema;
        private System.Windows.Forms.Label label2;
        private ActiproSoftware.SyntaxEditor.SyntaxEditor textConnectionString;
        private System.Windows.Forms.Label label1;
    }
}
