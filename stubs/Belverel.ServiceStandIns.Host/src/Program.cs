// Start for the service stand-ins (see stubs/Belverel.ServiceStandIns and stubs/ODataServiceStandIn): serves one of them on
// 127.0.0.1 until stopped, filled from a JSON file of objects / lists / entity sets, for a try of the service providers.
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Metadata;
using Newtonsoft.Json.Linq;
using ODataServiceStandIn;

namespace Belverel.ServiceStandIns.Host
{
    /// <summary>
    /// Belverel.ServiceStandIns.Host.exe stand-in port arguments... [data.json]. The JSON names each object (list, entity
    /// set) with its "fields" ([name, type] pairs, types as the stand-in takes them) and its "rows"; OData sets also take
    /// "type", "key" and "navigation" ({ name: set }).
    /// </summary>
    internal static class Program
    {
        private const string Usage = @"usage: Belverel.ServiceStandIns.Host.exe
  salesforce <port> <accessToken> [objects.json]
  odata <port> <pageSize> [sets.json]
  ouvvi-lists <port> <username> <password> [lists.json]
  sharepoint-online <port> <accessToken> <site> [lists.json]
  sharepoint-files <port> <accessToken> <site>
  sharepoint2010 <port> <site> <username> <password> [lists.json]
  dynamics <port> <token> [entities.json]
  highrise <port> <apiKey>";

        private static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.Error.WriteLine(Usage);
                return 2;
            }

            var port = int.Parse(args[1]);
            JObject Data(int index) => args.Length > index ? JObject.Parse(File.ReadAllText(args[index])) : new JObject();
            string[][] Fields(JToken o) => (o["fields"] ?? new JArray()).Select(f => f.ToObject<string[]>()).ToArray();
            JObject[] Rows(JToken o) => (o["rows"] ?? new JArray()).Cast<JObject>().ToArray();
            void Fill(int index, Action<string, string[][]> create, Action<string, JObject> add)
            {
                foreach (var o in Data(index).Properties())
                {
                    create(o.Name, Fields(o.Value));
                    foreach (var r in Rows(o.Value)) add(o.Name, r);
                }
            }

            IDisposable server;
            string url;
            switch (args[0])
            {
                case "salesforce":
                {
                    var s = new SalesforceStandIn(args[2], port);
                    Fill(3, s.AddObject, (n, r) => s.Insert(n, r));
                    server = s;
                    url = s.BaseUrl;
                    break;
                }
                case "odata":
                {
                    var data = Data(3).Properties().ToList();
                    var s = new ODataService(port, int.Parse(args[2]), data.Select(o => new EntitySetDefinition
                    {
                        Name = o.Name, TypeName = (string)o.Value["type"] ?? o.Name, Key = (string)o.Value["key"] ?? "Id",
                        Properties = Fields(o.Value).ToDictionary(f => f[0], f => f[1]),
                        Navigation = (o.Value["navigation"] as JObject ?? new JObject()).Properties().ToDictionary(n => n.Name, n => (string)n.Value)
                    }).ToArray());
                    foreach (var o in data)
                        foreach (var r in Rows(o.Value)) s.Add(o.Name, r);
                    server = s;
                    url = s.BaseUrl;
                    break;
                }
                case "ouvvi-lists":
                {
                    var s = new ListApiStandIn(args[2], args[3], port);
                    Fill(4, s.CreateList, (n, r) => s.Add(n, r));
                    server = s;
                    url = s.ApiUrl;
                    break;
                }
                case "sharepoint-online":
                {
                    var s = new SharePointListStandIn(args[2], port);
                    Fill(4, (n, f) => s.CreateList(args[3], n, f), (n, r) => s.Add(args[3], n, r));
                    server = s;
                    url = s.SiteUrl(args[3]);
                    break;
                }
                case "sharepoint-files":
                {
                    var s = new SharePointFilesStandIn(args[2], port);
                    server = s;
                    url = s.SiteUrl(args[3]);
                    break;
                }
                case "sharepoint2010":
                {
                    var s = new SharePoint2010StandIn(args[2], args[3], args[4], port: port);
                    Fill(5, s.CreateList, (n, r) => s.Add(n, r));
                    server = s;
                    url = s.SiteUrl;
                    break;
                }
                case "dynamics":
                {
                    var s = new DynamicsStandIn(args[2], port);
                    Fill(3, (n, f) => s.RegisterEntity(n, f.Select(a => (a[0], (AttributeTypeCode)Enum.Parse(typeof(AttributeTypeCode), a[1], true))).ToArray()), (n, r) =>
                    {
                        var entity = new Entity(n);
                        foreach (var p in r.Properties())
                            entity[p.Name] = p.Value.Type == JTokenType.Integer ? (int)p.Value : ((JValue)p.Value).Value;
                        s.Add(entity);
                    });
                    server = s;
                    url = s.OrganizationUrl;
                    break;
                }
                case "highrise":
                {
                    var s = new HighriseStandIn(args[2], port);
                    server = s;
                    url = s.BaseUrl;
                    break;
                }
                default:
                    Console.Error.WriteLine(Usage);
                    return 2;
            }

            using (server)
            {
                Console.WriteLine($"{args[0]} listening on {url}");
                Thread.Sleep(Timeout.Infinite);
            }

            return 0;
        }
    }
}
