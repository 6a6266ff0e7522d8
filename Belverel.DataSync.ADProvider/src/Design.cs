namespace Belverel.DataSync.ADProvider.Design
{
    /// <summary>
    /// The collection editor of the provider UI library, under the name the attribute list editor uses.
    /// </summary>
    public class CollectionEditor2 : Belverel.DataSync.Providers.UI.CollectionEditor2
    {
        public CollectionEditor2(System.Type type) : base(type)
        {
        }
    }
}

namespace Belverel.DataSync.ADProvider
{
    /// <summary>
    /// Edits Username and Password together; the grid row shows the user name.
    /// </summary>
    public class CredentialsTypeEditor : Belverel.DataSync.Providers.UI.TypeEditors.CredentialsTypeEditor
    {
    }
}
