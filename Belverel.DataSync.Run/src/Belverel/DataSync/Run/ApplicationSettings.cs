/*
 * Holds the main window's placement and the SMTP and event-log options, starting from built-in
 * defaults and overwriting them from two XML files on construction. Load and Save each handle two
 * files: the user settings file holds window state and geometry, and the app settings file holds
 * SMTP and logging values. Each file is read or written inside RetryAction.Retry for IOException.
 * Reading matches elements by name and ignores the root element's name. The SMTP password passes
 * through the security service from SecurityServiceFactory in both directions.
 */
using System;
using System.Xml;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using System.Text;

namespace Belverel.DataSync.Run
{
    public class ApplicationSettings : Interfaces.IApplicationSettings
    {
        public FormWindowState FormWindowState { get; set; }
        public int Top { get; set; }
        public int Left { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }

        public string SMTPServer { get; set; }
        public string SMTPUsername { get; set; }
        public string SMTPPassword { get; set; }
        public bool SMTPUseSSL { get; set; }
        public int SMTPPort { get; set; }

        public Boolean LogEventsToWindowsApplicationLog { get; set; }

        /// <summary>
        /// Defaults are set before Load, so any value missing from the files keeps its default. For
        /// example, with no files at all the window opens Normal at (100, 50), 600 by 600.
        /// </summary>
        public ApplicationSettings()
        {
            FormWindowState = FormWindowState.Normal;
            Left = 100;
            Top = 50;
            Width = 600;
            Height = 600;
            SMTPServer = "localhost";
            SMTPPort = 25;
            SMTPUseSSL = false;
            LogEventsToWindowsApplicationLog = true;

            // Any exception that escapes Load is swallowed, such as a FormatException from an
            // unparsable Top. Construction therefore still completes, with the values read so far
            // and defaults for the rest.
            try
            {
                Load();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Size and Location are views over the four integer properties; setting Location to (10,
        /// 20) stores Left 10 and Top 20.
        /// </summary>
        public Size Size
        {
            get
            {
                return new Size(this.Width, this.Height);
            }
            set
            {
                this.Width = value.Width;
                this.Height = value.Height;
            }
        }

        public Point Location
        {
            get
            {
                return new Point(this.Left, this.Top);
            }
            set
            {
                this.Left = value.X;
                this.Top = value.Y;
            }
        }

        public void Load()
        {
			RetryAction.Retry<IOException>(new Action(() => {
				// Both files are optional; when one is absent its values stay as they are.
				if (File.Exists(Global.Instance.UserSettingsFileName))
				{
					// Setting XmlResolver to null stops the reader from resolving external
					// resources such as a DTD.
					XmlReader reader = new XmlTextReader(Global.Instance.UserSettingsFileName) { XmlResolver = null };

					try
					{
					while (reader.Read())
					{
						if (reader.NodeType == XmlNodeType.Element)
						{
							switch (reader.Name)
							{
								case "FormWindowState":
									// Parsing ignores case, so maximized and Maximized give the
									// same state. An unknown name throws.
									FormWindowState = (FormWindowState)Enum.Parse(typeof(FormWindowState), reader.ReadElementString(), true);
									break;

								case "Top":
									// The geometry values use Convert.ToInt32, which throws on
									// non-numeric text, unlike the TryParse calls used for the
									// SMTP values.
									Top = (Convert.ToInt32(reader.ReadElementString()));
									break;

								case "Left":
									Left = (Convert.ToInt32(reader.ReadElementString()));
									break;

								case "Width":
									Width = (Convert.ToInt32(reader.ReadElementString()));
									break;

								case "Height":
									Height = (Convert.ToInt32(reader.ReadElementString()));
									break;
							}
						}
					}
					}
					finally
					{
						reader.Close();
					}
				}
			}));

			RetryAction.Retry<IOException>(new Action(() =>
			{
				if (File.Exists(Global.Instance.AppSettingsFileName))
				{
					XmlReader reader = new XmlTextReader(Global.Instance.AppSettingsFileName) { XmlResolver = null };

					try
					{
					while (reader.Read())
					{
						if (reader.NodeType == XmlNodeType.Element)
						{
							switch (reader.Name)
							{
								case "SMTPServer":
									SMTPServer = reader.ReadElementString();
									break;

								case "SMTPUsername":
									SMTPUsername = reader.ReadElementString();
									break;

								case "SMTPPassword":
									// Stored encrypted; a plain value saved before passes through unchanged.
									SMTPPassword = Factories.SecurityServiceFactory.GetService().DecyptValue(reader.ReadElementString());
									break;

								case "SMTPUseSSL":
									bool SMTPSSlBool;
									// TryParse keeps the earlier value on bad text, so yes leaves
									// SMTPUseSSL at its default of false.
									if (bool.TryParse(reader.ReadElementString(), out SMTPSSlBool))
										SMTPUseSSL = SMTPSSlBool;
									break;

								case "SMTPPort":
									int SMTPPortInt;
									if (Int32.TryParse(reader.ReadElementString(), out SMTPPortInt))
										SMTPPort = SMTPPortInt;
									break;

								case "LogEventsToWindowsApplicationLog":
									bool LogEventsBool;
									if (bool.TryParse(reader.ReadElementString(), out LogEventsBool))
										LogEventsToWindowsApplicationLog = LogEventsBool;
									break;
							}
						}
					}
					}
					finally
					{
						reader.Close();
					}
				}
			}));
			
        }

        /// <summary>
        /// Writes each file from scratch as indented UTF-8 without a byte order mark. Exceptions
        /// inside each writer block are caught and dropped, and the writer is closed in finally.
        /// </summary>
        public void Save()
        {
			RetryAction.Retry<IOException>(new Action(() =>
			{
				XmlTextWriter w = null;

				try
				{
					w = new XmlTextWriter(Global.Instance.UserSettingsFileName, new UTF8Encoding());
					w.Formatting = Formatting.Indented;
					// Load never checks this root name; it looks only at the child element names.
					w.WriteStartElement("ApplicaitonSettings");
					w.WriteElementString("FormWindowState", this.FormWindowState.ToString());
					w.WriteElementString("Top", this.Top.ToString());
					w.WriteElementString("Left", this.Left.ToString());
					w.WriteElementString("Width", this.Width.ToString());
					w.WriteElementString("Height", this.Height.ToString());
					w.WriteEndElement();

				}
				catch { }
				finally
				{
					if (w != null) w.Close();
				}
			}));

			RetryAction.Retry<IOException>(new Action(() =>
			{
				XmlTextWriter w = null;

				try
				{
					w = new XmlTextWriter(Global.Instance.AppSettingsFileName, new UTF8Encoding());
					w.Formatting = Formatting.Indented;
					w.WriteStartElement("ApplicaitonSettings");
					w.WriteElementString("SMTPServer", this.SMTPServer);
					w.WriteElementString("SMTPUsername", this.SMTPUsername);
					// The password is written encrypted by the security service, as step passwords are.
					w.WriteElementString("SMTPPassword", Factories.SecurityServiceFactory.GetService().EncryptValue(this.SMTPPassword));
					w.WriteElementString("SMTPUseSSL", this.SMTPUseSSL.ToString());
					w.WriteElementString("SMTPPort", this.SMTPPort.ToString());
					w.WriteElementString("LogEventsToWindowsApplicationLog", this.LogEventsToWindowsApplicationLog.ToString());
					w.WriteEndElement();

				}

				catch { }
				finally
				{
					if (w != null) w.Close();
				}
			}));
        }
    }
}
