/*
 * Extends the shared connection control with two cascading drop-downs that pick an entity and one
 * of its option sets for an MSCrmOptionSetDataSourceReader. Each Authorize override first lets the
 * base class authorise, then fills the entity list from the new connection and selects its first
 * entry. That selection raises the entity handler, which stores the entity on the reader and
 * reloads the option-set list. The option-set list's own first-item selection then stores the list
 * name on the reader. Only the constructor taking a reader wires these handlers; the parameterless
 * one leaves selections unconnected.
 */
using Belverel.DataSync.Providers.MSCrm2011.Interfaces;
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Belverel.DataSync.Providers.MSCrm2011.UI
{
    internal class ConnectionUIOptionSet : ConnectionUI
    {
        private System.ComponentModel.IContainer components;
        protected Label label5;
        protected ComboBox listOptionset;
        protected Label label4;
        protected ComboBox listObjects;

        public ConnectionUIOptionSet()
        {
            this.InitializeComponent();
        }

        public ConnectionUIOptionSet(MSCrmOptionSetDataSourceReader reader)
            : base(reader)
        {
            this.InitializeComponent();

            // Entity is written to the reader before the query because GetOptionSetNames is passed
            // reader.Entity; the option-set names are then projected to their Name, sorted and
            // loaded in place of the previous set.
            this.listObjects.SelectedIndexChanged += (object sender, EventArgs e) =>
            {
                reader.Entity = this.listObjects.Text;
                this.Cursor = Cursors.WaitCursor;
                try
                {
                    this.listOptionset.Items.Clear();
                    this.listOptionset.Items.AddRange((from p in MSCrmSchemaHelper.GetOptionSetNames(reader.Connection, reader.Entity)
                                                       select p.Name into p
                                                       orderby p
                                                       select p).ToArray<object>());
                    // Selecting index 0 raises the option-set handler and so sets reader.List;
                    // when the entity has no option sets the list stays empty and reader.List
                    // keeps whatever value it held before.
                    if (this.listOptionset.Items.Count > 0)
                    {
                        this.listOptionset.SelectedIndex = 0;
                    }
                }
                finally
                {
                    // The cursor is restored even when the schema query throws; the exception
                    // itself still propagates out of the handler.
                    this.Cursor = Cursors.Default;
                }
            };

            this.listOptionset.SelectedIndexChanged += (object sender, EventArgs e) =>
            {
                // Every change of option-set selection is copied straight to the reader.
                reader.List = this.listOptionset.Text;
            };
        }

        public override void AuthorizeBelverelOAuthConnection()
        {
            this.Cursor = Cursors.WaitCursor;
            try
            {

                // Authorisation runs first because the entity query uses Reader.Connection; if it
                // throws, both lists keep their old contents and the finally block still restores
                // the cursor.
                base.AuthorizeBelverelOAuthConnection();

                // Clearing first ensures only entities from the newly authorised connection are
                // offered.
                listObjects.Items.Clear();
                this.listObjects.Items.AddRange((from p in MSCrmSchemaHelper.GetEntites(this.Reader.Connection)
                                                   orderby p
                                                   select p).ToArray<object>());
                if (this.listObjects.Items.Count > 0)
                {
                    // Choosing the first entity starts the cascade that fills the option-set list
                    // and sets reader.Entity and reader.List.
                    this.listObjects.SelectedIndex = 0;
                }
            }
            finally
            {
                this.Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Same sequence as AuthorizeBelverelOAuthConnection.
        /// </summary>
        public override void AuthorizeOAuthConnection(OAuthCustomConnectionProperties properties)
        {
            this.Cursor = Cursors.WaitCursor;
            try
            {
                base.AuthorizeOAuthConnection(properties);

                listObjects.Items.Clear();
                this.listObjects.Items.AddRange((from p in MSCrmSchemaHelper.GetEntites(this.Reader.Connection)
                                                 orderby p
                                                 select p).ToArray<object>());
                if (this.listObjects.Items.Count > 0)
                {
                    this.listObjects.SelectedIndex = 0;
                }
            }
            finally
            {
                this.Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Same sequence as AuthorizeBelverelOAuthConnection.
        /// </summary>
        public override void AuthorizeFederatedConnection(string username, string password)
        {
            this.Cursor = Cursors.WaitCursor;
            try
            {
                base.AuthorizeFederatedConnection(username, password);

                this.listObjects.Items.Clear();
                this.listObjects.Items.AddRange((from p in MSCrmSchemaHelper.GetEntites(this.Reader.Connection)
                                                 orderby p
                                                 select p).ToArray<object>());
                if (this.listObjects.Items.Count > 0)
                {
                    this.listObjects.SelectedIndex = 0;
                }
            }
            finally
            {
                this.Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Same sequence as AuthorizeBelverelOAuthConnection.
        /// </summary>
        public override void AuthorizeActiveDirectoryConnection(string username, string password, string domain)
        {
            this.Cursor = Cursors.WaitCursor;
            try
            {
                base.AuthorizeActiveDirectoryConnection(username, password, domain);

                this.listObjects.Items.Clear();
                this.listObjects.Items.AddRange((from p in MSCrmSchemaHelper.GetEntites(this.Reader.Connection)
                                                 orderby p
                                                 select p).ToArray<object>());
                if (this.listObjects.Items.Count > 0)
                {
                    this.listObjects.SelectedIndex = 0;
                }
            }
            finally
            {
                this.Cursor = Cursors.Default;
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Owned components are released only on an explicit dispose, before the base control
            // cleans up its own resources.
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Places the two new label and combo pairs near the bottom, anchored so they move with the
        /// control's bottom edge, then reorders the inherited and new controls within the Controls
        /// collection.
        /// </summary>
        private void InitializeComponent()
        {
            this.label5 = new Label();
            this.listOptionset = new ComboBox();
            this.label4 = new Label();
            this.listObjects = new ComboBox();
            this.SuspendLayout();
            // 
            // label5
            // 
            this.label5.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.label5.AutoSize = true;
            this.label5.Location = new Point(9, 314);
            this.label5.Name = "label5";
            this.label5.Size = new Size(93, 13);
            this.label5.TabIndex = 34;
            this.label5.Text = "Optionset/Picklist:";
            // 
            // listOptionset
            // 
            this.listOptionset.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.listOptionset.FormattingEnabled = true;
            this.listOptionset.Location = new Point(122, 311);
            this.listOptionset.Name = "listOptionset";
            this.listOptionset.Size = new Size(215, 21);
            this.listOptionset.TabIndex = 33;
            // 
            // label4
            // 
            this.label4.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.label4.AutoSize = true;
            this.label4.Location = new Point(9, 287);
            this.label4.Name = "label4";
            this.label4.Size = new Size(67, 13);
            this.label4.TabIndex = 32;
            this.label4.Text = "Entity Name:";
            // 
            // listObjects
            // 
            this.listObjects.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.listObjects.FormattingEnabled = true;
            this.listObjects.Location = new Point(122, 284);
            this.listObjects.Name = "listObjects";
            this.listObjects.Size = new Size(215, 21);
            this.listObjects.TabIndex = 31;
            // 
            // ConnectionUIOptionSet
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.label5);
            this.Controls.Add(this.listOptionset);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.listObjects);
            this.Name = "ConnectionUIOptionSet";
            this.Size = new Size(344, 342);
            this.Controls.SetChildIndex(this.textOrganisationServiceUrl, 0);
            this.Controls.SetChildIndex(this.label1, 0);
            this.Controls.SetChildIndex(this.label2, 0);
            this.Controls.SetChildIndex(this.listAuthentication, 0);
            this.Controls.SetChildIndex(this.listObjects, 0);
            this.Controls.SetChildIndex(this.label4, 0);
            this.Controls.SetChildIndex(this.listOptionset, 0);
            this.Controls.SetChildIndex(this.label5, 0);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
