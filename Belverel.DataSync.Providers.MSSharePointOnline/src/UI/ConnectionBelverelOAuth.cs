/*
 * A one-button control that forwards its click to the ConnectionUI passed to its constructor. That
 * ConnectionUI then runs the Belverel OAuth authorization and loads the site's lists.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Belverel.DataSync.Providers.MSSharePointOnline.UI
{
    /// <summary>
    /// Belverel Default OAuth Profile
    /// </summary>
    internal class ConnectionBelverelOAuth : UserControl
    {
        private readonly ConnectionUI _cb;

        private IContainer components;
        private Button buttonAuthorize;

        /// <summary>
        /// Create an instance of the class
        /// </summary>
        public ConnectionBelverelOAuth()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Create an instance of the class with callback
        /// </summary>
        /// <param name="cb">Callback method</param>
        public ConnectionBelverelOAuth(ConnectionUI cb)
        {
            InitializeComponent();
            // Null is rejected here, when the control is built, rather than later when the button
            // is clicked.
            _cb = cb ?? throw new ArgumentNullException(nameof(cb));
        }

        private void buttonAuthorize_Click(object sender, EventArgs e)
        {
            _cb.AuthorizeBelverelOAuthConnection();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            buttonAuthorize = new Button();
            SuspendLayout();

            // buttonAuthorize
            buttonAuthorize.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            buttonAuthorize.BackColor = Color.DodgerBlue;
            buttonAuthorize.FlatStyle = FlatStyle.Flat;
            buttonAuthorize.ForeColor = Color.White;
            buttonAuthorize.Location = new Point(39, 12);
            buttonAuthorize.Name = "buttonAuthorize";
            buttonAuthorize.Size = new Size(271, 23);
            buttonAuthorize.TabIndex = 0;
            buttonAuthorize.Text = "Authorise Connection";
            buttonAuthorize.UseVisualStyleBackColor = false;
            buttonAuthorize.Click += buttonAuthorize_Click;

            // ConnectionBelverelOAuth
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(buttonAuthorize);
            Name = "ConnectionBelverelOAuth";
            Size = new Size(340, 45);
            ResumeLayout(false);
        }
    }
}
