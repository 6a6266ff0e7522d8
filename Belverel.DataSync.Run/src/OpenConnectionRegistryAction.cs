/*
 * UI action that opens the connection registry path through the shell.
 */
using Belverel.DataSync;
using Belverel.DataSync.Run.Actions;

/// <summary>
/// Opens the Connection Registry
/// </summary>
internal sealed class OpenConnectionRegistryAction : UiAction
{
	public OpenConnectionRegistryAction() : base()
	{
		//nothing
	}

	/// <summary>
	/// Through the shell, the path opens with its associated program. OkContinue is returned once
	/// Process.Start returns; if Process.Start throws, the exception reaches the caller.
	/// </summary>
	public override ActionResult Execute(IUIContext context)
	{
		System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
		{
			FileName = ProductInfo.ConnectionRegistryPath,
			UseShellExecute = true
		});

		return ActionResult.OkContinue;
	}
}
