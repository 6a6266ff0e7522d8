/*
 * Holds the main window's state, position and size plus SMTP connection settings and a logging
 * flag, and persists them as two small XML files. The constructor fills every field with a default
 * and then calls LoadSettings. LoadSettings reads window values from the user-settings path and
 * SMTP values from the path GetLicenseFilePath returns. An element absent from a file leaves its
 * default in place. SaveSettings writes both files back using the element names the loaders match,
 * so values round-trip. Changes made through the setters reach disk only when a caller invokes
 * SaveSettings.
 */
using System;
using System.Drawing;
using System.IO;
using System.Xml;
using Belverel.DataSync.Run;
using Belverel.DataSync.Run.Interfaces;

/// <summary>
/// ApplicationSettings
/// </summary>
public sealed class ApplicationSettings2 : IApplicationSettings
{
    #region Private Variables

    /// <summary>
    /// SmtpUseSSL
    /// </summary>
    private bool _smtpUseSSL;

    /// <summary>
    /// MainWindowWindowState
    /// </summary>
    private System.Windows.Forms.FormWindowState _mainWindowWindowState;

    /// <summary>
    /// MainwindowTop
    /// </summary>
    private int _mainwindowTop;

    /// <summary>
    /// MainwindowLeft
    /// </summary>
    private int _mainwindowLeft;

    /// <summary>
    /// MainwindowHeight
    /// </summary>
    private int _mainwindowHeight;

    /// <summary>
    /// MainwindowWidth
    /// </summary>
    private int _mainwindowWidth;

    /// <summary>
    /// LogToSolution
    /// </summary>
    private bool _logToSolution;

    //SMPT Settings

    /// <summary>
    /// The _smtp server
    /// </summary>
    private string _smtpServer;

    /// <summary>
    /// The _smtp username
    /// </summary>
    private string _smtpUsername;

    /// <summary>
    /// The _smtp password
    /// </summary>
    private string _smtpPassword;

    /// <summary>
    /// The _smtp port
    /// </summary>
    private int _smtpPort;

    #endregion

    #region Constructor, Destructor

    /// <summary>
    /// ApplicationSettings
    /// </summary>
    public ApplicationSettings2()
    {
        // Defaults are set before LoadSettings so that a missing file or element keeps them: a
        // normal window 600 by 600 at left 100, top 50, SMTP on localhost port 25 without SSL, and
        // logging on. Username and password get no default and stay null unless the file supplies
        // them.
        SetWindowState(System.Windows.Forms.FormWindowState.Normal);
        SetWindowX(100);
        SetWindowY(50);
        SetWindowWidth(600);
        SetWindowHeight(600);
        SetSmtpServer("localhost");
        SetSmtpPort(25);
        SetSmtpUseSsl(false);
        SetLogToSolution(true);

        // Loading runs last, so any value found on disk overwrites the default just assigned
        // above.
        LoadSettings();
    }
    #endregion 

    #region Public Methods

    /// <summary>
    /// MainWindowWindowState
    /// </summary>
    /// <returns></returns>
    public System.Windows.Forms.FormWindowState GetWindowState()
    {
        return _mainWindowWindowState;
    }
	
	/// <summary>
	/// MainWindowWindowState
	/// </summary>
	/// <param name="value"></param>
    public void SetWindowState(System.Windows.Forms.FormWindowState value)
    {
        _mainWindowWindowState = value;
    }

    /// <summary>
    /// MainwindowTop
    /// </summary>
    /// <returns></returns>
    public int GetWindowY()
    {
        return _mainwindowTop;
    }
	
	/// <summary>
	/// MainwindowTop
	/// </summary>
	/// <param name="value"></param>
    public void SetWindowY(int value)
    {
        // Y is stored as the window's top edge and X, below, as its left edge; the file elements
        // SO_MainwindowTop and SO_MainwindowLeft follow that same pairing.
        _mainwindowTop = value;
    }

    /// <summary>
    /// MainwindowLeft
    /// </summary>
    /// <returns></returns>
    public int GetWindowX()
    {
        return _mainwindowLeft;
    }
	
	/// <summary>
	/// MainwindowLeft
	/// </summary>
	/// <param name="value"></param>
    public void SetWindowX(int value)
    {
        _mainwindowLeft = value;
    }

