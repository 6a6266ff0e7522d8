/*
 * Keeps user preferences for the explorer, among them author and email, editor font, date format,
 * query timeout and the geometry of the main window and of the VC window, and persists them as a
 * flat XML file with a fixed name inside the folder passed to the constructor. Every setting
 * starts from its field initializer; the constructor then calls Load, which overwrites whatever it
 * finds in the file, and Save writes each property back as one element under a single root. Size,
 * Location and VCSize are computed from the separate integer fields, so both forms stay in step.
 * Errors from the constructor's Load and from Save are swallowed.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;

namespace Belverel.SQLTools.Explorer
{
    public class ApplicationSettings
    {
        protected string _compareDiffTool = "Default";

        protected string _author;

        public string Author
        {
            get { return _author; }
            set { _author = value; }
        }
        protected string _email;
        protected string _fontFamily = "Courier New";
        protected int _fontSize = 10;
        /// <summary>
        /// Empty until the constructor combines the settings folder with the fixed file name; Load
        /// and Save both use it.
        /// </summary>
        protected string _fileName = String.Empty;
        protected string _dateTimeFormat = "yyyy-MM-dd HH:mm:ss";
        protected int _columnWidth = 120;
        protected string _visualStyle = "IDE2005";
        /// <summary>
        /// Maximized unless the file names another state; Load parses that name case-insensitively.
        /// </summary>
        protected FormWindowState _windowStyle = FormWindowState.Maximized;
        protected int _queryTimeout = 60;

        /// <summary>
        /// Defaults place the main window at (100, 50) with a 600 by 600 size; Location and Size
        /// read and write these four fields.
        /// </summary>
        protected int _left = 100;
        protected int _top = 50;
        protected int _width = 600;
        protected int _height = 600;

        /// <summary>
        /// Stored separately and exposed together through VCSize.
        /// </summary>
        protected int _vcwidth = 450;
        protected int _vcheight = 300;

        protected int _displayLevel = 1;
        /// <summary>
        /// Kept as an int rather than a bool, so Load accepts and Save writes any integer, with 1
        /// as the default.
        /// </summary>
        protected int _IntellisenseEnabled = 1;

        public string Email
        {
            get { return _email; }
            set { _email = value; }
        }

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

        public string VisualStyle
        {
            get { return _visualStyle; }
            set { _visualStyle = value; }
        }

        public FormWindowState FormWindowState
        {
            get { return _windowStyle; }
            set { _windowStyle = value; }
        }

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
            get
            {
                // Built afresh on each get from the two fields; setting it with a Size of 800 by
                // 500 stores VCWidth 800 and VCHeight 500.
                return new Size(VCWidth, VCHeight);
            }
            set
            {
                VCWidth = value.Width;
                VCHeight = value.Height;
            }
        }

        public Size Size
        {
            get
            {
                return new Size(Width, Height);
            }
            set
            {
                Width = value.Width;
                Height = value.Height;
            }
        }

        /// <summary>
        /// Maps X to Left and Y to Top, so setting Point(20, 30) gives Left 20 and Top 30.
        /// </summary>
        public Point Location
        {
            get
            {
                return new Point(Left, Top);
            }
            set
            {
                Left = value.X;
                Top = value.Y;
            }
        }

        public int QueryTimeout
        {
            get { return _queryTimeout; }
            set { _queryTimeout = value; }
        }

        public int DisplayObjectLevel
        {
            get { return _displayLevel; }
            set { _displayLevel = value; }
        }

        public int IntellisenseEnabled
        {
            get { return _IntellisenseEnabled; }
            set { _IntellisenseEnabled = value; }
        }

        public string EditorFontFamily
        {
            get { return _fontFamily; }
            set { _fontFamily = value; }
        }

        public int EditorFontSize
        {
            get { return _fontSize; }
            set { _fontSize = value; }
        }

        public string CompareDiffTool
        {
            get { return _compareDiffTool; }
            set { _compareDiffTool = value; }
        }

        public ApplicationSettings(string settingsPath)
        {
            // The file name is fixed, so every instance created for the same folder reads and
            // writes the same file.
            _fileName = Path.Combine(settingsPath, "{2BF0F4EA-1510-4143-82FB-968692943ECE}.xml");
            // Any exception from Load is caught here, so a malformed file never stops
            // construction; settings read before the failing element keep their loaded values. For
            // example, if Top holds "abc", elements handled before it in the file stay loaded
            // while Top and those after it keep their initializers.
            try
            {
                Load();
            }
            catch
            {
            }
        }

        public void Load()
        {
            // A missing file is not an error: Load just leaves every property as it is.
            if (File.Exists(_fileName))
            {
                // XmlResolver is set to null so the reader resolves no external resources such as
                // DTDs or entities while parsing the settings file.
                XmlReader reader = new XmlTextReader(_fileName) { XmlResolver = null };

                try
                {
                // Elements are matched by name at any depth and in any order, so the root
                // element's name is irrelevant and unknown names fall through the switch
                // untouched.
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        switch (reader.Name)
                        {
                            case "Email": Email = reader.ReadElementString(); break;
                            case "Author": Author = reader.ReadElementString(); break;
                            case "DateTimeFormat": DateTimeFormat = reader.ReadElementString(); break;
                            case "VisualStyle": VisualStyle = reader.ReadElementString(); break;
                            // A non-numeric value throws FormatException; the reader is still
                            // closed and the constructor keeps the defaults.
                            case "ColumnWidth": ColumnWidth = Convert.ToInt32(reader.ReadElementString()); break;
                            case "FormWindowState":
                            {
                                // The third argument makes the parse case-insensitive; a name that
                                // matches no FormWindowState member throws ArgumentException,
                                // which the constructor's catch absorbs.
                                FormWindowState = (FormWindowState) Enum.Parse(typeof (FormWindowState), reader.ReadElementString(), true);
                                break;
                            }
                            case "Top": Top = Convert.ToInt32(reader.ReadElementString()); break;
                            case "Left": Left = Convert.ToInt32(reader.ReadElementString()); break;
                            case "Width": Width = Convert.ToInt32(reader.ReadElementString()); break;
                            case "Height": Height = Convert.ToInt32(reader.ReadElementString()); break;
                            case "VCWidth": VCWidth = Convert.ToInt32(reader.ReadElementString()); break;
                            case "VCHeight": VCHeight = Convert.ToInt32(reader.ReadElementString()); break;
                            case "QueryTimeout": QueryTimeout = Convert.ToInt32(reader.ReadElementString()); break;
                            case "DisplayObjectLevel": DisplayObjectLevel = Convert.ToInt32(reader.ReadElementString()); break;
                            case "IntellisenseEnabled": IntellisenseEnabled = Convert.ToInt32(reader.ReadElementString()); break;
                            case "EditorFontFamily": EditorFontFamily = reader.ReadElementString(); break;
                            case "EditorFontSize": EditorFontSize = Convert.ToInt32(reader.ReadElementString()); break;
                            case "CompareDiffTool": CompareDiffTool = reader.ReadElementString(); break;
                        }
                    }
                }
                }
                finally
                {
                    // The finally closes the reader even when a conversion throws, releasing the
                    // file before the exception leaves Load.
                    reader.Close();
                }
            }
        }

        public void Save()
        {
            XmlTextWriter writer = null;

            try
            {
                // The XmlTextWriter creates or overwrites the file, and the parameterless
                // UTF8Encoding emits no byte order mark.
                writer = new XmlTextWriter(_fileName, new UTF8Encoding());
                writer.Formatting = Formatting.Indented;

                writer.WriteStartElement("ApplicaitonSettings");

                //==============================================================
                writer.WriteElementString("Author", Author);
                writer.WriteElementString("Email", Email);
                writer.WriteElementString("DateTimeFormat", DateTimeFormat);
                writer.WriteElementString("ColumnWidth", ColumnWidth.ToString());
                writer.WriteElementString("VisualStyle", VisualStyle);
                writer.WriteElementString("FormWindowState", FormWindowState.ToString());

                // Element order here does not have to match Load, which dispatches on each
                // element's name.
                writer.WriteElementString("Top", Top.ToString());
                writer.WriteElementString("Left", Left.ToString());
                writer.WriteElementString("Width", Width.ToString());
                writer.WriteElementString("VCHeight", VCHeight.ToString());
                writer.WriteElementString("VCWidth", VCWidth.ToString());
                writer.WriteElementString("Height", Height.ToString());
                writer.WriteElementString("QueryTimeout", QueryTimeout.ToString());

                writer.WriteElementString("DisplayObjectLevel", DisplayObjectLevel.ToString());
                writer.WriteElementString("IntellisenseEnabled", IntellisenseEnabled.ToString());

                writer.WriteElementString("EditorFontFamily", EditorFontFamily.ToString());
                writer.WriteElementString("EditorFontSize", EditorFontSize.ToString());

                writer.WriteElementString("CompareDiffTool", CompareDiffTool.ToString());

                writer.WriteEndElement();
                //==============================================================
            }
            catch
            {
            }
            finally
            {
                // writer stays null if its constructor threw, hence the check; every earlier
                // exception was already swallowed by the empty catch, so Save returns normally
                // even when the file could not be written.
                if (writer != null)
                    writer.Close();
            }
        }
    }
}
