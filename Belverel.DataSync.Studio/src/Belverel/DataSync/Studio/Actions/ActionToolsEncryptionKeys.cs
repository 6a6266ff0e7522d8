namespace Belverel.DataSync.Studio.Actions
{
    /// <summary>
    /// Project Action To Call the Encryption Keys Dialog.
    /// </summary>
    class ActionToolsEncryptionKeys : UIAction
    {
        /// <summary>
        /// Opens the encryption keys dialog modally over the main window, using a new helper.
        /// </summary>
        public override UIActionResult ExecuteAppAction(IUIContext state)
        {
            var helper = new ActionToolsEncryptionKeyHelper();

            using (var fEncKeys = new FEncryptionKeys(helper))
            {
                fEncKeys.ShowDialog(state.MainForm);
            }

            return UIActionResult.Success;
        }
    }
}
