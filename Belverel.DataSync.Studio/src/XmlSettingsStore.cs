/*
 * Key-value settings backed by an XML file. The file is read into a case-insensitive dictionary on
 * lookup whenever that dictionary is empty, and values are converted according to the requested
 * type's name. Every SetValue rewrites the whole file from the dictionary. Read and write errors
 * derived from SystemException are swallowed.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Globalization;
using System.Web;
using System.IO;
using System.Text;

internal sealed class XmlSettingsStore
{
    private string filePath;
    /// <summary>
    /// Keys are compared ignoring case, so "Key" and "key" are the same setting.
    /// </summary>
    private readonly Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

    public XmlSettingsStore(string path)
    {
        this.SetFilePath(path);
    }

    private string GetFilePath()
    {
        return this.filePath;
    }

    private void SetFilePath(string path)
    {
        this.filePath = path;
    }

    public object GetValue(string key, Type type)
    {
        // The file is loaded only while the cache is empty. A missing, empty or unreadable file is
        // therefore tried again on each call, and a read that fails part way keeps the entries
        // added before the error.
        if (File.Exists(this.GetFilePath()) && this.values.Count == 0)
        {
            XmlReader reader = null;
            try
            {
                reader = new XmlTextReader(this.GetFilePath()) { DtdProcessing = DtdProcessing.Prohibit };
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element && reader.Name == StringLookup.o(-85499982))
                    {
                        // The key is the element's first attribute. A repeated key, ignoring case,
                        // makes Add throw ArgumentException, a SystemException, which ends loading
                        // silently.
                        this.values.Add(reader.GetAttribute(0), HttpUtility.HtmlDecode(reader.ReadElementString()));
                    }
                }
            }
            catch (SystemException)
            {
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
        }
        if (this.values.ContainsKey(key))
        {
            // Matches on the lowercased short type name, so typeof(Int32) gives int32. Convert
            // throws on text that does not parse, and nothing catches it here.
            string typeName = type.Name.ToLowerInvariant();
            if (typeName == StringLookup.o(-85461647) || typeName == StringLookup.o(-85461691))
            {
                return Convert.ToInt32(this.values[key], CultureInfo.InvariantCulture);
            }
            if (typeName == StringLookup.o(-85461635))
            {
                return Convert.ToInt64(this.values[key], CultureInfo.InvariantCulture);
            }
            if (typeName == StringLookup.o(-85500032) || typeName == StringLookup.o(-85500010))
            {
                return Convert.ToBoolean(this.values[key], CultureInfo.InvariantCulture);
            }
            // Other types get the stored value only when it is a string. A non-string value set
            // through SetValue comes back as null.
            return this.values[key] as string;
        }
        return null;
    }

    public void SetValue(string key, object value)
    {
        if (value == null)
        {
            return;
        }
        // Values already in the file are loaded first, so the rewrite keeps them.
        this.GetValue(key, typeof(object));
        this.values[key] = value;
        XmlTextWriter writer = null;
        try
        {
            // The file is rebuilt from the full dictionary each time. UTF8Encoding created without
            // arguments writes no byte-order mark.
            writer = new XmlTextWriter(this.GetFilePath(), new UTF8Encoding());
            writer.Formatting = Formatting.Indented;
            writer.WriteStartElement(StringLookup.o(-85500821));
            foreach (string name in this.values.Keys)
            {
                writer.WriteStartElement(StringLookup.o(-85499982));
                writer.WriteAttributeString(StringLookup.o(-85470144), name);
                // Each value is formatted with the invariant culture and HTML-encoded, which
                // matches the HtmlDecode used on load.
                writer.WriteString(HttpUtility.HtmlEncode(string.Format(CultureInfo.InvariantCulture, StringLookup.o(-85473825), this.values[name])));
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
            return;
        }
        catch (SystemException)
        {
            // If writing fails, the new value exists only in memory, and later GetValue calls
            // still return it.
            return;
        }
        finally
        {
            if (writer != null)
            {
                writer.Close();
            }
        }
    }
}
