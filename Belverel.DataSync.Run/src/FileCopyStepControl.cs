using System.Windows.Forms;
using Belverel.DataSync.Run.Handlers;
using Belverel.DataSync.Run.Interfaces;

internal sealed partial class FileCopyStepControl : StepHandlerControl
{
	/// <summary>
	/// Initializes a new instance of the <see cref="FileCopyStepControl"/> class.
	/// </summary>
	public FileCopyStepControl()
	{
	    // Builds the empty editor used by the designer; the handler constructor chains through
	    // here first.
	    InitializeComponent();
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="FileCopyStepControl"/> class.
	/// </summary>
	public FileCopyStepControl(FileCopyStepHandler handler) : this()
	{
	    // Values are shown as stored, with no trimming, and saved back the same way.
	    CC_FileNameFrom.Text = handler.FromFileName;
	    CC_FileNameTo.Text = handler.ToFileName;
	    CC_Overwrite.Checked = handler.Overwrite;
	    CC_Recursive.Checked = handler.Recursive;
	    Dock = DockStyle.Fill;
	}

	/// <summary>
	/// Steps of any other handler type are ignored without error; empty paths are saved as empty
	/// strings.
	/// </summary>
	public override void SaveChanges(IStepHandler step)
	{
	    if (step is FileCopyStepHandler handler)
	    {
		handler.FromFileName = CC_FileNameFrom.Text;
		handler.ToFileName = CC_FileNameTo.Text;
		handler.Overwrite = CC_Overwrite.Checked;
		handler.Recursive = CC_Recursive.Checked;
	    }
	}

	/// <summary>
	/// Releases all resources used by the <see cref="FileCopyStepControl"/>.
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
