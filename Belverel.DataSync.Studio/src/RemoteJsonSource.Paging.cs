/*
 * Fetches items from a remote JSON endpoint page by page and yields each element of every
 * response's item list. The null check and the first request only run once enumeration begins.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Belverel.DataSync;
using Belverel.DataSync.Studio;

internal sealed partial class RemoteJsonSource : ActionBase, IResourceResolver
{
    private IEnumerable<JToken> QueryItems(Uri baseUri, string workspaceId, string semanticModelName, string continuationToken, string tableName)
    {
        if (workspaceId == null)
        {
            throw new ArgumentNullException("Workspace Id");
        }

        int dataSetPaginationToObject = 1;

        // Empty values become null, or the default model name, and the rest are URI-escaped for
        // the request path.
        continuationToken = string.IsNullOrEmpty(continuationToken) ? null : Uri.EscapeDataString(continuationToken);
        semanticModelName = string.IsNullOrEmpty(semanticModelName) ? RS.Source6006 : Uri.EscapeDataString(semanticModelName);
        tableName = string.IsNullOrEmpty(tableName) ? null : Uri.EscapeDataString(tableName);

        do
        {
            JToken item = this.webRequestHelper.GetRequestAsJson(new Uri(baseUri, string.Format(RS.Source6004, workspaceId, dataSetPaginationToObject, continuationToken, semanticModelName, tableName)).ToString());
            // Each response supplies the next page value, and the loop ends once it is zero or
            // below; a first response of 2 followed by a response of 0 means two requests.
            dataSetPaginationToObject = item[RS.Source6001].ToObject<int>();
            foreach (JToken current in item[RS.Source6002])
            {
                yield return current;
            }
        }
        while (dataSetPaginationToObject > 0);
    }
}
