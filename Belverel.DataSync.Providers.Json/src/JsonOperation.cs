/*
 * One writer operation as ParseWriter builds it: HTTP method, URL, path, mode and identifier
 * columns.
 */
using Belverel.DataSync;

namespace Belverel.DataSync.Providers.Json
{
    class JsonOperation
    {
        public string Method { get; set; }

        public string Url { get; set; }

        public string Path { get; set; }

        public JsonOperationMode Mode { get; set; }

        public string[] Identifiers { get; set; }
    }
}
