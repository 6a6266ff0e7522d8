namespace Belverel.DataSync.Studio.Actions
{
    /// <summary>
    /// Project Action To Show the Dynamic Columns Window.
    /// </summary>
    class ActionViewDynamicColumns : UIAction
    {
        public override UIActionResult ExecuteAppAction(IUIContext state)
        {
            // Shows the dynamic columns tool window.
            state.ShowDynamicColumnsWindow();

            return UIActionResult.Success;
        }
    }
}
