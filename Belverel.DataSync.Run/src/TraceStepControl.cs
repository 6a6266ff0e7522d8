using System;
using System.ComponentModel;
using System.Windows.Forms;
using Belverel.DataSync.Run.Handlers;
using Belverel.DataSync.Run.Interfaces;

internal sealed partial class TraceStepControl : StepHandlerControl
{
	/// <summary>
	/// Initializes a new instance of the <see cref="TraceStepControl"/> class.
	/// </summary>
	public TraceStepControl()
	{
	    // Builds the empty editor used by the designer; the handler constructor chains through
	    // here first.
	    InitializeComponent();
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="TraceStepControl"/> class.
	/// </summary>
	public TraceStepControl(TraceStepHandler handler) : this()
	{
	    // Fill docking is set only when editing a handler, leaving the designer instance at its
	    // fixed size.
	    Dock = DockStyle.Fill;
	    severityComboBox.Text = handler.Severity;
	    categoryTextBox.Text = handler.Category;
	    messageTextBox.Text = handler.Message;
	    traceTextBox.Text = handler.Trace;
	}

	/// <summary>
	/// Steps of any other handler type are ignored without error.
	/// </summary>
	public override void SaveChanges(IStepHandler step)
	{
	    var handler = step as TraceStepHandler;

	    if (handler != null)
	    {
		handler.Severity = severityComboBox.Text;
		// Blank or whitespace-only input is saved as null, not as an empty string; severity is
		// saved untrimmed.
		handler.Category = this.TrimOrNull(categoryTextBox.Text);
		handler.Message = this.TrimOrNull(messageTextBox.Text);
		handler.Trace = this.TrimOrNull(traceTextBox.Text);
	    }
	}

	private string TrimOrNull(string text) => !string.IsNullOrWhiteSpace(text) ? text.Trim() : null;

	/// <summary>
	/// Releases all resources used by the <see cref="TraceStepControl"/>.
	/// </summary>
	protected override void Dispose(bool disposing)
	{
	    if (disposing && components != null)
	    {
		components.Dispose();
	    }
	    base.Dispose(disposing);
	}
}
