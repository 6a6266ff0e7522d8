/*
 * Reads table definitions from an apps.xml manifest, found either in an uploaded zip or in a
 * folder. The zip overload writes the bytes to a temp file and extracts them to a temp folder. It
 * then descends through single-folder wrappers with FindRootFolder, parses, and deletes both temp
 * paths in finally. Each App element becomes an AppDefinition holding its Description and its
 * Column elements. A folder without apps.xml yields an empty Apps list.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Xml;

namespace Belverel.Console.Web.Library
{
    public class AppDefinition
    {
        public string Name { get; set; }

        public string Description { get; set; }

        public IList<AppColumnDefinition> Columns { get; set; } = new List<AppColumnDefinition>();
    }

    public class AppColumnDefinition
    {
        public string Name { get; set; }

        public string DataType { get; set; }

        /// <summary>
        /// Stays 0 when the MaxLength attribute is missing or not an integer.
        /// </summary>
        public int MaxLength { get; set; }

        public bool AllowNull { get; set; }

        public bool Unique { get; set; }

        /// <summary>
        /// Like AllowNull and Unique, stays false unless the attribute parses as a boolean.
        /// </summary>
        public bool System { get; set; }
    }

    public class AppFileParser
    {
        public IList<AppDefinition> Apps { get; set; } = new List<AppDefinition>();

        public static AppFileParser Parse(byte[] zipFile)
        {
            // Temp names are a GUID hash written as eight hex digits; the folder and the zip get
            // separate GUIDs, so their names differ.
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

                // Parsing starts at the innermost wrapper folder, so apps.xml is found even when
                // the archive nests it inside a single top folder.
                return Parse(FindRootFolder(tempFolder));
            }
            finally
            {
                File.Delete(tempFile);
                Directory.Delete(tempFolder, true);
            }
        }

        public static AppFileParser Parse(string path)
        {
            var parser = new AppFileParser();
            var info = new DirectoryInfo(path);

            parser.ParseApps(info.FullName);

            return parser;
        }

        private void ParseApps(string path)
        {
            var file = Path.Combine(path, "apps.xml");

            if (File.Exists(file))
            {
                using (var reader = XmlReader.Create(file))
                {
                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            if (reader.Name == "Apps")
                            {
                                // Parse Version
                                if (reader["version"] != null)
                                {
                                    var version = Convert.ToDouble(reader["version"], CultureInfo.InvariantCulture);
                                }
                            }


                            if (reader.Name == "App")
                            {
                                var definition = new AppDefinition()
                                {
                                    Name = reader.GetAttribute("Name"),
                                };

                                // The subtree reader stops at the end of this App element, and
                                // disposing it leaves the outer reader past that element, so the
                                // outer loop moves on to the next App.
                                using (var child = reader.ReadSubtree())
                                {
                                    var advanced = false;
                                    // ReadElementContentAsString already moves past the end tag
                                    // onto the next node, so advanced skips one Read that would
                                    // otherwise jump over that node.
                                    while (advanced || child.Read())
                                    {
                                        advanced = false;
                                        var name = reader.Name;

                                        // Nodes other than Description and Column elements,
                                        // including end tags and text, fall through and are passed
                                        // over by the next Read.
                                        switch (name)
                                        {
                                            case "Description":
                                                definition.Description = child.ReadElementContentAsString();
                                                advanced = true;
                                                break;
                                            case "Column":
                                                var column = new AppColumnDefinition()
                                                {
                                                    Name = child.GetAttribute("Name"),
                                                    DataType = child.GetAttribute("DataType")
                                                };

                                                // Failed parses leave the defaults; for example
                                                // AllowNull="yes" stays false, while bool.TryParse
                                                // accepts "True" or "false" in any case.
                                                if (int.TryParse(child.GetAttribute("MaxLength"), out var maxlength))
                                                {
                                                    column.MaxLength = maxlength;
                                                }

                                                if (bool.TryParse(child.GetAttribute("AllowNull"), out var allownull))
                                                {
                                                    column.AllowNull = allownull;
                                                }

                                                if (bool.TryParse(child.GetAttribute("Unique"), out var unique))
                                                {
                                                    column.Unique = unique;
                                                }

                                                if (bool.TryParse(child.GetAttribute("System"), out var sys))
                                                {
                                                    column.System = sys;
                                                }

                                                definition.Columns.Add(column);

                                                break;
                                        }
                                    }

                                }

                                // A definition is added even when it has no Description or Column
                                // children.
                                Apps.Add(definition);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Descends while a folder has no files and exactly one subfolder, so an archive wrapping
        /// everything in pkg/inner/ resolves to inner. A folder with files, or with zero or several
        /// subfolders, is returned unchanged.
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
    }
}
