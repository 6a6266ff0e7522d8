using System.IO;

namespace Belverel.DataSync.Providers.MSSharePointOnline
{
    /// <summary>
    /// Posts a local file's bytes to a document library in one REST request,
    /// GetFolderByServerRelativeUrl('folder')/Files/add(url='name',overwrite=true): a new document makes its
    /// library item, an existing one has its content replaced. itemUrl is the document's server-relative URL.
    /// </summary>
    class SharePointFileUpload : ISharePointFileUpload
    {
        private readonly string _webApiUrl;

        public SharePointFileUpload(string webApiUrl)
        {
            _webApiUrl = webApiUrl;
        }

        public void UploadFile(HttpWebRequestHelper helper, string itemUrl, string sourceFile)
        {
            var folder = itemUrl.Substring(0, itemUrl.LastIndexOf('/'));
            var name = itemUrl.Substring(itemUrl.LastIndexOf('/') + 1);
            var url = $"{_webApiUrl}/GetFolderByServerRelativeUrl('{SharePointDataSourceReader.EscapeODataString(folder)}')/Files/add(url='{SharePointDataSourceReader.EscapeODataString(name)}',overwrite=true)";

            using (var fs = File.OpenRead(sourceFile))
            using (helper.WriteStreamData(fs, "POST", "application/octet-stream", SharePointDataSourceReader.ODataVerbose, url))
            {
            }
        }

        public bool CanUploadFile(string sourceFile)
        {
            return File.Exists(sourceFile);
        }
    }
}
