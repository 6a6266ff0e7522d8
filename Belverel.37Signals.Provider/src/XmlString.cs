/*
 * Holds XML text, taken from a string or read from a stream that is then closed, and opens readers
 * over it.
 */
using System.IO;
using System.Xml;

namespace Belverel._37Signals.Provider
{
	public class XmlString
	{
		public XmlString(string s)
		{
			_string = s;
		}

		public XmlString(StreamReader sr)
		{
			_string = sr.ReadToEnd();
			sr.Close();
		}

		public string Xml
		{
			get { return _string; }
            set { _string = value; }
		}

        private string _string = string.Empty;

        public XmlReader GetXmlReader()
        {
            // Empty text yields null, which the XmlTreeWalker overloads treat as nothing to walk.
            if(Xml.Length == 0)
            {
                return null;
            }

            XmlTextReader reader = new XmlTextReader(new StringReader(Xml));
            // With no resolver, external DTDs and entities are not fetched during parsing.
            reader.XmlResolver = null;
            return reader; 
        }
	}
}
