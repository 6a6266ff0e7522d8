namespace Belverel.BDC.Studio.Actions
{
	/// <summary>
	/// Summary description for UIAction.
	/// </summary>
	abstract class UIAction
	{
		#region Abstract Methods

		/// <summary>
		/// Subclasses supply the work done for a UI command.
		/// </summary>
		public abstract UIActionResult ExecuteAppAction(IUIContext state);

		#endregion

		#region Constructor
		protected UIAction()
		{
		}
		#endregion
	}
}
