// Stand-in for a SharePoint Online site's file REST API (an outside service no test may call). It keeps the
// document library's files in memory by server-relative path and answers the calls the FileTable provider
// makes: GET _api/web/GetFileByServerRelativeUrl('path')/$value and POST
// _api/web/GetFolderByServerRelativeUrl('folder')/Files/add(url='name',overwrite=true). Every call needs the
// bearer token given to the constructor.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace Belverel.ServiceStandIns
{
    public class SharePointFilesStandIn : HttpStandIn
    {
        private readonly string _accessToken;
        private readonly Dictionary<string, byte[]> _files = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);

        public SharePointFilesStandIn(string accessToken, int port = 0) : base(port)
        {
            _accessToken = accessToken;
        }

        /// <summary>The site URL: {BaseUrl}/sites/{site}.</summary>
        public string SiteUrl(string site) => $"{BaseUrl}/sites/{site}";

        public void PutFile(string serverRelativePath, byte[] content)
        {
            lock (this)
            {
                _files[serverRelativePath] = content;
            }
        }

        public byte[] GetFile(string serverRelativePath)
        {
            lock (this)
            {
                return _files.TryGetValue(serverRelativePath, out var content) ? content : null;
            }
        }

        private static readonly Regex GetFileExpression = new Regex(@"/_api/web/GetFileByServerRelativeUrl\('(?<path>(?:[^']|'')*)'\)/\$value$", RegexOptions.IgnoreCase);
        private static readonly Regex AddFileExpression = new Regex(@"/_api/web/GetFolderByServerRelativeUrl\('(?<folder>(?:[^']|'')*)'\)/Files/add\(url='(?<name>(?:[^']|'')*)',overwrite=(?<overwrite>true|false)\)$", RegexOptions.IgnoreCase);

        protected override void Handle(HttpListenerContext context, string body)
        {
            if (context.Request.Headers["Authorization"] != "Bearer " + _accessToken)
                throw new StandInException(401, "Unauthorized", "Invalid JWT token.");

            var path = Uri.UnescapeDataString(context.Request.RawUrl.Split('?')[0]);

            var get = GetFileExpression.Match(path);
            if (get.Success && context.Request.HttpMethod == "GET")
            {
                var content = GetFile(get.Groups["path"].Value.Replace("''", "'"));
                if (content == null)
                    throw new StandInException(404, "System.IO.FileNotFoundException", "File Not Found.");

                context.Response.StatusCode = 200;
                context.Response.ContentType = "application/octet-stream";
                context.Response.ContentLength64 = content.Length;
                context.Response.OutputStream.Write(content, 0, content.Length);
                context.Response.Close();
                return;
            }

            var add = AddFileExpression.Match(path);
            if (add.Success && context.Request.HttpMethod == "POST")
            {
                var serverRelativePath = add.Groups["folder"].Value.Replace("''", "'").TrimEnd('/') + "/" + add.Groups["name"].Value.Replace("''", "'");
                if (add.Groups["overwrite"].Value.Equals("false", StringComparison.OrdinalIgnoreCase) && GetFile(serverRelativePath) != null)
                    throw new StandInException(400, "Microsoft.SharePoint.SPFileExistsException", $"A file with the name {serverRelativePath} already exists.");

                _files[serverRelativePath] = RequestBody;
                Reply(context, 200, new JObject { ["d"] = new JObject { ["ServerRelativeUrl"] = serverRelativePath, ["Name"] = add.Groups["name"].Value, ["Length"] = RequestBody.Length } });
                return;
            }

            throw new StandInException(404, "NotFound", "Not Found");
        }
    }
}
