/*
 * Hosts a single WebBrowser that fills the dialog; the form never navigates it itself, so callers
 * reach it through GetBrowser and drive it. Each time a page finishes loading, the form checks
 * whether it marks the end of the login and, if so, hides with an OK result.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

internal sealed class BrowserLoginForm : Form
{
	public BrowserLoginForm()
	{
		this.InitializeComponent();
	}

	public WebBrowser GetBrowser()
	{
		return this._webBrowser;
	}

	private void _webBrowser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
	{
		// The two checks are independent: a page whose text contains a window.close() call, or
		// whose title contains "Please login", ends the dialog. Both can match the same document
		// without harm.
		if (this._webBrowser.DocumentText.Contains("window.close()"))
		{
			base.DialogResult = DialogResult.OK;
			base.Hide();
		}
		if (this._webBrowser.DocumentTitle.Contains("Please login"))
		{
			base.DialogResult = DialogResult.OK;
			base.Hide();
		}
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && this.components != null)
		{
			this.components.Dispose();
		}
		base.Dispose(disposing);
	}

	private void InitializeComponent()
	{
		ComponentResourceManager resources = new ComponentResourceManager(typeof(BrowserLoginForm));
		this._webBrowser = new WebBrowser();
		this.SuspendLayout();
		this._webBrowser.Dock = DockStyle.Fill;
		this._webBrowser.Location = new System.Drawing.Point(0, 0);
		this._webBrowser.MinimumSize = new System.Drawing.Size(20, 20);
		this._webBrowser.Name = "_webBrowser";
		this._webBrowser.Size = new System.Drawing.Size(802, 558);
		this._webBrowser.TabIndex = 0;
		this._webBrowser.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(this._webBrowser_DocumentCompleted);
		this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
		this.AutoScaleMode = AutoScaleMode.Font;
		this.ClientSize = new System.Drawing.Size(802, 558);
		this.Controls.Add(this._webBrowser);
		this.Icon = (Icon)resources.GetObject("$this.Icon");
		this.Name = "SettingsForm";
		this.ShowInTaskbar = false;
		this.StartPosition = FormStartPosition.CenterParent;
		this.Text = "Belverel Data Compare Pro";
		this.ResumeLayout(false);
	}

	private IContainer components;

	private WebBrowser _webBrowser;
}