    /// <summary>
    /// MainwindowWidth
    /// </summary>
    /// <returns></returns>
    public int GetWindowWidth()
    {
        return _mainwindowWidth;
    }
	
	/// <summary>
	/// MainwindowWidth
	/// </summary>
	/// <param name="value"></param>
    public void SetWindowWidth(int value)
    {
        _mainwindowWidth = value;
    }

    /// <summary>
    /// MainwindowHeight
    /// </summary>
    /// <returns></returns>
    public int GetWindowHeight()
    {
        return _mainwindowHeight;
    }
	
	/// <summary>
	/// MainwindowHeight
	/// </summary>
	/// <param name="value"></param>
    public void SetWindowHeight(int value)
    {
        _mainwindowHeight = value;
    }

    /// <summary>
    /// SMTPServer
    /// </summary>
    /// <returns></returns>
    public string SMTPServer
    {
        get { return _smtpServer; }
    }

    /// <summary>
    /// SMTPServer
    /// </summary>
    /// <param name="value"></param>
    public void SetSmtpServer(string value)
    {
        _smtpServer = value;
    }

    /// <summary>
    /// SMTPUsername
    /// </summary>
    /// <returns></returns>
    public string SMTPUsername
    {
        get { return _smtpUsername; }
    }

    /// <summary>
    /// SMTPUsername
    /// </summary>
    /// <param name="value"></param>
    public void SetSmtpUsername(string value)
    {
        _smtpUsername = value;
    }

    /// <summary>
    /// SMTPPassword
    /// </summary>
    /// <returns></returns>
    public string SMTPPassword
    {
        get { return _smtpPassword; }
    }

    /// <summary>
    /// SMTPPassword
    /// </summary>
    /// <param name="value"></param>
    public void SetSmtpPassword(string value)
    {
        _smtpPassword = value;
    }

    /// <summary>
    /// SMTPUseSSL
    /// </summary>
    /// <returns></returns>
    public bool SMTPUseSSL
    {
        get { return _smtpUseSSL; }
    }

    /// <summary>
    /// SMTPUseSSL
    /// </summary>
    /// <param name="value"></param>
    public void SetSmtpUseSsl(bool value)
    {
        _smtpUseSSL = value;
    }

    /// <summary>
    /// SMTPPort
    /// </summary>
    /// <returns></returns>
    public int SMTPPort
    {
        get { return _smtpPort; }
    }

    /// <summary>
    /// SMTPPort
    /// </summary>
    /// <param name="value"></param>
    public void SetSmtpPort(int value)
    {
        _smtpPort = value;
    }

    /// <summary>
    /// LogToSolution
    /// </summary>
    /// <returns></returns>
    public bool LogToSolution()
    {
        return _logToSolution;
    }

    /// <summary>
    /// LogToSolution
    /// </summary>
    /// <param name="value"></param>
    public void SetLogToSolution(bool value)
    {
        _logToSolution = value;
    }
    #endregion

    /// <summary>
    /// Gets the size.
    /// </summary>
    /// <returns>System.Drawing.Size.</returns>
    public Size GetWindowSize()
    {
        // Combines the two stored dimensions; for example width 800 and height 600 give Size(800,
        // 600).
        return new Size(this.GetWindowWidth(), this.GetWindowHeight());
    }

    /// <summary>
    /// Sets the size.
    /// </summary>
    /// <param name="size"></param>
    public void SetWindowSize(Size size)
    {
        this.SetWindowWidth(size.Width);
        this.SetWindowHeight(size.Height);
    }

    /// <summary>
    /// Gets the window location.
    /// </summary>
    /// <returns>System.Drawing.Point.</returns>
    public Point GetWindowLocation()
    {
        // Builds the point from the left edge as X and the top edge as Y, so the constructor
        // defaults give Point(100, 50).
        return new Point(this.GetWindowX(), this.GetWindowY());
    }

    /// <summary>
    /// Sets the window location.
    /// </summary>
    /// <param name="location">The location.</param>
    public void SetWindowLocation(Point location)
    {
        this.SetWindowX(location.X);
        this.SetWindowY(location.Y);
    }

    #region Private Methods

    /// <summary>
    /// Load
    /// </summary>
    public void LoadSettings()
    {
        // Window values load before SMTP values, and each reader is wrapped in its own
        // RetryAction.Retry call typed on IOException, so the two files are handled independently.
        RetryAction.Retry<IOException>(LoadSystemConfiguration);
        RetryAction.Retry<IOException>(LoadSmtpConfiguration);
    }

