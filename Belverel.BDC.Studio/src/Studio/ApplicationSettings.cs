/*
 * Holds the studio's window geometry, the last SQL server used and display preferences, and
 * persists them as a small XML file whose path comes from Global.Instance.AppSettingsFileName.
 * Construction starts from built-in defaults and then calls Load, so any value missing from the
 * file keeps its default. Size, Location and VCSize are composed views over separate integer
 * properties, and Save writes only those integers, one element each. Load matches elements by
 * name, so the order Save writes them in does not matter.
 */
using System;
using System.Text;
using System.IO;
using System.Xml;
using System.Drawing;
using System.Windows.Forms;

namespace Belverel.BDC.Studio
{
    internal class ApplicationSettings
    {
        public string DateTimeFormat
        {
            get { return _dateTimeFormat; }
            set { _dateTimeFormat = value; }
        }

        public int ColumnWidth
        {
            get { return _columnWidth; }
            set { _columnWidth = value; }
        }

        /// <summary>
        /// Used when there is no settings file or it has no FormWindowState element.
        /// </summary>
        private FormWindowState _windowStyle = FormWindowState.Maximized;

        public FormWindowState FormWindowState
        {
            get { return _windowStyle; }
            set { _windowStyle = value; }
        }

        /// <summary>
        /// Default geometry until Load finds stored values: a 600 by 600 window at Left 100, Top
        /// 50.
        /// </summary>
        private int _left = 100;
        private int _top = 50;
        private int _width = 600;
        private int _height = 600;

        public int Top
        {
            get { return _top; }
            set { _top = value; }
        }

        public int Left
        {
            get { return _left; }
            set { _left = value; }
        }

        public int Width
        {
            get { return _width; }
            set { _width = value; }
        }

        public int Height
        {
            get { return _height; }
            set { _height = value; }
        }

        /// <summary>
        /// Defaults behind VCSize, 450 wide by 300 high.
        /// </summary>
        private int _vcwidth = 450;
        private int _vcheight = 300;

        public int VCWidth
        {
            get { return _vcwidth; }
            set { _vcwidth = value; }
        }

        public int VCHeight
        {
            get { return _vcheight; }
            set { _vcheight = value; }
        }

        public Size VCSize
        {
            get { return new Size(VCWidth, VCHeight); }
            set
            {
                VCWidth = value.Width;
                VCHeight = value.Height;
            }
        }

        /// <summary>
        /// Stored and reloaded as a plain integer; nothing in this class interprets it.
        /// </summary>
        private int _checkVersion = 0;

        public int CheckVersion
        {
            get { return _checkVersion; }
            set { _checkVersion = value; }
        }

        public Size Size
        {
            get { return new Size(Width, Height); }
            set
            {
                Width = value.Width;
                Height = value.Height;
            }
        }

        /// <summary>
        /// X maps to Left and Y to Top, so setting Location to (10, 20) stores Left 10 and Top 20.
        /// </summary>
        public Point Location
        {
            get { return new Point(Left, Top); }
            set
            {
                Left = value.X;
                Top = value.Y;
            }
        }

        public string LastSQLServer { get; set; }

        #region Load & Save

        /// <summary>
        /// Any exception from Load is swallowed. A malformed file therefore leaves the values read
        /// before the failure, with defaults for the rest, and the object is still usable.
        /// </summary>
        public ApplicationSettings()
        {
            try
            {
                Load();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Field initialisers run before the constructor body, so these defaults are in place
        /// before Load runs, even though they are declared after the constructor.
        /// </summary>
        private int _columnWidth = 120;
        private string _dateTimeFormat = "yyyy-MM-dd HH:mm:ss";

        /// <summary>
        /// Returns quietly when the file does not exist. Unknown element names and the root's name
        /// are ignored. When Load is called directly rather than from the constructor, parse errors
        /// such as a non-numeric Width reach the caller.
        /// </summary>
        public void Load()
        {
            if (!File.Exists(Global.Instance.AppSettingsFileName))
            {
                return;
            }

            XmlReader XmlDoc = new XmlTextReader(Global.Instance.AppSettingsFileName) { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };

            try
            {
            // Each known element is handled wherever it appears in the document; if a name
            // repeats, the last value wins.
            while (XmlDoc.Read())
            {
                if (XmlDoc.NodeType != XmlNodeType.Element)
                    continue;

                switch (XmlDoc.Name)
                {
                    case "DateTimeFormat":
                        DateTimeFormat = XmlDoc.ReadElementString();
                        break;
                    case "ColumnWidth":
                        ColumnWidth = Convert.ToInt32(XmlDoc.ReadElementString());
                        break;
                    case "LastSQLServer":
                        LastSQLServer = XmlDoc.ReadElementString();
                        break;
                    case "FormWindowState":
                        // Parsing ignores case, so both maximized and Maximized load.
                        FormWindowState = (FormWindowState)Enum.Parse(typeof(FormWindowState), XmlDoc.ReadElementString(), true);
                        break;
                    case "Top":
                        Top = Convert.ToInt32(XmlDoc.ReadElementString());
                        break;
                    case "Left":
                        Left = Convert.ToInt32(XmlDoc.ReadElementString());
                        break;
                    case "Width":
                        Width = Convert.ToInt32(XmlDoc.ReadElementString());
                        break;
                    case "Height":
                        Height = Convert.ToInt32(XmlDoc.ReadElementString());
                        break;
                    case "VCWidth":
                        VCWidth = Convert.ToInt32(XmlDoc.ReadElementString());
                        break;
                    case "VCHeight":
                        VCHeight = Convert.ToInt32(XmlDoc.ReadElementString());
                        break;
                    case "CheckVersion":
                        CheckVersion = Convert.ToInt32(XmlDoc.ReadElementString());
                        break;
                }
            }
            }
            finally
            {
                // The file is closed even when a value fails to parse.
                XmlDoc.Close();
            }
        }
        
        /// <summary>
        /// Overwrites the settings file with the current values in UTF-8. Any failure is swallowed,
        /// so the caller cannot tell whether the save happened.
        /// </summary>
        public void Save()
        {
            XmlTextWriter XmlWrite = null;

            try
            {
                XmlWrite = new XmlTextWriter(Global.Instance.AppSettingsFileName, new UTF8Encoding());
                XmlWrite.Formatting = Formatting.Indented;
                // Load reads only the child elements, so the root's name is never checked on the
                // way back in.
                XmlWrite.WriteStartElement("ApplicaitonSettings");
                XmlWrite.WriteElementString("LastSQLServer", LastSQLServer);
                XmlWrite.WriteElementString("FormWindowState", FormWindowState.ToString());
                XmlWrite.WriteElementString("Top", Top.ToString());
                XmlWrite.WriteElementString("Left", Left.ToString());
                XmlWrite.WriteElementString("Width", Width.ToString());
                XmlWrite.WriteElementString("VCHeight", VCHeight.ToString());
                XmlWrite.WriteElementString("VCWidth", VCWidth.ToString());
                XmlWrite.WriteElementString("Height", Height.ToString());
                XmlWrite.WriteElementString("CheckVersion", CheckVersion.ToString());
                XmlWrite.WriteElementString("ColumnWidth", ColumnWidth.ToString());
                XmlWrite.WriteElementString("DateTimeFormat", DateTimeFormat);
                XmlWrite.WriteEndElement();
            }
            catch
            {
            }
            finally
            {
                // XmlWrite is still null if creating the file threw, hence the check before
                // closing.
                if (XmlWrite != null)
                    XmlWrite.Close();
            }
        }

        #endregion
    }
}
