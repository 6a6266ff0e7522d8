namespace Belverel.DataSync.Providers.WebStore.TypeEditors
{
    /// <summary>
    /// Edits the Username and Password of the list connection together; the grid row shows the
    /// user name.
    /// </summary>
    public class CredentialsTypeEditor : Belverel.DataSync.Providers.UI.TypeEditors.CredentialsTypeEditor
    {
    }
}
