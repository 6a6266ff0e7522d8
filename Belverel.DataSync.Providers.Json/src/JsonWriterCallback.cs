/*
 * Holds optional add, update and delete hooks, each given the request helper and an item info; two
 * subclasses fix that info type for single items and batches.
 */
namespace Belverel.DataSync.Providers.Json
{
    public class JsonWriterCallback : JsonWriterCallback<ProjectAutomationItemInfo>
    {

    }

    public class JsonWriterBatchCallback : JsonWriterCallback<ProjectAutomationBatchInfo>
    {

    }

    public class JsonWriterCallback<T>
    {
        public ItemCallback AddItemCallback { get; set; }
        public ItemCallback UpdateItemCallback { get; set; }
        public ItemCallback DeleteItemCallback { get; set; }

        public delegate void ItemCallback(HttpWebRequestHelper helper, T info);
    }
}
