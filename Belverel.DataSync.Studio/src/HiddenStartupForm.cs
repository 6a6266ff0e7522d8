/*
 * Reuses the about dialog as a page whose description reads NEW-OUTPUT, with the license and
 * notice labels hidden. When the page becomes active outside the designer, its page buttons are
 * switched to the finish state.
 */
using System.ComponentModel;
using System.Windows.Forms;

internal sealed class HiddenStartupForm : AboutDialog
{
	public HiddenStartupForm()
	{
		this.MyInitializeComponent();
	}

	public override void RaiseSetActive(CancelEventArgs e)
	{
		// The base handler runs first, so the finish buttons set below are not overwritten by it.
		base.RaiseSetActive(e);
		if (!this.DesignMode)
		{
			this.SetPageButtons(FormCloseReason.Finish);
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

	private void MyInitializeComponent()
	{
		this.SuspendLayout();
		this.DescriptionLabel.Text = "NEW-OUTPUT";
		this.LicenseLabel.Visible = false;
		this.NoticeLabel.Visible = false;
		this.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
		this.AutoScaleMode = AutoScaleMode.Font;
		this.Name = "Form2";
		this.ResumeLayout(false);
		this.PerformLayout();
	}

	private IContainer components;
}
