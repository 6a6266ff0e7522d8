/*
 * Keeps a flat set of named settings in an XML file, written as Setting elements under a
 * ProviderSettings root. The in-memory dictionary is filled from the file on a GetSetting call
 * that finds it empty. SaveSetting calls GetSetting first, so entries already in the file are
 * merged before the whole file is rewritten. Values are HTML-encoded on write and decoded on read,
 * and a file that cannot be read or written is silently ignored.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Web;
using System.Xml;

namespace Belverel.DataSync.Studio
{
    internal class RecentSettingsManager
    {
        private string RecentSettingsFile { get; set; }

        public RecentSettingsManager(string recentConfigFile)
        {
            RecentSettingsFile = recentConfigFile;
        }

        /// <summary>
        /// Names are case-insensitive; loaded values are strings, while SaveSetting stores whatever
        /// object it is given.
        /// </summary>
        private readonly Dictionary<string, object> settings = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public object GetSetting(string name, Type t)
        {
            // The file is read only while the dictionary is empty, so a file with no settings is
            // read again on each call, and later changes to the file are not seen once anything is
            // cached.
            if (File.Exists(RecentSettingsFile) && settings.Count == 0)
            {
                XmlReader reader = null;

                try
                {
                    reader = new XmlTextReader(RecentSettingsFile)
                    {
                        XmlResolver = null
                    };

                    while (reader.Read())
                    {
                        if (reader.NodeType != XmlNodeType.Element) continue;

                        if (reader.Name == "Setting")
                        {
                            // Takes the first attribute whatever its name; a repeated name makes
                            // Add throw ArgumentException, which the catch below absorbs, keeping
                            // only the settings read before it.
                            settings.Add(reader.GetAttribute(0), HttpUtility.HtmlDecode(reader.ReadElementString()));
                        }
                    }
                }
                catch (SystemException)
                {
                    //Ignore Files that cannot be read
                }
                finally
                {
                    if (reader != null)
                        reader.Close();
                }
            }

            if (settings.ContainsKey(name))
            {
                // Chooses the conversion by the type's short name, for example typeof(int).Name
                // "Int32" becomes "int32"; a stored "true" asked for as bool returns true, and a
                // value that cannot be converted throws to the caller.
                switch (t.Name.ToLowerInvariant())
                {
                    case "int32":
                    case "int":
                        return Convert.ToInt32(settings[name], CultureInfo.InvariantCulture);
                    case "int64":
                        return Convert.ToInt64(settings[name], CultureInfo.InvariantCulture);
                    case "boolean":
                    case "bool":
                        return Convert.ToBoolean(settings[name], CultureInfo.InvariantCulture);
                    default:
                        return settings[name] as string;
                }
            }

            return null;
        }

        public void SaveSetting(string name, object value)
        {
            // A null value is ignored and any existing entry is left as it is.
            if (value == null)
                return;

            // Values already in the file are loaded first, so the write keeps them.
            GetSetting(name, typeof(string));
            // Adds or replaces the entry, then the whole dictionary is written out, not just this
            // setting.
            settings[name] = value;

            XmlTextWriter xtw = null;

            try
            {
                // Overwrites the file and writes UTF-8 without a byte-order mark.
                xtw = new XmlTextWriter(RecentSettingsFile, new UTF8Encoding())
                {
                    Formatting = Formatting.Indented
                };

                xtw.WriteStartElement("ProviderSettings");

                foreach (var s in settings.Keys)
                {
                    xtw.WriteStartElement("Setting");
                    xtw.WriteAttributeString("name", s);
                    // Formats with invariant culture, so 1.5 is written as "1.5" whatever the
                    // user's locale; the HTML encoding matches the HtmlDecode in GetSetting.
                    xtw.WriteString(HttpUtility.HtmlEncode(string.Format(CultureInfo.InvariantCulture, "{0}", settings[s])));
                    xtw.WriteEndElement();
                }
                xtw.WriteEndElement();
            }
            catch (SystemException)
            {
                // Ignore Files that cannot be saved
            }
            finally
            {
                // Closing flushes the writer; if an exception occurred partway, the file may hold
                // only part of the document.
                if (xtw != null)
                    xtw.Close();
            }
        }
    }
}
