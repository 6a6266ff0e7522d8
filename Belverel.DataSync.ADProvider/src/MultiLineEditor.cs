namespace Belverel.DataSync.ADProvider
{
    /// <summary>
    /// The multi-line text editor of the provider UI library, under the name the registry view uses.
    /// </summary>
    public class MultiLineEditor : Belverel.DataSync.Providers.UI.TypeEditors.MultiLineEditor
    {
    }
}
