/*
 * Holds the main window's state, position and sizes, the tab strip height, the theme and names,
 * and a list of trusted URI authorities. The constructor sets defaults and then overlays them from
 * an XML file. SaveLayout writes that same file, and LoadLayout reads it back in any element
 * order. The renderer factories return new instances on each call.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using ActiproSoftware.UI.WinForms.Controls.Docking;

internal sealed class WindowLayoutSettings
{
    /// <summary>
    /// Defaults are set first so that a missing file, or any element absent from it, leaves these
    /// values in place. LoadLayout must stay last.
    /// </summary>
    public WindowLayoutSettings()
    {
        WindowState = FormWindowState.Maximized;
        Left = 100;
        Top = 50;
        RestoredWidth = 600;
        RestoredHeight = 600;
        Width = 450;
        Height = 300;
        TabStripHeight = 120;
        PrimaryName = StringLookup.o(-85470418);
        SecondaryName = StringLookup.o(-85470407);
        ThemeName = StringLookup.o(-85459248);
        LoadLayout();
    }

    public string PrimaryName { get; set; }

    public string SecondaryName { get; set; }

    public string ThemeName { get; set; }

    public int TabStripHeight { get; set; }

    public FormWindowState WindowState { get; set; }

    public int Top { get; set; }

    public int Left { get; set; }

    public int RestoredWidth { get; set; }

    public int RestoredHeight { get; set; }

    public int Width { get; set; }

    public int Height { get; set; }

    /// <summary>
    /// Holds only scheme, user info, host and port strings. Each LoadLayout call appends to it, so
    /// repeated loads add duplicates, which SaveLayout filters out.
    /// </summary>
    public List<string> TrustedAuthorities { get; set; } = new List<string>();

    /// <summary>
    /// Packs Width and Height into a Size; the setter splits it back, and RestoredSize and Location
    /// work the same way.
    /// </summary>
    public Size WindowSize
    {
        get { return new Size(Width, Height); }
        set
        {
            Width = value.Width;
            Height = value.Height;
        }
    }

    public Size RestoredSize
    {
        get { return new Size(RestoredWidth, RestoredHeight); }
        set
        {
            RestoredWidth = value.Width;
            RestoredHeight = value.Height;
        }
    }

    public Point Location
    {
        get { return new Point(Left, Top); }
        set
        {
            Left = value.X;
            Top = value.Y;
        }
    }

    /// <summary>
    /// Both menu and toolbar get a new StatusStripRenderer on every call.
    /// </summary>
    public ToolStripRenderer CreateMainMenuRenderer()
    {
        return new StatusStripRenderer();
    }

    public ToolStripRenderer CreateToolbarRenderer()
    {
        return new StatusStripRenderer();
    }

    public IDocumentWindowTabStripRenderer CreateDocumentTabRenderer(Form form)
    {
        return new DpiAwareTabStrip(form);
    }

    public IDocumentWindowTabStripRenderer CreateDocumentTabRendererForDpi(int dpi)
    {
        return new DpiAwareTabStrip(dpi);
    }

    public IDockRenderer CreateDockRenderer(Form form)
    {
        return new DpiAwareDockTheme(form);
    }

    /// <summary>
    /// Returns with no change when the file does not exist. Elements are matched by name at any
    /// depth, unknown ones are skipped, and a repeated element's last value wins. IOException and
    /// XmlException are swallowed, keeping the values read so far. Parse failures such as
    /// FormatException are not caught and leave this method.
    /// </summary>
    public void LoadLayout()
    {
        if (!File.Exists(AppContext.o().E()))
        {
            return;
        }

        XmlTextReader reader = null;
        try
        {
            reader = new XmlTextReader(AppContext.o().E());
            // External resources such as DTDs are not resolved while reading.
            reader.XmlResolver = null;

            while (reader.Read())
            {
                if (reader.NodeType != XmlNodeType.Element)
                {
                    continue;
                }

                string name = reader.Name;

                if (name == StringLookup.o(-85470433))
                {
                    ThemeName = reader.ReadElementString();
                }
                else if (name == StringLookup.o(-85470230))
                {
                    // Converts the element text with Convert.ToInt32, so non-numeric text throws
                    // FormatException.
                    TabStripHeight = Convert.ToInt32(reader.ReadElementString());
                }
                else if (name == StringLookup.o(-85470220))
                {
                    // Parsing ignores case, so "maximized" yields Maximized, and numeric strings
                    // are accepted too.
                    WindowState = (FormWindowState)Enum.Parse(typeof(FormWindowState), reader.ReadElementString(), true);
                }
                else if (name == StringLookup.o(-85470270))
                {
                    Top = Convert.ToInt32(reader.ReadElementString());
                }
                else if (name == StringLookup.o(-85470252))
                {
                    Left = Convert.ToInt32(reader.ReadElementString());
                }
                else if (name == StringLookup.o(-85470295))
                {
                    RestoredWidth = Convert.ToInt32(reader.ReadElementString());
                }
                else if (name == StringLookup.o(-85470275))
                {
                    RestoredHeight = Convert.ToInt32(reader.ReadElementString());
                }
                else if (name == StringLookup.o(-85470288))
                {
                    Width = Convert.ToInt32(reader.ReadElementString());
                }
                else if (name == StringLookup.o(-85470330))
                {
                    Height = Convert.ToInt32(reader.ReadElementString());
                }
                else if (name == StringLookup.o(-85470313))
                {
                    // Only absolute URIs are kept. GetLeftPart(Authority) drops the path, query
                    // and fragment, and relative or invalid text is skipped.
                    Uri uri;
                    if (Uri.TryCreate(reader.ReadElementString(), UriKind.Absolute, out uri))
                    {
                        TrustedAuthorities.Add(uri.GetLeftPart(UriPartial.Authority));
                    }
                }
            }

            reader.Close();
        }
        catch (IOException)
        {
        }
        catch (XmlException)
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

    /// <summary>
    /// Overwrites the file with one root element holding every setting. Trusted authorities sit
    /// inside a wrapper element, which the loader passes over because it matches names at any
    /// depth. Any SystemException is swallowed, and the writer is closed in finally.
    /// </summary>
    public void SaveLayout()
    {
        XmlTextWriter writer = null;
        try
        {
            // The parameterless UTF8Encoding writes no byte order mark.
            writer = new XmlTextWriter(AppContext.o().E(), new UTF8Encoding());
            writer.Formatting = Formatting.Indented;

            writer.WriteStartElement(StringLookup.o(-85471132));
            // The enum is written as its name, which Enum.Parse reads back. The numbers are
            // written as text for Convert.ToInt32.
            writer.WriteElementString(StringLookup.o(-85470220), WindowState.ToString());
            writer.WriteElementString(StringLookup.o(-85470270), Top.ToString());
            writer.WriteElementString(StringLookup.o(-85470252), Left.ToString());
            writer.WriteElementString(StringLookup.o(-85470295), RestoredWidth.ToString());
            writer.WriteElementString(StringLookup.o(-85470330), Height.ToString());
            writer.WriteElementString(StringLookup.o(-85470288), Width.ToString());
            writer.WriteElementString(StringLookup.o(-85470275), RestoredHeight.ToString());
            writer.WriteElementString(StringLookup.o(-85470230), TabStripHeight.ToString());
            writer.WriteElementString(StringLookup.o(-85470433), ThemeName);

            writer.WriteStartElement(StringLookup.o(-85471154));
            // Distinct compares ordinally, so entries that differ only in case are both written.
            foreach (string authority in TrustedAuthorities.Distinct())
            {
                writer.WriteElementString(StringLookup.o(-85470313), authority);
            }
            writer.WriteEndElement();

            // Closes the root. Close in finally then flushes the output to the file.
            writer.WriteEndElement();
        }
        catch (SystemException)
        {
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
