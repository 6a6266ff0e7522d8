/*
 * Shows the setting edit dialog for a new UserSetting and, when the user confirms, stores the
 * entered value in the form its chosen type needs before adding the setting to the solution.
 * Encrypted settings pass through the security service, connection strings through
 * SecureSqlConnectionString, and other types keep the text as typed. The setting view is then
 * refreshed and the solution marked dirty. Cancelling changes nothing in the solution.
 */
using System;
using System.Windows.Forms;
using Belverel.DataSync.Run.Actions;
using Belverel.DataSync.Run.Models;

namespace Belverel.DataSync.Run
{
	internal sealed class AddSettingAction : UiAction
	{
		public AddSettingAction()
		{
		}

		/// <summary>
		/// Returns the setting this action fills in; the same instance is passed to the dialog and
		/// then added to the solution.
		/// </summary>
		public UserSetting GetError()
		{
			return this.setting;
		}

		private void SetSetting(UserSetting value)
		{
			this.setting = value;
		}

		public override ActionResult Execute(IUIContext context)
		{
			SettingEditDialog dialog = new SettingEditDialog(this.GetError());
			ActionResult result;
			try
			{
				if (dialog.ShowDialog(context.MainForm) == DialogResult.OK)
				{
					if (dialog.GetSettingType() == UserSettingType.UserEncrypted)
					{
						this.GetError().Value = context.SecurityService.EncryptValue(dialog.GetSettingValue());
					}
					else if (dialog.GetSettingType() == UserSettingType.UserConnectionString)
					{
						this.GetError().Value = new SecureSqlConnectionString(context.SecurityService, dialog.GetSettingValue()).SafeConnectionString;
					}
					else
					{
						this.GetError().Value = dialog.GetSettingValue();
					}
					// Name and type are copied after the value, and the whole setting is added
					// only once all three are set.
					this.GetError().Name = dialog.GetSettingName();
					this.GetError().Type = dialog.GetSettingType();
					context.Solution.Settings.Add(this.GetError());
					context.UpdateSettingView();
					context.Dirty = true;
					result = ActionResult.Success;
				}
				else
				{
					result = ActionResult.Cancel;
				}
			}
			finally
			{
				// Runs even when encryption or connection-string handling throws, so the dialog is
				// always released.
				dialog.Dispose();
			}
			return result;
		}

		private UserSetting setting = new UserSetting();
	}
}
