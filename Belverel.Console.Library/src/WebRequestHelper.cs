/*
 * Sends JSON GET and POST requests over HttpWebRequest with the given credentials and returns the
 * response body as text. It also has static string helpers that join, trim and normalise
 * slash-separated web paths.
 */
using System;
using System.Net;
using System.Text;
using System.Web;

namespace Belverel.Console.Library
{
    public class WebRequestHelper
    {
        /// <summary>
        /// Encodes the body as UTF-8, writes it, and then reads the whole response synchronously as
        /// a string.
        /// </summary>
        public string PostJsonRequest(string url, string jsonString, ICredentials credentials)
        {
            var httpWebRequest = (HttpWebRequest)WebRequest.Create(url);

            httpWebRequest.Method = "POST";
            httpWebRequest.ContentType = "application/json";
            httpWebRequest.Accept = "application/json";
            // This is set on the ServicePoint, so it also affects other requests that share that
            // ServicePoint. It stops the client waiting for a 100 Continue reply before it sends
            // the body.
            httpWebRequest.ServicePoint.Expect100Continue = false;
            httpWebRequest.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            httpWebRequest.Credentials = credentials;

            var data = System.Text.Encoding.UTF8.GetBytes(jsonString);

            // The length is the UTF-8 byte count, not the character count; for example, "é" counts
            // as 2 bytes.
            httpWebRequest.ContentLength = data.Length;

            // The body must be fully written and the stream closed before GetResponse is called.
            using (var stream = httpWebRequest.GetRequestStream())
            {
                stream.Write(data, 0, data.Length);
            }

            // GetResponse throws WebException for error statuses, so a non-success reply never
            // reaches the reader.
            using (var httpResponse = (HttpWebResponse)httpWebRequest.GetResponse())
            {
                using (var streamReader = new System.IO.StreamReader(httpResponse.GetResponseStream()))
                {
                    return streamReader.ReadToEnd();
                }
            }
        }

        /// <summary>
        /// Same setup as the POST method, but it sends no body and sets no ContentLength.
        /// </summary>
        public string GetJsonRequest(string url, ICredentials credentials)
        {
            var httpWebRequest = (HttpWebRequest)WebRequest.Create(url);

            httpWebRequest.Method = "GET";
            httpWebRequest.ContentType = "application/json";
            httpWebRequest.Accept = "application/json";
            httpWebRequest.ServicePoint.Expect100Continue = false;
            httpWebRequest.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            httpWebRequest.Credentials = credentials;

            using (var httpResponse = (HttpWebResponse)httpWebRequest.GetResponse())
            {
                using (var streamReader = new System.IO.StreamReader(httpResponse.GetResponseStream()))
                {
                    return streamReader.ReadToEnd();
                }
            }
        }

        public static string CombineWebPath(string path1, string path2)
        {
            if (path1 == null)
            {
                path1 = string.Empty;
            }

            path2 = StripStartSlash(path2);

            if (path1.EndsWith("/"))
            {
                return path1 + path2;
            }

            return String.Format("{0}/{1}", path1, path2);
        }

        /// <summary>
        /// Removes leading slashes and backslashes one at a time through recursion, so "/\\a"
        /// becomes "a".
        /// </summary>
        public static string StripStartSlash(string path)
        {
            if (path.StartsWith("/") || path.StartsWith("\\"))
            {
                return StripStartSlash(path.Substring(1));
            }

            return path;
        }

        /// <summary>
        /// Mirrors StripStartSlash at the end of the string, so "a//" becomes "a".
        /// </summary>
        public static string StripEndSlash(string path)
        {
            if (path.EndsWith("/") || path.EndsWith("\\"))
            {
                return StripEndSlash(path.Substring(0, path.Length - 1));
            }

            return path;
        }

        public static string EnsureWebPath(string path1)
        {
            // Turns Windows-style separators into URL separators.
            return path1.Replace("\\", "/");
        }

        public static string WebAddStartSlash(string path1)
        {
            // Only a forward slash counts here, so "\\a" becomes "/\\a".
            if (path1.StartsWith("/"))
                return path1;
            else
                return "/" + path1;
        }
    }
}
