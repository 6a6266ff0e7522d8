/*
 * Pairs an integer ID with a FileRef string in one mutable object.
 */
namespace Belverel.DataSync.Providers.MSSharePoint2010
{
    public class SharePointRowId
    {
        public int ID { get; set; }
        public string FileRef { get; set; }
    }
}
