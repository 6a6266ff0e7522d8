namespace Belverel.BDC.Studio.Actions
{
    /// <summary>
    /// Opens the find / replace window on the XML editor.
    /// </summary>
    class ActionEditFindReplace : UIAction
    {
        public override UIActionResult ExecuteAppAction(IUIContext state)
        {
            state.SetTab(1);
            FFindReplace.Show(state.MainForm, state.Editor);
            return UIActionResult.Success;
        }
    }
}
