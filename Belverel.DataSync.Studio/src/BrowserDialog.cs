/*
 * Hosts a WebBrowser that fills a fixed-size dialog centered on its parent, with no icon, minimize
 * box or taskbar entry. Only the constructor taking an address navigates; it hooks Navigated
 * before navigating so the caption follows each page's DocumentTitle.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System;

internal sealed class BrowserDialog : Form
{
 private IContainer components;
 private WebBrowser webBrowser;

 public BrowserDialog()
 {
  this.InitializeComponent();
  this.Text = string.Empty;
 }

 public BrowserDialog(Uri address)
 {
  this.InitializeComponent();
  this.Text = string.Empty;
  this.webBrowser.Navigated += new WebBrowserNavigatedEventHandler(this.webBrowser_Navigated);
  this.webBrowser.Navigate(address);
 }

 protected override void Dispose(bool disposing)
 {
  if (disposing && this.components != null)
   this.components.Dispose();
  base.Dispose(disposing);
 }

 private void InitializeComponent()
 {
  this.webBrowser = new WebBrowser();
  this.SuspendLayout();
  this.webBrowser.Dock = DockStyle.Fill;
  this.webBrowser.Location = new Point(0, 0);
  this.webBrowser.MinimumSize = new Size(20, 20);
  this.webBrowser.Name = StringLookup.o(-85480192);
  this.webBrowser.Size = new Size(784, 561);
  this.webBrowser.TabIndex = 0;
  this.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
  this.AutoScaleMode = AutoScaleMode.Font;
  this.ClientSize = new System.Drawing.Size(784, 561);
  this.Controls.Add(this.webBrowser);
  this.MinimizeBox = false;
  this.Name = StringLookup.o(-85480174);
  this.ShowIcon = false;
  this.ShowInTaskbar = false;
  this.StartPosition = FormStartPosition.CenterParent;
  this.Text = StringLookup.o(-85480174);
  this.ResumeLayout(false);
 }

 private void webBrowser_Navigated(object sender, WebBrowserNavigatedEventArgs e)
 {
  this.Text = this.webBrowser.DocumentTitle;
 }
}
