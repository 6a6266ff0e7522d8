/*
 * Edits an existing UserSetting in place through the setting edit dialog. On OK it renames the
 * setting and re-stores the value and type depending on what changed, then refreshes the setting
 * view and marks the solution dirty. A changed value is stored in the form the newly chosen type
 * needs: encrypted, wrapped as a connection string, or plain. When only the type changes, the
 * value is converted only when moving from a plain Setting to encrypted or connection string.
 */
using System;
using System.Windows.Forms;
using Belverel.DataSync.Run.Actions;
using Belverel.DataSync.Run.Models;

namespace Belverel.DataSync.Run
{
	internal sealed class EditSettingAction : UiAction
	{
		public EditSettingAction()
		{
		}

		/// <summary>
		/// The given instance is edited directly, so changes appear wherever that setting is
		/// already referenced.
		/// </summary>
		public EditSettingAction(UserSetting setting)
		{
			this.SetSetting(setting);
		}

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
					this.GetError().Name = dialog.GetSettingName();
					// The name is always taken from the dialog, but the value and type are only
					// touched when the value text or the type differs.
					if (!string.Equals(this.GetError().Value, dialog.GetSettingValue()))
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
						this.GetError().Type = dialog.GetSettingType();
					}
					else if (this.GetError().Type != dialog.GetSettingType())
					{
						if (this.GetError().Type == UserSettingType.Setting && dialog.GetSettingType() == UserSettingType.UserEncrypted)
						{
							this.GetError().Value = context.SecurityService.EncryptValue(dialog.GetSettingValue());
						}
						else if (this.GetError().Type == UserSettingType.Setting && dialog.GetSettingType() == UserSettingType.UserConnectionString)
						{
							this.GetError().Value = new SecureSqlConnectionString(context.SecurityService, dialog.GetSettingValue()).SafeConnectionString;
						}
						this.GetError().Type = dialog.GetSettingType();
					}
					// Reached on OK even when nothing differs, so the solution is marked dirty
					// after any confirmed edit.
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
				dialog.Dispose();
			}
			return result;
		}

		private UserSetting setting = new UserSetting();
	}
}
