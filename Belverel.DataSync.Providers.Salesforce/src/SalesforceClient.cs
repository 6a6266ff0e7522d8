/*
 * Sends authenticated GET requests to Salesforce REST endpoints and returns the parsed JSON. Each
 * URL is built from the connection's InstanceUrl and ApiVersion. Each call takes a fresh request
 * helper from the shared connection. After each call, AfterRequest copies the Sforce-Limit-Info
 * response header into that connection's ApiInfo.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Belverel.DataSync.Providers.Salesforce
{
    public class SalesforceClient
    {
        private readonly SalesforceClientConnection _theConnection;

        public SalesforceClient(SalesforceClientConnection connection)
        {
            _theConnection = connection;
        }

        public IList<string> GetObjects()
        {
            var request = _theConnection.GetRequestHelper();

            var result = request.GetRequestAsJson(string.Format("{0}{1}/sobjects", _theConnection.InstanceUrl, _theConnection.ApiVersion));

            // Only the name of each entry in the sobjects array is kept.
            var list = result["sobjects"].Select(field => field["name"].ToObject<string>()).ToList();

            AfterRequest(request);

            return list;
        }

        public IEnumerable<IDictionary<string, object>> GetFields(string objectName)
        {
            var request = _theConnection.GetRequestHelper();

            var result = request.GetRequestAsJson(string.Format("{0}{1}/sobjects/{2}/describe", _theConnection.InstanceUrl, _theConnection.ApiVersion, Uri.EscapeDataString(objectName)));

            var fields = new List<IDictionary<string, object>>();
            // Each field description is flattened to its top-level properties only. The values
            // stay as JToken, so nested objects are not converted.
            foreach (var property in result["fields"])
            {
                var dict = new Dictionary<string, object>();
                foreach (JProperty p in property)
                {
                    dict[p.Name] = p.Value;
                }
                fields.Add(dict);
            }

            AfterRequest(request);

            return fields;
        }

        public JToken Query(string query)
        {
            var request = _theConnection.GetRequestHelper();

            // The query text is escaped, so spaces, quotes and ampersands in SOQL survive in the
            // query string.
            var result = request.GetRequestAsJson(string.Format("{0}{1}/query?q={2}", _theConnection.InstanceUrl, _theConnection.ApiVersion, Uri.EscapeDataString(query)));

            AfterRequest(request);

            return result;
        }

        public JToken QueryContinuation(string nextrecordsurl)
        {
            var request = _theConnection.GetRequestHelper();

            // The continuation path is appended to InstanceUrl alone, with no ApiVersion, so it
            // must already carry the full versioned path.
            var result = request.GetRequestAsJson(string.Format("{0}{1}", _theConnection.InstanceUrl, nextrecordsurl));

            AfterRequest(request);

            return result;
        }

        private void AfterRequest(HttpWebRequestHelper helper)
        {
            if (helper.ResponseHeaders != null)
                _theConnection.ApiInfo = helper.ResponseHeaders.TryGetValue("Sforce-Limit-Info", out var d) ? d : _theConnection.ApiInfo;
        }
    }
}
