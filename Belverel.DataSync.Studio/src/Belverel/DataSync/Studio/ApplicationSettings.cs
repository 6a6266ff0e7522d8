using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using ActiproSoftware.UIStudio.Bar;
using ActiproSoftware.UIStudio.Dock;
using ActiproSoftware.UIStudio.TabStrip;

namespace Belverel.DataSync.Studio
{
    /// <summary>
    /// Per-user settings of the Studio (window placement, grid formats, favourite providers),
    /// kept in Global.AppSettingsFileName and the renderers the windows draw with.
    /// </summary>
    internal class ApplicationSettings
    {
        public int ColumnWidth { get; set; } = 150;
        public string DateFormat { get; set; } = "yyyy-MM-dd";
        public string DateTimeFormat { get; set; } = "yyyy-MM-dd HH:mm:ss";
        public string DateTimeOffsetFormat { get; set; } = "yyyy-MM-dd HH:mm:ss zzz";
        public FormWindowState FormWindowState { get; set; } = FormWindowState.Normal;
        public Size Size { get; set; } = new Size(1024, 768);
        public Point Location { get; set; }
        // Help pages: settings (Settings.xml), by default this machine, so nothing calls an outside host.
        public string HelpUrl { get; set; } = "http://127.0.0.1/datasync/help";
        public string SupportUrl { get; set; } = "http://127.0.0.1/datasync/support";
        public string UpdatesUrl { get; set; } = "http://127.0.0.1/datasync/updates";
        // The data connector download list (the code named an outside host).
        public string ConnectorListUrl { get; set; } = "http://127.0.0.1/datasync-connector-list.txt";
        public Dictionary<string, string> Favorites { get; } = new Dictionary<string, string>();

        public ApplicationSettings()
        {
            Load(Global.Instance.AppSettingsFileName);
        }

        private void Load(string fileName)
        {
            if (!File.Exists(fileName))
                return;

            try
            {
                var doc = new XmlDocument();
                doc.Load(fileName);
                var root = doc.DocumentElement;
                ColumnWidth = int.Parse(Get(root, "ColumnWidth", ColumnWidth.ToString()));
                DateFormat = Get(root, "DateFormat", DateFormat);
                DateTimeFormat = Get(root, "DateTimeFormat", DateTimeFormat);
                DateTimeOffsetFormat = Get(root, "DateTimeOffsetFormat", DateTimeOffsetFormat);
                HelpUrl = Get(root, "HelpUrl", HelpUrl);
                SupportUrl = Get(root, "SupportUrl", SupportUrl);
                UpdatesUrl = Get(root, "UpdatesUrl", UpdatesUrl);
                ConnectorListUrl = Get(root, "ConnectorListUrl", ConnectorListUrl);
                FormWindowState = (FormWindowState)Enum.Parse(typeof(FormWindowState), Get(root, "FormWindowState", FormWindowState.ToString()));
                Size = new Size(int.Parse(Get(root, "Width", Size.Width.ToString())), int.Parse(Get(root, "Height", Size.Height.ToString())));
                Location = new Point(int.Parse(Get(root, "Left", "0")), int.Parse(Get(root, "Top", "0")));
                foreach (XmlElement f in root.SelectNodes("Favorites/Favorite"))
                {
                    Favorites[f.InnerText] = f.InnerText;
                }
            }
            catch (Exception ex) when (ex is XmlException || ex is FormatException || ex is ArgumentException || ex is IOException)
            {
                // A damaged settings file is ignored and replaced at the next Save.
            }
        }

        private static string Get(XmlElement root, string name, string defaultValue)
        {
            var node = root.SelectSingleNode(name);
            return node != null ? node.InnerText : defaultValue;
        }

        public void Save()
        {
            var doc = new XmlDocument();
            var root = doc.AppendChild(doc.CreateElement("Settings"));
            void Add(string name, string value) => root.AppendChild(doc.CreateElement(name)).InnerText = value;
            Add("ColumnWidth", ColumnWidth.ToString());
            Add("DateFormat", DateFormat);
            Add("DateTimeFormat", DateTimeFormat);
            Add("DateTimeOffsetFormat", DateTimeOffsetFormat);
            Add("HelpUrl", HelpUrl);
            Add("SupportUrl", SupportUrl);
            Add("UpdatesUrl", UpdatesUrl);
            Add("ConnectorListUrl", ConnectorListUrl);
            Add("FormWindowState", FormWindowState.ToString());
            Add("Width", Size.Width.ToString());
            Add("Height", Size.Height.ToString());
            Add("Left", Location.X.ToString());
            Add("Top", Location.Y.ToString());
            var favorites = root.AppendChild(doc.CreateElement("Favorites"));
            foreach (var key in Favorites.Keys)
            {
                favorites.AppendChild(doc.CreateElement("Favorite")).InnerText = key;
            }

            Directory.CreateDirectory(Path.GetDirectoryName(Global.Instance.AppSettingsFileName));
            doc.Save(Global.Instance.AppSettingsFileName);
        }

        public BarRenderer GetBarRenderer() => new MetroDefaultBarRenderer();

        public DockRenderer GetDockRenderer() => new MetroDefaultDockRenderer();

        public TabStripRenderer GetTabStripRenderer() => new MetroDefaultDocumentWindowTabStripRenderer();

        public StatusBarRenderer GetStatusBarRenderer() => new MetroLightStatusBarRenderer();
    }
}
