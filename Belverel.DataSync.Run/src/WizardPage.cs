using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

/// <summary>
/// A base Steppable control class for building the User Interface of a Connection Handler
/// </summary>
[DefaultEvent("SetActive")]
public class WizardPage : System.Windows.Forms.UserControl
{
	private IContainer components;

	/// <summary>
	/// CTOR
	/// </summary>
	public WizardPage()
	{
		// This call is required by the Windows.Forms Designer.
		InitializeComponent();
	}

	/// <summary>
	/// Occurs when the Wizard Move Next Requested
	/// </summary>
	[Category("Wizard")]
	public event EventHandler<CancelEventArgs> BeforeNext;

	/// <summary>
	/// Occurs when the Step is Active.
	/// </summary>
	[Category("Wizard")]
	public event EventHandler<ApplyContext> SetActive;

	/// <summary>
	/// Occurs when the Wizard Move Next Confirmed
	/// </summary>
	[Category("Wizard")]
	public event EventHandler<ApplyContext> AfterNext;

	/// <summary>
	/// Occurs when the Wizard Move Back Request
	/// </summary>
	[Category("Wizard")]
	public event EventHandler<CancelEventArgs> BeforeBack;

	/// <summary>
	/// Occurs when the Wizard Step is Cancelled
	/// </summary>
	[Category("Wizard")]
	public event EventHandler<CancelEventArgs> Cancelling;

	/// <summary>
	/// Occurs when the Wizard Step is about to move next
	/// </summary>
	public virtual void OnBeforeNext(CancelEventArgs e)
	{
		// ReSharper disable PossibleNullReferenceException
		BeforeNext?.Invoke(this, e);
		// ReSharper restore PossibleNullReferenceException
	}

	/// <summary>
	/// Occurs when the Wizard Step is set active
	/// </summary>
	public virtual void OnSetActive(ApplyContext e)
	{
		// ReSharper disable PossibleNullReferenceException
		SetActive?.Invoke(this, e);
		// ReSharper restore PossibleNullReferenceException
	}

	/// <summary>
	/// Occurs when the Wizard Step has moved next
	/// </summary>
	public virtual void OnAfterNext(ApplyContext e)
	{
		// ReSharper disable PossibleNullReferenceException
		AfterNext?.Invoke(this, e);
		// ReSharper restore PossibleNullReferenceException
	}

	/// <summary>
	/// Occurs when the Wizard Requests to move back
	/// </summary>
	public virtual void OnBeforeBack(CancelEventArgs e)
	{
		// ReSharper disable PossibleNullReferenceException
		BeforeBack?.Invoke(this, e);
		// ReSharper restore PossibleNullReferenceException
	}

	/// <summary>
	/// Occurs when the Wizard Step is Cancelled or Wizard is Closed
	/// </summary>
	public virtual void OnCancelling(CancelEventArgs e)
	{
		// ReSharper disable PossibleNullReferenceException
		Cancelling?.Invoke(this, e);
		// ReSharper restore PossibleNullReferenceException
	}

	/// <summary>
	/// Load
	/// </summary>
	protected override void OnLoad(EventArgs e)
	{
		base.OnLoad(e);

		// Fills the host at run time only, so the designer keeps the fixed 500x315 size.
		if (!DesignMode)
			Dock = DockStyle.Fill;
	}

	/// <summary>
	/// Get the Wizard Form hosting this page
	/// </summary>
	protected WizardForm GetWizardForm()
	{
		return (WizardForm)ParentForm;
	}

	/// <summary>
	/// Sets the Buttons Displayed on the Dialog
	/// </summary>
	protected void ShowPage(PageNavigation navigation)
	{
		// Does nothing when the page has no hosting wizard.
		WizardForm wizard = GetWizardForm();

		wizard?.SetButtonStates(navigation);
	}

	/// <summary>
	/// Sets the buttons to Enabled/Disabled
	/// </summary>
	protected void SetButtonsEnabled(bool enabled)
	{
		WizardForm wizard = GetWizardForm();

		wizard?.SetCancelEnabled(enabled);
	}

	/// <summary>
	/// Passes the navigation on to the hosting Wizard
	/// </summary>
	protected void ReplacePage(PageNavigation navigation)
	{
		WizardForm wizard = GetWizardForm();

		wizard?.ClickButton(navigation);
	}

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
		this.SuspendLayout();
		// 
		// WizardPage
		// 
		this.AutoScaleDimensions = new SizeF(6f, 13f);
		this.AutoScaleMode = AutoScaleMode.Font;
		this.Name = ResourceStrings.GetString(-1051515863);
		this.Size = new Size(500, 315);
		this.ResumeLayout(false);
	}
}
