using System;
using System.Data.SqlClient;
using System.Text;
using System.Xml;
using System.IO;

namespace Belverel.SQLTools.Common
{
    public abstract class SqlBaseObject
    {
        protected SqlServerConnection _sqlServerConnection;
        public SqlServerConnection Connection
        {
            get { return _sqlServerConnection; }
            set { _sqlServerConnection = value; }
        }

        public SqlBaseObject(SqlServerConnection connection)
        {
            Connection = connection;
        }

        public virtual void Refresh()
        {
        }

        public virtual void WriteXml(XmlWriter w)
        {
        }

        public virtual void ReadXml(String Name, XmlReader r)
        {
        }

        public string ToXmlString()
        {
            string Xml = string.Empty;
            using (MemoryStream stream = new MemoryStream())
            {
                XmlTextWriter tw = new XmlTextWriter(stream, new UTF8Encoding());
                tw.Formatting = System.Xml.Formatting.Indented;
                this.WriteXml(tw);
                tw.Flush();
                stream.Position = 0;

                using (StreamReader reader = new StreamReader(stream, new UTF8Encoding()))
                {
                    Xml = reader.ReadToEnd();
                    reader.Close();
                }
                
                tw.Close();
                stream.Close();
            }

            return Xml;
        }
    }
}
