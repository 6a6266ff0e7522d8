using System;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;

namespace Belverel.SQLTools.Explorer
{
    /// <summary>
    /// The web proxy the explorer's connections use, kept in the settings folder. With no proxy
    /// address the system default proxy applies.
    /// </summary>
    public class WebProxySettings
    {
        protected string _fileName = String.Empty;
        protected string _address = String.Empty;
        protected bool _bypassOnLocal = true;
        protected bool _useDefaultCredentials = true;
        protected string _userName = String.Empty;
        protected string _domain = String.Empty;

        public string Address
        {
            get { return _address; }
            set { _address = value; }
        }

        public bool BypassOnLocal
        {
            get { return _bypassOnLocal; }
            set { _bypassOnLocal = value; }
        }

        public bool UseDefaultCredentials
        {
            get { return _useDefaultCredentials; }
            set { _useDefaultCredentials = value; }
        }

        public string UserName
        {
            get { return _userName; }
            set { _userName = value; }
        }

        public string Domain
        {
            get { return _domain; }
            set { _domain = value; }
        }

        public WebProxySettings(string settingsPath)
        {
            _fileName = Path.Combine(settingsPath, "webproxy.xml");
            Load();
        }

        public WebProxy GetWebProxy()
        {
            WebProxy proxy = string.IsNullOrEmpty(Address) ? new WebProxy() : new WebProxy(Address, BypassOnLocal);
            if (UseDefaultCredentials)
                proxy.UseDefaultCredentials = true;
            else if (!string.IsNullOrEmpty(UserName))
                proxy.Credentials = new NetworkCredential(UserName, string.Empty, Domain);
            return proxy;
        }

        public void Load()
        {
            if (File.Exists(_fileName))
            {
                XmlReader reader = new XmlTextReader(_fileName) { XmlResolver = null };
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        switch (reader.Name)
                        {
                            case "Address": Address = reader.ReadElementString(); break;
                            case "BypassOnLocal": BypassOnLocal = Convert.ToBoolean(reader.ReadElementString()); break;
                            case "UseDefaultCredentials": UseDefaultCredentials = Convert.ToBoolean(reader.ReadElementString()); break;
                            case "UserName": UserName = reader.ReadElementString(); break;
                            case "Domain": Domain = reader.ReadElementString(); break;
                        }
                    }
                }
                reader.Close();
            }
        }

        public void Save()
        {
            using (XmlTextWriter writer = new XmlTextWriter(_fileName, new UTF8Encoding()))
            {
                writer.Formatting = Formatting.Indented;
                writer.WriteStartElement("WebProxySettings");
                writer.WriteElementString("Address", Address);
                writer.WriteElementString("BypassOnLocal", BypassOnLocal.ToString());
                writer.WriteElementString("UseDefaultCredentials", UseDefaultCredentials.ToString());
                writer.WriteElementString("UserName", UserName);
                writer.WriteElementString("Domain", Domain);
                writer.WriteEndElement();
            }
        }
    }
}
