/*
 * Shows a provider's initialization parameters as an editable name/value grid. SetDataSourceObject
 * loads them from a reader into a private DataTable bound to the grid, the user edits the values,
 * and GetDataSourceParameters reads the rows back as new ProviderParameter objects.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;
using Belverel.DataSync.Interfaces;
using Belverel.DataSync.Providers;

namespace Belverel.DataSync.Studio.Connection
{
    internal class CustomProviderConnectionView : UserControl
    {
        private DataTable variables;
        private IContainer components;
        protected System.Windows.Forms.Label label3;
        private System.Windows.Forms.DataGridView dataGridView1;

        public CustomProviderConnectionView()
        {
            InitializeComponent();
            SetUp();
        }

        private void SetUp()
        {
            variables = new DataTable();
            variables.Columns.Add("Name", typeof (string));
            variables.Columns.Add("Value", typeof (string));

            // The grid generates its columns from this table, which is why FormatGrid can find
            // them by the names "Name" and "Value".
            dataGridView1.DataSource = variables;
        }

        public void SetDataSourceObject(IDataSourceReader reader)
        {
            // Any SystemException, including one from a null reader, is swallowed, leaving
            // whatever rows were added before the failure.
            try
            {
                variables.Rows.Clear();

                foreach (ProviderParameter p in reader.GetInitializationParameters())
                {
                    variables.Rows.Add(p.Name, p.Value);
                }

                FormatGrid(dataGridView1);
            }
            catch (SystemException)
            {
            }
        }

        public List<ProviderParameter> GetDataSourceParameters()
        {
            var result = new List<ProviderParameter>();

            foreach (DataRow r in variables.Rows)
            {
                // A DBNull cell becomes an empty string through ToString, so no parameter value
                // comes back null.
                result.Add(new ProviderParameter(r["Name"].ToString(), r["Value"].ToString()));
            }

            return result;
        }

        public void FormatGrid(DataGridView dg)
        {
            for (int i = 0; i < dg.ColumnCount; i++)
            {
                switch (dg.Columns[i].Name)
                {
                    case "Name":
                        dg.Columns[i].Width = 90;
                        // Names are locked and the grid allows no added or deleted rows, so the
                        // parameter set stays the one the reader supplied and only values change.
                        dg.Columns[i].ReadOnly = true;
                        break;
                    case "Value":
                        dg.Columns[i].Width = 180;
                        break;
                }
            }
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
                // The table is disposed and cleared here because it is created in SetUp, outside
                // the designer's components container.
                if (variables != null)
                {
                    variables.Dispose();
                    variables = null;
                }
            }
            base.Dispose(disposing);
        }

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.label3 = new System.Windows.Forms.Label();
            this.dataGridView1 = new System.Windows.Forms.DataGridView();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).BeginInit();
            this.SuspendLayout();
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(12, 12);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(120, 13);
            this.label3.TabIndex = 6;
            this.label3.Text = "Initialization Parameters:";
            // 
            // dataGridView1
            // 
            this.dataGridView1.AllowUserToAddRows = false;
            this.dataGridView1.AllowUserToDeleteRows = false;
            this.dataGridView1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.dataGridView1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView1.EditMode = System.Windows.Forms.DataGridViewEditMode.EditOnEnter;
            this.dataGridView1.Location = new System.Drawing.Point(15, 39);
            this.dataGridView1.Name = "dataGridView1";
            this.dataGridView1.Size = new System.Drawing.Size(332, 261);
            this.dataGridView1.TabIndex = 2;
            // 
            // CustomProviderConnectionView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.dataGridView1);
            this.Controls.Add(this.label3);
            this.Name = "CustomProviderConnectionView";
            this.Size = new System.Drawing.Size(366, 321);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
