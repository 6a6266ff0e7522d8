using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Belverel.DataSync.Providers.MSSharePointOnline.UI
{
    /// <summary>
    /// ACS OAuth App connection: the app principal's Client ID and Secret.
    /// </summary>
    internal class ConnectionACS : UserControl
    {
        /// <summary>
        /// Owning panel; the button hands the authorisation work to it.
        /// </summary>
        private readonly ConnectionUI _cb;

        private IContainer components;
        private Label labelClientId;
        private TextBox textClientId;
        private Label labelClientSecret;
        private TextBox textClientSecret;
        private Button buttonAuthorize;

        /// <summary>
        /// Create an instance of the class
        /// </summary>
        public ConnectionACS()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Create an instance of the class with callback
        /// </summary>
        /// <param name="cb">Callback method</param>
        public ConnectionACS(ConnectionUI cb)
        {
            InitializeComponent();
            _cb = cb ?? throw new ArgumentNullException(nameof(cb));
        }

        private void buttonAuthorize_Click(object sender, EventArgs e)
        {
            _cb.AuthorizeACSConnection(textClientId.Text, textClientSecret.Text);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            labelClientId = new Label();
            textClientId = new TextBox();
            labelClientSecret = new Label();
            textClientSecret = new TextBox();
            buttonAuthorize = new Button();
            SuspendLayout();

            // labelClientId
            labelClientId.AutoSize = true;
            labelClientId.Location = new Point(3, 3);
            labelClientId.Name = "labelClientId";
            labelClientId.Text = "Client ID";

            // textClientId
            textClientId.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            textClientId.Location = new Point(6, 19);
            textClientId.Name = "textClientId";
            textClientId.Size = new Size(331, 20);
            textClientId.TabIndex = 0;

            // labelClientSecret
            labelClientSecret.AutoSize = true;
            labelClientSecret.Location = new Point(3, 45);
            labelClientSecret.Name = "labelClientSecret";
            labelClientSecret.Text = "Client Secret";

            // textClientSecret
            textClientSecret.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            textClientSecret.Location = new Point(6, 61);
            textClientSecret.Name = "textClientSecret";
            textClientSecret.Size = new Size(331, 20);
            textClientSecret.TabIndex = 1;
            textClientSecret.UseSystemPasswordChar = true;

            // buttonAuthorize
            buttonAuthorize.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            buttonAuthorize.BackColor = Color.DodgerBlue;
            buttonAuthorize.FlatStyle = FlatStyle.Flat;
            buttonAuthorize.ForeColor = Color.White;
            buttonAuthorize.Location = new Point(39, 93);
            buttonAuthorize.Name = "buttonAuthorize";
            buttonAuthorize.Size = new Size(271, 23);
            buttonAuthorize.TabIndex = 9;
            buttonAuthorize.Text = "Authorise Connection";
            buttonAuthorize.UseVisualStyleBackColor = false;
            buttonAuthorize.Click += buttonAuthorize_Click;

            // ConnectionACS
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(labelClientId);
            Controls.Add(textClientId);
            Controls.Add(labelClientSecret);
            Controls.Add(textClientSecret);
            Controls.Add(buttonAuthorize);
            Name = "ConnectionACS";
            Size = new Size(340, 127);
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
