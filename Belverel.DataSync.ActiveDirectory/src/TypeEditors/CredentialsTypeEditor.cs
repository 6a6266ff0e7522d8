namespace Belverel.DataSync.ActiveDirectory.TypeEditors
{
    /// <summary>
    /// Edits the Username and Password of the directory connection together; the grid row shows
    /// the user name.
    /// </summary>
    public class CredentialsTypeEditor : Belverel.DataSync.Providers.UI.TypeEditors.CredentialsTypeEditor
    {
    }
}