    /// <summary>
    /// Save
    /// </summary>
    public void SaveSettings()
    {
        // Mirrors LoadSettings: the window file is written first, then the SMTP file, each through
        // its own RetryAction.Retry call.
        RetryAction.Retry<IOException>(SaveSystemConfiguration);
        RetryAction.Retry<IOException>(SaveSmtpConfiguration);
    }

    /// <summary>
    /// Load
    /// </summary>
    private void LoadSystemConfiguration()
    {
		// When the user-settings file does not exist nothing is read and every window value keeps
		// its current value.
		if (File.Exists(AppEnvironment.Current().GetUserSettingsPath()))
		{
			// Setting XmlResolver to null stops the reader from resolving external DTDs or
			// entities the file may reference.
			System.Xml.XmlTextReader xmlReader = new System.Xml.XmlTextReader(AppEnvironment.Current().GetUserSettingsPath()) { XmlResolver = null };
            // Walks the nodes in document order; the root element's name is never checked, only
            // the element names matched in the switch below.
            while (xmlReader.Read())
            {
				if (xmlReader.NodeType == System.Xml.XmlNodeType.Element)
				{
                    switch (xmlReader.Name)
					{
                        case "SO_MainWindowWindowState":
                                // Enum.Parse with ignoreCase true accepts the name ToString wrote,
                                // such as Maximized, in any letter case, and also a numeric value;
                                // text that is neither throws ArgumentException.
                                SetWindowState((System.Windows.Forms.FormWindowState)Enum.Parse(typeof(System.Windows.Forms.FormWindowState), xmlReader.ReadElementString(), true));
                                break;
                        case "SO_MainwindowTop":
                                // Convert.ToInt32 reads text like -8 as -8; empty or non-numeric
                                // text throws FormatException, which this method does not catch.
                                SetWindowY(Convert.ToInt32(xmlReader.ReadElementString()));
                                break;
                        case "SO_MainwindowLeft":
                                SetWindowX(Convert.ToInt32(xmlReader.ReadElementString()));
                                break;
                        case "SO_MainwindowWidth":
                                SetWindowWidth(Convert.ToInt32(xmlReader.ReadElementString()));
                                break;
                        case "SO_MainwindowHeight":
                                SetWindowHeight(Convert.ToInt32(xmlReader.ReadElementString()));
                                break;
					}
				}
            }
			xmlReader.Close();
		}
    }

    /// <summary>
    /// Load
    /// </summary>
    private void LoadSmtpConfiguration()
    {
        // SMTP settings come from the path GetLicenseFilePath returns, the same path
        // SaveSmtpConfiguration writes to; if that file is absent the defaults stay.
        if (File.Exists(AppEnvironment.Current().GetLicenseFilePath()))
        {
            System.Xml.XmlTextReader xmlReader = new System.Xml.XmlTextReader(AppEnvironment.Current().GetLicenseFilePath()) { XmlResolver = null };
            while (xmlReader.Read())
            {
                if (xmlReader.NodeType == System.Xml.XmlNodeType.Element)
                {
                    switch (xmlReader.Name)
                    {
                        // The element name is spelled SO_SMPTServer, exactly as
                        // SaveSmtpConfiguration writes it, so the two spellings must change
                        // together.
                        case "SO_SMPTServer":
                            SetSmtpServer(xmlReader.ReadElementString());
                            break;
                        case "SO_SMTPUsername":
                                SetSmtpUsername(xmlReader.ReadElementString());
                                break;
                        case "SO_SMTPPassword":
                                // Stored encrypted; a plain value saved before passes through unchanged.
                                SetSmtpPassword(Belverel.DataSync.Run.Factories.SecurityServiceFactory.GetService().DecyptValue(xmlReader.ReadElementString()));
                                break;
                        case "SO_SMTPUseSSL":
                                bool result;
                                // Unlike the window values, the SMTP flag and port use TryParse:
                                // text such as yes is ignored and the earlier value stays.
                                // bool.TryParse accepts True or false in any case, matching what
                                // bool.ToString writes on save.
                                if (!bool.TryParse(xmlReader.ReadElementString(), out result))
                                    break;
                                SetSmtpUseSsl(result);
                                break;
                        case "SO_SMTPPort":
                                int port;
                                // A port like 587 is applied; empty text or a value beyond the
                                // Int32 range fails TryParse, leaving port 25 or the earlier
                                // value.
                                if (!int.TryParse(xmlReader.ReadElementString(), out port))
                                    break;
                                SetSmtpPort(port);
                                break;
                        // The logging flag is stored under the SO_CheckForUpdates element.
                        case "SO_CheckForUpdates":
                                bool check;
                                // As with SSL, only a parsable boolean changes the flag, so a
                                // malformed value leaves logging at its default of true or at the
                                // earlier value.
                                if (bool.TryParse(xmlReader.ReadElementString(), out check))
                                    SetLogToSolution(check);
                                break;
                    }
                }
            }
            xmlReader.Close();
        }
    }

