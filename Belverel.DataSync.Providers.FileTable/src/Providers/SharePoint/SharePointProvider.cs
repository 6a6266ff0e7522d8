using System;
using System.IO;
using System.Net;
using Belverel.DataSync.Interfaces;
using Belverel.DataSync.Providers.FileTable.Interfaces;

namespace Belverel.DataSync.Providers.FileTable.Providers.SharePoint
{
    /// <summary>
    /// Keeps a table file of a SharePoint document library in a local cache file: downloads it
    /// through the SharePoint REST API and uploads it back after a write. Path is the file's path
    /// in the site ("Shared Documents/Book.csv") or its server-relative path ("/sites/x/...").
    /// </summary>
    internal class SharePointProvider : ITableFileProvider
    {
        private string _cacheFile;

        public string CacheFile => _cacheFile;

        public bool FileExists { get; private set; }

        public void GetFile(ITableReader reader)
        {
            if (_cacheFile == null)
                _cacheFile = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "FileTable-" + Guid.NewGuid().ToString("N") + System.IO.Path.GetExtension(reader.Path));

            var helper = GetHelper(reader);
            var url = $"{GetApiUrl(reader)}/GetFileByServerRelativeUrl('{EscapeODataString(GetServerRelativeUrl(reader))}')/$value";

            try
            {
                using (var s = helper.OpenReadStream(url))
                using (var fs = File.Create(_cacheFile))
                {
                    s.CopyTo(fs);
                }
                FileExists = true;
            }
            catch (WebException e) when ((e.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.NotFound)
            {
                // A file not yet in the library reads as empty; the writer creates it.
                FileExists = false;
            }
        }

        public void UploadFile(ITableReader reader)
        {
            var serverRelativeUrl = GetServerRelativeUrl(reader);
            var folder = serverRelativeUrl.Substring(0, serverRelativeUrl.LastIndexOf('/'));
            var name = serverRelativeUrl.Substring(serverRelativeUrl.LastIndexOf('/') + 1);

            var helper = GetHelper(reader);
            var url = $"{GetApiUrl(reader)}/GetFolderByServerRelativeUrl('{EscapeODataString(folder)}')/Files/add(url='{EscapeODataString(name)}',overwrite=true)";

            using (var fs = File.OpenRead(_cacheFile))
            using (helper.WriteStreamData(fs, "POST", "application/octet-stream", "application/json;odata=verbose", url))
            {
            }
            FileExists = true;
        }

        public IDataSourceWriter GetWriter(ITableReader reader, ITableHandler handler)
        {
            return new FileTableDataSourceWriter(reader, this, handler.GetWriter(reader));
        }

        private static HttpWebRequestHelper GetHelper(ITableReader reader)
        {
            var helper = new HttpWebRequestHelper();
            helper.SetAuthorizationHeader("Bearer", reader.GetAccessToken());
            return helper;
        }

        private static string GetApiUrl(ITableReader reader)
        {
            return Utility.StripEndSlash(reader.SharePointConfiguration.SharePointUrl) + "/_api/web";
        }

        private static string GetServerRelativeUrl(ITableReader reader)
        {
            var path = reader.Path.Replace('\\', '/');
            if (path.StartsWith("/"))
                return path;

            var sitePath = new Uri(reader.SharePointConfiguration.SharePointUrl).AbsolutePath.TrimEnd('/');
            return sitePath + "/" + path;
        }

        private static string EscapeODataString(string value)
        {
            return Uri.EscapeDataString(value.Replace("'", "''")).Replace("%2F", "/");
        }
    }
}
