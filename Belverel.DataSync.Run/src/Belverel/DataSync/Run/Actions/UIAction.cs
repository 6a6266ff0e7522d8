namespace Belverel.DataSync.Run.Actions
{
    /// <summary>
    /// A menu or toolbar command of the main window; ActionFactory makes one per command name.
    /// </summary>
    abstract class UIAction
    {
        public abstract UIActionResult ExecuteAppAction(IUIContext state);
    }
}
