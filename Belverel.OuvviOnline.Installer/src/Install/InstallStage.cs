/*
 * Defines the base for install stages, which form a singly linked chain through PreviousStage.
 * UnInstall and Rollback by default just forward the call to the previous stage, so a subclass
 * that does its own work and then calls base walks the chain back to the first stage. Logging goes
 * through an optional callback.
 */
using System;

namespace Belverel.OuvviOnline.Installer.Install
{
	enum InstallStageLogSeverity
	{
		Information,
		Success,
		Error
	}

	abstract class InstallStage
	{
		private readonly Action<InstallStageLogSeverity, string, string> _LogCallback;

		/// <summary>
		/// Null marks the start of the chain, and the default UnInstall and Rollback stop there.
		/// </summary>
		public InstallStage PreviousStage { get; set; }

		public InstallStage(InstallStage previousStage, Action<InstallStageLogSeverity, string, string> logCallback)
		{
			this.PreviousStage = previousStage;
			this._LogCallback = logCallback;
		}

		public virtual bool PreValidate()
		{
			return true;
		}

		public virtual bool PostValidate()
		{
			return true;
		}

		public virtual void Install()
		{
		}

		/// <summary>
		/// Overrides call this after their own removal, so work is undone from the last stage back
		/// to the first.
		/// </summary>
		public virtual void UnInstall()
		{
			if (PreviousStage != null)
			{
				PreviousStage.UnInstall();
			}
		}

		public virtual void Rollback()
		{
			if (PreviousStage != null)
			{
				PreviousStage.Rollback();
			}
		}

		/// <summary>
		/// Maps the condition to a severity: true logs Success and false logs Error. Nothing is
		/// logged when no callback was given.
		/// </summary>
		public void LogMessage(string category, string message, bool condition)
		{
			if (condition)
			{
				_LogCallback?.Invoke(InstallStageLogSeverity.Success, category, message);
			}
			else
			{
				_LogCallback?.Invoke(InstallStageLogSeverity.Error, category, message);
			}
		}

		public void LogMessage(string category, string message)
		{
			_LogCallback?.Invoke(InstallStageLogSeverity.Information, category, message);
		}

		public void LogSuccessMessage(string category, string message)
		{
			_LogCallback?.Invoke(InstallStageLogSeverity.Success, category, message);
		}

		public void LogErrorMessage(string category, string message)
		{
			_LogCallback?.Invoke(InstallStageLogSeverity.Error, category, message);
		}

		public virtual void Start()
		{
		}

		public virtual void End(bool result)
		{
		}
	}
}
