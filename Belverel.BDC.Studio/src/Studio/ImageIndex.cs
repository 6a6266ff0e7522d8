/*
 * Gives the positions of images in the tree's image list, cast to int for node image indexes. For
 * example, Folder is 3.
 */
namespace Belverel.BDC.Studio
{
    public enum ImageIndex
    {
        Servers,
        Server,
        Database,
        Folder,
        Table,
        Procedure,
        View,
        Column,
        ArrowUp,
        ArrowDown,
        Delete,
        Add,
        Class, // 12
        Method, // 13
        Property, // 14
        Refresh // 15
    }
}
