/*
 * Holds one action's settings (name, link, image, position and display flags) plus a parameter
 * list, as a plain property bag suited to XmlSerializer. UrlEncoded derives an XML-escaped copy of
 * the link on each read, and GetDefaultImages supplies image paths for the New, Edit and Delete
 * actions.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Specialized;

namespace Belverel.BDC.Common
{
    public class Action
    {
        private string _name;
        private int _position;
        private string _imageUrl;
        private bool _isDisplayed;
        private bool _isOpenedInNewWindow;
        private string _url;
        private bool _isDefault;

        public bool IsDefault
        {
            get { return _isDefault; }
            set { _isDefault = value; }
        }
      
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public string Url
        {
            get { return _url; }
            set { _url = value; }
        }

        /// <summary>
        /// XmlIgnore keeps this read-only derived value out of serialized output, so only Url is
        /// stored and the escaped form is recomputed from it.
        /// </summary>
        [XmlIgnore()]
        public string UrlEncoded
        {
            get
            {
                // Setting InnerText and reading InnerXml escapes XML specials. Example:
                // "a.aspx?x=1&y=2" becomes "a.aspx?x=1&amp;y=2".
                XmlDocument doc = new XmlDocument();
                XmlElement urlElement = doc.CreateElement("Url");
                urlElement.InnerText = _url;

                return urlElement.InnerXml;
            }
        }

        public string ImageUrl
        {
            get { return _imageUrl; }
            set { _imageUrl = value; }
        }

        public int Position
        {
            get { return _position; }
            set { _position = value; }
        }

        public bool IsDisplayed
        {
            get { return _isDisplayed; }
            set { _isDisplayed = value; }
        }

        public bool IsOpenedInNewWindow
        {
            get { return _isOpenedInNewWindow; }
            set { _isOpenedInNewWindow = value; }
        }

        /// <summary>
        /// Builds a new collection on every call, so a caller may change the result without
        /// affecting later calls; keys are action names and values are image paths.
        /// </summary>
        public static System.Collections.Specialized.NameValueCollection GetDefaultImages()
        {
            return new System.Collections.Specialized.NameValueCollection
            {
                {"New", "/_layouts/images/newitem.gif" },
                {"Edit", "/_layouts/images/edit.gif" },
                {"Delete", "/_layouts/images/delete.gif" }
            };
        }

        /// <summary>
        /// Public field initialised per instance, so Parameters is not null on a new Action unless
        /// a caller assigns null to it.
        /// </summary>
        public ActionParameterList Parameters = new ActionParameterList();
        
    }
}
