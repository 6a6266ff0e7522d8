namespace Belverel.DataSync.Studio.Actions
{
    /// <summary>
    /// The toolbar's Sync Mode combo: "Incremental" sets the incremental A-to-B option, anything
    /// else ("Normal") the full A-to-B sync.
    /// </summary>
    internal class ActionFileSyncMode : UIAction
    {
        public override UIActionResult ExecuteAppAction(IUIContext state)
        {
            var mode = state.GetSyncMode();
            var option = mode == "Incremental" ? SynchronisationOption.SyncAtoBIncremental : SynchronisationOption.SyncAtoB;

            if (Project.Current.SyncOption != option)
            {
                Project.Current.SyncOption = option;
                state.Dirty(true);
                state.SetApplicationStatus(null);
            }

            return UIActionResult.Success;
        }
    }
}
