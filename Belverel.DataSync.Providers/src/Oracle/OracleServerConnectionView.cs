/*
 * Lets the user edit an Oracle connection string in two ways: a property grid holding a
 * ConnectionProperties object, and a free-text box below it. Each property change merges the
 * grid's data source, user id and password into the text the box holds at that moment.
 * GetConnectionString returns the box text.
 */
using System;
using System.ComponentModel;
using System.Data.Common;
using System.Drawing;
using System.Windows.Forms;

namespace Belverel.DataSync.Providers.Oracle
{
    internal class OracleServerConnectionView : UserControl
    {
        private IContainer components;
        private SplitContainer splitContainer1;
        private PropertyGrid propertyGrid1;
        private TextBox textConnectionString;

        public PropertyGrid PropertyGrid => propertyGrid1;

        public ConnectionProperties ConnectionProperties => PropertyGrid.SelectedObject as ConnectionProperties;

        public OracleServerConnectionView()
        {
            InitializeComponent();
            Setup();
        }

        private void Setup()
        {
            PropertyGrid.LineColor = Color.WhiteSmoke;
            PropertyGrid.SelectedObject = new ConnectionProperties();

            // Starting template; the grid values are copied into the text only after the first
            // edit in the grid.
            textConnectionString.Text = "Data Source=;User ID=;Password=;";
            PropertyGrid.PropertyValueChanged += PropertyGrid_PropertyValueChanged;
        }

        /// <summary>
        /// Parses the current text with ODBC rules, then overwrites or adds the three keys and
        /// keeps any other keys the user typed. Key lookups ignore case, so an existing "Data
        /// Source" is updated rather than duplicated. If the text cannot be parsed, it is replaced
        /// by a string holding only the three grid values.
        /// </summary>
        private void PropertyGrid_PropertyValueChanged(object s, PropertyValueChangedEventArgs e)
        {
            var currentConnectionString = textConnectionString.Text;

            DbConnectionStringBuilder builder;
            try
            {
                builder = new DbConnectionStringBuilder(true)
                {
                    ConnectionString = currentConnectionString
                };
            }
            catch (ArgumentException)
            {
                builder = new DbConnectionStringBuilder(true);
            }

            if (builder.ContainsKey("data source"))
                builder["data source"] = ConnectionProperties.Datasource;
            else
                builder.Add("data source", ConnectionProperties.Datasource);

            if (builder.ContainsKey("user id"))
                builder["user id"] = ConnectionProperties.Username;
            else
                builder.Add("user id", ConnectionProperties.Username);

            if (builder.ContainsKey("password"))
                builder["password"] = ConnectionProperties.Password;
            else
                builder.Add("password", ConnectionProperties.Password);

            textConnectionString.Text = builder.ToString();
        }

        /// <summary>
        /// Returns the box text as it stands, including hand edits made after the last grid change.
        /// </summary>
        public string GetConnectionString() => textConnectionString.Text;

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
            this.splitContainer1 = new SplitContainer();
            this.propertyGrid1 = new PropertyGrid();
            this.textConnectionString = new TextBox();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = DockStyle.Fill;
            this.splitContainer1.Location = new Point(0, 0);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = Orientation.Horizontal;
            this.splitContainer1.Panel1.Controls.Add(this.propertyGrid1);
            this.splitContainer1.Panel2.Controls.Add(this.textConnectionString);
            this.splitContainer1.Size = new Size(366, 380);
            this.splitContainer1.SplitterDistance = 262;
            this.splitContainer1.TabIndex = 0;
            // 
            // propertyGrid1
            // 
            this.propertyGrid1.Dock = DockStyle.Fill;
            this.propertyGrid1.Location = new Point(0, 0);
            this.propertyGrid1.Name = "propertyGrid1";
            this.propertyGrid1.Size = new Size(366, 262);
            this.propertyGrid1.TabIndex = 0;
            // 
            // textConnectionString
            // 
            this.textConnectionString.Dock = DockStyle.Fill;
            this.textConnectionString.Font = new Font("Courier New", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.textConnectionString.Location = new Point(0, 0);
            this.textConnectionString.Multiline = true;
            this.textConnectionString.Name = "textConnectionString";
            this.textConnectionString.Size = new Size(366, 114);
            this.textConnectionString.TabIndex = 0;
            // 
            // OracleServerConnectionView
            // 
            this.AutoScaleMode = AutoScaleMode.Inherit;
            this.Controls.Add(this.splitContainer1);
            this.Name = "OracleServerConnectionView";
            this.Size = new Size(366, 380);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.Panel2.PerformLayout();
            this.splitContainer1.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
