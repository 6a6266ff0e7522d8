/*
 * Declares a contract to check a source file and upload it to an item URL.
 */
using Belverel.DataSync;
using Newtonsoft.Json;

namespace Belverel.DataSync.Providers.MSSharePointOnline
{
    interface ISharePointFileUpload
    {
        void UploadFile(HttpWebRequestHelper helper, string itemUrl, string sourceFile);

        bool CanUploadFile(string sourceFile);
    }
}
