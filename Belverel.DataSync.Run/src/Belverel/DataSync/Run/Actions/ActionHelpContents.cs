/*
 * Opens the .chm help file in the application directory at topic id 30. It returns Failure only
 * when the help call raises a Win32Exception.
 */
using System.Windows.Forms;
using System.IO;
using System.ComponentModel;

namespace Belverel.DataSync.Run.Actions
{
    class ActionHelpContents : UIAction
    {
		public override UIActionResult ExecuteAppAction(IUIContext state)
		{
			try
			{
				string s = System.IO.Path.Combine(Global.Instance.ApplicationDirectory, "Data Synchronisation Studio.chm");

				System.Windows.Forms.Help.ShowHelp(new Form(), s, HelpNavigator.TopicId, "30");
			}
			catch (Win32Exception)
			{
				return UIActionResult.Failure;
			}

			return UIActionResult.Success;
		}
    }
}
