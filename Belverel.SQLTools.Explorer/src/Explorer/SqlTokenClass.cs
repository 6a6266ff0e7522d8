namespace Belverel.SQLTools.Explorer
{
    /// <summary>
    /// Kinds of SQL token offered in the editor's member list, as image indexes of
    /// DefaultImageList.
    /// </summary>
    public enum SqlTokenClass
    {
        Keyword = ImageIndex.Keyword
    }
}
