using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

/// <summary>
/// Extended Text Box with Cue Text
/// </summary>
internal class CueTextBox : TextBox
{
	[DllImport("user32.dll", EntryPoint = "SendMessage", CharSet = CharSet.Unicode)]
	private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wp, string lp);
	private string mCue;

	public CueTextBox() { }

	/// <summary>
	/// Gets the Cue Text
	/// </summary>
	public string GetCueText()
	{
		return this.mCue;
	}

	/// <summary>
	/// Sets the Cue on the TextBox
	/// </summary>
	[System.ComponentModel.Localizable(true)]
	public string Cue
	{
		set
		{
			this.mCue = value;
			UpdateCue();
		}
	}

	/// <summary>
	/// Updates the Cue
	/// </summary>
	private void UpdateCue()
	{
		// Before the handle exists the cue is only stored. OnHandleCreated sends it again,
		// including after the handle is recreated.
		if (this.IsHandleCreated && this.mCue != null)
		{
			// This sends EM_SETCUEBANNER. A wParam of 1 keeps the hint visible while the box has
			// focus, and only ends once text is typed.
			try { SendMessage(this.Handle, 0x1501, (IntPtr)1, this.mCue); }
			catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException) { } // no user32 under Mono: the box shows no cue
		}
	}

	/// <summary>
	/// Raises the <see cref="E:System.Windows.Forms.Control.HandleCreated"/> event.
	/// </summary>
	/// <param name="e">An <see cref="T:System.EventArgs"/> that contains the event data.</param>
	protected override void OnHandleCreated(EventArgs e)
	{
		base.OnHandleCreated(e);
		UpdateCue();
	}
}
