namespace Belverel.DataSync.Studio.Actions
{
    /// <summary>
    /// Project Action To Show the Connection Library Window.
    /// </summary>
    class ActionViewConnectionLibrary : UIAction
    {
        public override UIActionResult ExecuteAppAction(IUIContext state)
        {
            // Shows the connection library window; the true argument is passed on as given.
            state.ShowConnectionLibraryWindow(true);

            return UIActionResult.Success;
        }
    }
}
