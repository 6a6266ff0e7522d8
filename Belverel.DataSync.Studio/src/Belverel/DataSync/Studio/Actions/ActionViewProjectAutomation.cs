namespace Belverel.DataSync.Studio.Actions
{
    /// <summary>
    /// Project Action To Show the Project Automation Window.
    /// </summary>
    class ActionViewProjectAutomation : UIAction
    {
        public override UIActionResult ExecuteAppAction(IUIContext state)
        {
            // Shows the project automation tool window.
            state.ShowProjectAutomationWindow();

            return UIActionResult.Success;
        }
    }
}
