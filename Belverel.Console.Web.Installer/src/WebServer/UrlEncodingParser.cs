/*
 * Parses query strings or URLs into a NameValueCollection of decoded values and can rebuild them
 * into a query string. When a full URL was parsed, its part before '?' is kept for the rebuilt
 * string. Parse adds to the existing entries, SetValues appends values for one key, and ToString
 * escapes the values back out.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace Belverel.Console.Web.Installer.WebServer
{
    /// <summary>
    /// Name/value collection parsed from a query string or full URL; keys may repeat, and values
    /// are URL-decoded.
    /// </summary>
    public class UrlEncodingParser : NameValueCollection
    {
        /// <summary>
        /// Set only when Parse receives a well-formed absolute URL; ToString uses it as the prefix.
        /// </summary>
        private string Url { get; set; }

        public UrlEncodingParser(string queryStringOrUrl = null)
        {
            Url = String.Empty;

            if (!String.IsNullOrEmpty(queryStringOrUrl))
            {
                this.Parse(queryStringOrUrl);
            }
        }

        /// <summary>
        /// NameValueCollection.Add appends, so existing values for the key are kept and the new
        /// values follow them.
        /// </summary>
        public void SetValues(string key, IEnumerable<string> values)
        {
            foreach (var item in values)
            {
                this.Add(key, item);
            }
        }

        /// <summary>
        /// Drops everything up to and including the first '?', splits the rest on '&amp;', and
        /// keeps only segments with a non-empty name before '='. Keys stay as written, while values
        /// get '+' turned into spaces before percent-decoding, so an escaped plus survives. For
        /// example "a=1&amp;b=x+y%2B&amp;a=2&amp;c&amp;=z" adds a with 1 and 2, b with "x y+", and
        /// drops c and =z. Only a null or empty query clears the collection.
        /// </summary>
        public NameValueCollection Parse(string query)
        {
            // Keep the Querystring if we are given a URL.
            if (Uri.IsWellFormedUriString(query, UriKind.Absolute))
            {
                this.Url = query;
            }

            // clear the Collection.
            if (string.IsNullOrEmpty(query))
            {
                this.Clear();
                return this;
            }

            var i = query.IndexOf('?');

            // remove up to the '?' and return the rest.
            if (i > -1 && query.Length >= i + 1)
            {
                query = query.Substring(i + 1);
            }

            var segments = query.Split('&');

            foreach (string segment in segments)
            {
                var equalsIndex = segment.IndexOf('=');

                if (equalsIndex > 0)
                {
                    this.Add(segment.Substring(0, equalsIndex), Uri.UnescapeDataString(segment.Substring(equalsIndex + 1).Replace('+', ' ')));
                }
            }

            return this; // for chaining.
        }

        public override string ToString()
        {
            var output = string.Empty;

            foreach (var key in this.Keys)
            {
                foreach (var v in this.GetValues(key.ToString()))
                {
                    output += key + "=" + Uri.EscapeDataString(v) + "&";
                }
            }

            output = output.Trim('&');

            if (!String.IsNullOrEmpty(this.Url))
            {
                if (this.Url.Contains("?"))
                {
                    output = this.Url.Substring(0, this.Url.IndexOf('?') + 1) + output;
                }
                else
                {
                    output = this.Url + "?" + output;
                }
            }

            return output;
        }
    }
}
