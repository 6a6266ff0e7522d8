using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Belverel.DataSync.Providers.MSSharePointOnline.UI
{
    /// <summary>
    /// Legacy connection with a username and password.
    /// </summary>
    internal class ConnectionLegacy : UserControl
    {
        /// <summary>
        /// Owning panel; the button hands the authorisation work to it.
        /// </summary>
        private readonly ConnectionUI _cb;

        private IContainer components;
        private Label labelUsername;
        private TextBox textUsername;
        private Label labelPassword;
        private TextBox textPassword;
        private Button buttonAuthorize;

        /// <summary>
        /// Create an instance of the class
        /// </summary>
        public ConnectionLegacy()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Create an instance of the class with callback
        /// </summary>
        /// <param name="cb">Callback method</param>
        public ConnectionLegacy(ConnectionUI cb)
        {
            InitializeComponent();
            _cb = cb ?? throw new ArgumentNullException(nameof(cb));
            textUsername.Text = cb.Username;
        }

        private void buttonAuthorize_Click(object sender, EventArgs e)
        {
            _cb.ConnectLegacyConnection(textUsername.Text, textPassword.Text);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            labelUsername = new Label();
            textUsername = new TextBox();
            labelPassword = new Label();
            textPassword = new TextBox();
            buttonAuthorize = new Button();
            SuspendLayout();

            // labelUsername
            labelUsername.AutoSize = true;
            labelUsername.Location = new Point(3, 3);
            labelUsername.Name = "labelUsername";
            labelUsername.Text = "Username";

            // textUsername
            textUsername.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            textUsername.Location = new Point(6, 19);
            textUsername.Name = "textUsername";
            textUsername.Size = new Size(331, 20);
            textUsername.TabIndex = 0;

            // labelPassword
            labelPassword.AutoSize = true;
            labelPassword.Location = new Point(3, 45);
            labelPassword.Name = "labelPassword";
            labelPassword.Text = "Password";

            // textPassword
            textPassword.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            textPassword.Location = new Point(6, 61);
            textPassword.Name = "textPassword";
            textPassword.Size = new Size(331, 20);
            textPassword.TabIndex = 1;
            textPassword.UseSystemPasswordChar = true;

            // buttonAuthorize
            buttonAuthorize.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            buttonAuthorize.BackColor = Color.DodgerBlue;
            buttonAuthorize.FlatStyle = FlatStyle.Flat;
            buttonAuthorize.ForeColor = Color.White;
            buttonAuthorize.Location = new Point(39, 93);
            buttonAuthorize.Name = "buttonAuthorize";
            buttonAuthorize.Size = new Size(271, 23);
            buttonAuthorize.TabIndex = 9;
            buttonAuthorize.Text = "Connect";
            buttonAuthorize.UseVisualStyleBackColor = false;
            buttonAuthorize.Click += buttonAuthorize_Click;

            // ConnectionLegacy
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(labelUsername);
            Controls.Add(textUsername);
            Controls.Add(labelPassword);
            Controls.Add(textPassword);
            Controls.Add(buttonAuthorize);
            Name = "ConnectionLegacy";
            Size = new Size(340, 127);
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
