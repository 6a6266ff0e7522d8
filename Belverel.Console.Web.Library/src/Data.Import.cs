/*
 * Creates store tables from chosen app definitions in an uploaded package and fills them with rows
 * from per-app XML files. The zip overload extracts to temp paths, keeps the resolved root in
 * RootFolder, parses apps.xml with AppFileParser, and imports. The temp paths are deleted
 * afterwards. For each requested name, ImportApps creates a table with a free name through the
 * container's StoreTableDataService. ImportAppData then streams the Item elements of
 * apps/<name>.xml into it in batches. Only the zip overload sets RootFolder, and ImportAppData
 * needs it, so that overload must run first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml;
using Belverel.Console.Library;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Interfaces;

namespace Belverel.Console.Web.Library
{
    public class AppFileImporter
    {
        private readonly IServiceContainer Container;

        private DateTime ImportDateTime;

        private string ImportUsername;

        private string RootFolder;

        public AppFileImporter(IServiceContainer containerService, DateTime importDateTime, string importUserName)
        {
            Container = containerService ?? throw new ArgumentNullException(nameof(containerService));
            ImportDateTime = importDateTime;
            ImportUsername = importUserName;
        }

        public async Task Import(byte[] zipFile, string[] appname)
        {
            var tempFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().GetHashCode().ToString("X8"));
            var tempFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid().GetHashCode().ToString("X8") + ".zip");

            try
            {
                File.WriteAllBytes(tempFile, zipFile);
                Directory.CreateDirectory(tempFolder);

                using (var archive = ZipFile.OpenRead(tempFile))
                {
                    archive.ExtractToDirectory(tempFolder);
                }

                RootFolder = FindRootFolder(tempFolder);

                var parser = AppFileParser.Parse(RootFolder);

                await Import(parser, appname);
            }
            finally
            {
                File.Delete(tempFile);
                Directory.Delete(tempFolder, true);
            }
        }

        public async Task Import(AppFileParser parser, string[] names)
        {
            await ImportApps(parser.Apps, names);
        }

        private async Task ImportApps(IEnumerable<AppDefinition> items, string[] names)
        {
            // A null or empty name list imports nothing.
            if (names != null && names.Any())
            {
                // Existing table names are keyed case-insensitively, so "orders" blocks "Orders".
                var existing = (await Container.StoreTableDataService.StoreTableGetListAsync()).ToDictionary(k => k.Name, StringComparer.OrdinalIgnoreCase);

                foreach (var name in names)
                {
                    // SingleOrDefault throws if the package holds two apps whose names match
                    // ignoring case; unknown names are skipped.
                    var definition = items.Where(p => p.Name.Equals(name, StringComparison.OrdinalIgnoreCase)).SingleOrDefault();

                    if (definition != null)
                    {
                        var count = 0;
                        var tablename = definition.Name;

                        // Appends a counter until the name is free: with "Orders" and "Orders1"
                        // taken, the new table is "Orders2". The dictionary is not updated, and
                        // the rename is written into definition.Name.
                        while (existing.ContainsKey(definition.Name))
                        {
                            count++;
                            definition.Name = $"{tablename}{count}";
                        }

                        await Container.StoreTableDataService.StoreTableCreateAsync(new WebStoreTable()
                        {
                            Name = definition.Name,
                            Content1 = definition.Description,
                            TableName = Container.StoreTableDataService.GetNewTableName(),
                            Columns = definition.Columns.Select(c => new WebStoreTableColumn
                            {
                                Name = c.Name,
                                DataType = c.DataType,
                                MaxLength = c.MaxLength,
                                AllowNull = c.AllowNull,
                                System = c.System,
                                Unique = c.Unique
                            }).ToList()
                        });

                        // Passes the original name, so data still comes from apps/Orders.xml after
                        // the table was renamed to Orders2; definition.Name carries the new table
                        // name.
                        await ImportAppData(tablename, definition);
                    }
                }
            }
        }

        private async Task ImportAppData(string appname, AppDefinition definition)
        {
            var appsfolder = Path.GetFullPath(Path.Combine(RootFolder, "apps"));
            var appdatafilename = Path.GetFullPath(Path.Combine(appsfolder, appname + ".xml"));

            // The data file must resolve inside the apps folder; a name such as "../x" points
            // outside and is ignored, as is a missing file.
            if (appdatafilename.StartsWith(appsfolder + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase) && File.Exists(appdatafilename))
            {
                var table = await Container.StoreTableDataService.StoreTableGetAsync(definition.Name);
                var schema = await Container.StoreTableDataService.StoreTableGetSchemaAsync(table);

                // Find Destination Columns
                var columns = schema.Columns.ToDictionary(k => k.Name, StringComparer.OrdinalIgnoreCase);
                // Maps encoded XML element names back to column names, because column names may
                // hold characters that are not valid in element names.
                var encodedColumns = EncodeElementNames(schema.Columns.Select(p => p.Name));
                var items = new List<Dictionary<string, object>>();


                // With no resolver, the reader fetches no external resources named in the data
                // file.
                using (var reader = XmlReader.Create(appdatafilename, new XmlReaderSettings() { XmlResolver = null }))
                {
                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.Element && reader.Name == "Item")
                        {
                            var item = new Dictionary<string, object>();

                            using (var child = reader.ReadSubtree())
                            {
                                // Loops on EOF rather than Read because ReadElementContentAsString
                                // already advances; Read runs only for nodes left unconsumed.
                                // Unknown elements are skipped, and a column missing from an Item
                                // is simply absent from its dictionary.
                                while (!child.EOF)
                                {
                                    if (child.NodeType == XmlNodeType.Element && encodedColumns.TryGetValue(child.Name, out var name) && columns.TryGetValue(name, out var column))
                                    {
                                        // Add throws if one Item repeats a column element.
                                        item.Add(column.Name, DataSchemaTypeConverter.ConvertTo(child.ReadElementContentAsString(), DataTypeConverter.GetType(column.DataType)));
                                    }
                                    else
                                    {
                                        child.Read();
                                    }
                                }
                            }

                            items.Add(item);

                            // Rows go out in batches of 100: 250 items give two batches of 100
                            // while reading and a final add of 50.
                            if (items.Count >= 100)
                            {
                                await Container.StoreTableDataService.AddAsync(table.Name, new WebStoreItems()
                                {
                                    Items = items
                                });

                                items.Clear();
                            }
                        }
                    }
                }

                if (items.Any())
                {
                    // Final add
                    await Container.StoreTableDataService.AddAsync(table.Name, new WebStoreItems()
                    {
                        Items = items
                    });
                }
            }
        }

        /// <summary>
        /// Same descent rule as the parser's: strip folders that contain only one subfolder and no
        /// files.
        /// </summary>
        private static string FindRootFolder(string path)
        {
            var info = new DirectoryInfo(path);
            var directories = info.GetDirectories();

            if (info.GetFiles().Length == 0)
            {
                if (directories.Length == 1)
                {
                    var di = info.GetDirectories();
                    foreach (var d in di)
                    {
                        return FindRootFolder(d.FullName);
                    }

                }
                else
                {
                    return path;
                }
            }

            return path;
        }

        /// <summary>
        /// Add throws if two columns encode to the same element name.
        /// </summary>
        internal static Dictionary<string, string> EncodeElementNames(IEnumerable<string> columns)
        {
            var d = new Dictionary<string, string>();

            foreach (var c in columns)
            {
                d.Add(EncodeElementName(c), c);
            }

            return d;
        }

        /// <summary>
        /// Each character other than word characters, '-' and '.' becomes _x followed by its UTF-16
        /// code in four hex digits and _; for example "Unit Price" becomes "Unit_x0020_Price".
        /// </summary>
        internal static string EncodeElementName(string value)
        {
            return Regex.Replace(value, "[^\\w\\-\\.]",
                (Match m) => "_x" + ((int)m.Value[0]).ToString("X4") + "_");
        }
    }
}