    /// <summary>
    /// Save
    /// </summary>
    private void SaveSystemConfiguration()
    {
        // Declared outside the try so the finally block can close whatever writer was created; if
        // the constructor itself throws, the variable stays null and Close is skipped.
        XmlTextWriter xmlTextWriter = null;
        try
        {
            // Opening the writer creates the file or overwrites an existing one, and UTF8Encoding
            // built with no arguments writes no byte order mark.
            xmlTextWriter = new XmlTextWriter(AppEnvironment.Current().GetUserSettingsPath(), new System.Text.UTF8Encoding());

            // Format XML output to Indented
            xmlTextWriter.Formatting = System.Xml.Formatting.Indented;

            // No WriteStartDocument call precedes the root, so the file has no XML declaration;
            // the loader does not need one.
            xmlTextWriter.WriteStartElement("SystemOptions");

            // FormWindowState.ToString writes the enum name, such as Maximized, which the
            // Enum.Parse call in LoadSystemConfiguration reads back.
            xmlTextWriter.WriteElementString("SO_MainWindowWindowState", GetWindowState().ToString());
            xmlTextWriter.WriteElementString("SO_MainwindowTop", GetWindowY().ToString());
            xmlTextWriter.WriteElementString("SO_MainwindowLeft", GetWindowX().ToString());
            xmlTextWriter.WriteElementString("SO_MainwindowWidth", GetWindowWidth().ToString());
            xmlTextWriter.WriteElementString("SO_MainwindowHeight", GetWindowHeight().ToString());

            // End SystemOptions
            xmlTextWriter.WriteEndElement();
        }
        catch (SystemException)
        {
        }
        finally
        {
            //Close XmlWriter
            if (xmlTextWriter != null)
                xmlTextWriter.Close();
        }
    }

    /// <summary>
    /// Save
    /// </summary>
    private void SaveSmtpConfiguration()
    {
        XmlTextWriter xmlTextWriter = null;
        try
        {
            // SMTP values go to the license-file path, a separate file from the window values,
            // although both files use SystemOptions as their root.
            xmlTextWriter = new XmlTextWriter(AppEnvironment.Current().GetLicenseFilePath(), new System.Text.UTF8Encoding());

            // Format XML output to Indented
            xmlTextWriter.Formatting = System.Xml.Formatting.Indented;

            xmlTextWriter.WriteStartElement("SystemOptions");

            xmlTextWriter.WriteElementString("SO_SMPTServer", SMTPServer);
            xmlTextWriter.WriteElementString("SO_SMTPUsername", SMTPUsername);
            // Only the password passes through EncryptValue before writing; the loader reverses it
            // with DecyptValue.
            xmlTextWriter.WriteElementString("SO_SMTPPassword", Belverel.DataSync.Run.Factories.SecurityServiceFactory.GetService().EncryptValue(SMTPPassword));
            xmlTextWriter.WriteElementString("SO_SMTPUseSSL", SMTPUseSSL.ToString());
            xmlTextWriter.WriteElementString("SO_SMTPPort", SMTPPort.ToString());
            // Pairs with the SO_CheckForUpdates case in LoadSmtpConfiguration, so renaming the
            // element in one place means renaming it in the other.
            xmlTextWriter.WriteElementString("SO_CheckForUpdates", LogToSolution().ToString());
            // End SystemOptions
            xmlTextWriter.WriteEndElement();
        }
        catch (SystemException)
        {
        }
        finally
        {
            //Close XmlWriter
            if (xmlTextWriter != null)
                xmlTextWriter.Close();
        }
    }

    #endregion
}
