/*
 * Starts a new solution and clears the log; when the state is dirty it first runs the File.Close
 * action and returns Failure if that close does not succeed.
 */
using ActiproSoftware.UIStudio;

namespace Belverel.DataSync.Run.Actions {
	internal class ActionFileNew : UIAction {

		public override UIActionResult ExecuteAppAction(IUIContext state) {
			if (state.Dirty) {
				UIAction newAction = ActionFactory.GetAction("File.Close");
				if (newAction.ExecuteAppAction(state) == UIActionResult.Success) {
					state.SolutionNew();
					state.LogClear();
				} else {
					return UIActionResult.Failure;
				}
				
			} else {
				state.SolutionNew();
				state.LogClear();
			}

			return UIActionResult.Success;
		}
	}
}
