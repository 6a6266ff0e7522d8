/*
 * Opens the product help page for the current version in the shell's default handler and reports
 * success or failure as an ActionResult2.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using Belverel.DataSync.Studio.Actions;

/// <summary>
/// Open Help Page Action
/// </summary>
internal sealed class OpenProductLinkAction : ActionBase
{
	public OpenProductLinkAction()
	{
	}

	public override ActionResult2 Execute(IUIContext uiservice)
	{
		var info = new ProcessStartInfo
		{
			FileName = $"https://www.help-site.example/help/?p=studio&product=diff&version={Belverel.DataSync.ProductInfo.VersionString}",
			UseShellExecute = true
		};

		try
		{
			Process.Start(info);
		}
		catch (Win32Exception)
		{
			return ActionResult2.Error;
		}

		return ActionResult2.Success;
	}
}
