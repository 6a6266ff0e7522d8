/*
 * The three table file formats: Csv, Excel and Xml.
 */
namespace Belverel.DataSync.Providers.FileTable.Models
{
    public enum FileType
    {
        Csv,
        Excel,
        Xml
    }
}
