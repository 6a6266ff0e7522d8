using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Belverel.DataSync
{
    /// <summary>
    /// Synchronous half of the HTTP helper: builds requests with the helper's credentials, headers, cookies and
    /// OAuth2 token, sends string or JSON bodies and returns the reply as text or JSON.
    /// </summary>
    public partial class HttpWebRequestHelper
    {
        private readonly Dictionary<string, string> _requestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public HttpWebRequestHelper()
        {
            Encoding = Encoding.UTF8;
            Timeout = TimeSpan.FromSeconds(100);
            KeepAlive = true;
            Cookies = new CookieContainer();
            ResponseHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        }

        public Encoding Encoding { get; set; }

        public bool TraceEnabled { get; set; }

        public string UserAgent { get; set; }

        public TimeSpan Timeout { get; set; }

        public bool KeepAlive { get; set; }

        public bool UseDefaultCredentials { get; set; }

        public ICredentials Credentials { get; set; }

        public CookieContainer Cookies { get; set; }

        /// <summary>The headers of the last reply.</summary>
        public Dictionary<string, string> ResponseHeaders { get; private set; }

        /// <summary>When set, each request carries its access token, refreshed from TokenUrl when it has expired.</summary>
        public OAuth2Configuration OAuth2Settings { get; set; }

        /// <summary>A new helper with the same settings, headers, cookies and OAuth2 settings.</summary>
        public HttpWebRequestHelper Copy()
        {
            var copy = new HttpWebRequestHelper
            {
                Encoding = Encoding,
                TraceEnabled = TraceEnabled,
                UserAgent = UserAgent,
                Timeout = Timeout,
                KeepAlive = KeepAlive,
                UseDefaultCredentials = UseDefaultCredentials,
                Credentials = Credentials,
                Cookies = Cookies,
                OAuth2Settings = OAuth2Settings
            };
            foreach (var header in _requestHeaders)
                copy._requestHeaders[header.Key] = header.Value;
            return copy;
        }

        #region Headers

        public void AddRequestHeader(string name, string value)
        {
            _requestHeaders[name] = value;
        }

        public void RemoveRequestHeader(string name)
        {
            _requestHeaders.Remove(name);
        }

        public void SetAuthorizationHeader(string accessToken)
        {
            AddRequestHeader("Authorization", "Bearer " + accessToken);
        }

        public void SetAuthorizationHeader(string type, string token)
        {
            AddRequestHeader("Authorization", type + " " + token);
        }

        public void SetBasicAuthHeader(string username, string password)
        {
            AddRequestHeader("Authorization", "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(username + ":" + password)));
        }

        /// <summary>
        /// Takes the cookies the desktop web browser holds for the site. No browser cookie store is reachable
        /// from here, so the helper keeps its own cookie container only.
        /// </summary>
        public void ImportWebBrowserCookies(Uri uri)
        {
            if (Cookies == null) Cookies = new CookieContainer();
        }

        public void ImportWebBrowserCookies(string url)
        {
            ImportWebBrowserCookies(new Uri(url));
        }

        #endregion

        #region Requests

        public HttpWebRequest CreateRequest(string url)
        {
            return CreateRequest("GET", url);
        }

        public HttpWebRequest CreateRequest(string method, string url)
        {
            if (TraceEnabled)
                System.Diagnostics.Trace.TraceInformation($"{method} {url}");

            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            request.Timeout = (int)Math.Min(int.MaxValue, Timeout.TotalMilliseconds);
            request.ReadWriteTimeout = request.Timeout;
            request.KeepAlive = KeepAlive;
            request.CookieContainer = Cookies;
            request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;

            if (!string.IsNullOrEmpty(UserAgent))
                request.UserAgent = UserAgent;

            if (Credentials != null)
                request.Credentials = Credentials;
            else if (UseDefaultCredentials)
                request.UseDefaultCredentials = true;

            if (OAuth2Settings != null && !string.IsNullOrEmpty(OAuth2Settings.TokenUrl))
            {
                OAuth2Settings.EnsureToken(this);
                request.Headers[HttpRequestHeader.Authorization] = (string.IsNullOrEmpty(OAuth2Settings.TokenType) ? "Bearer" : OAuth2Settings.TokenType) + " " + OAuth2Settings.AccessToken;
            }

            foreach (var header in _requestHeaders)
            {
                if (TraceEnabled)
                    System.Diagnostics.Trace.TraceInformation($"{header.Key}: {header.Value}");
                request.Headers[header.Key] = header.Value;
            }

            return request;
        }

        private void WriteTrace(WebResponse response)
        {
            ResponseHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string key in response.Headers.AllKeys)
            {
                ResponseHeaders[key] = response.Headers[key];
            }

            if (TraceEnabled)
            {
                var http = response as HttpWebResponse;
                System.Diagnostics.Trace.TraceInformation(http != null ? $"{(int)http.StatusCode} {http.StatusDescription}" : response.ResponseUri?.ToString());
            }
        }

        private string Send(string method, string data, string contentType, string accept, string url)
        {
            var request = CreateRequest(method, url);

            if (!string.IsNullOrEmpty(accept))
                request.Accept = accept;

            if (data != null)
            {
                if (TraceEnabled)
                    System.Diagnostics.Trace.TraceInformation(data);

                request.ContentType = string.IsNullOrEmpty(contentType) ? "application/x-www-form-urlencoded" : contentType;
                var buffer = Encoding.GetBytes(data);
                request.ContentLength = buffer.Length;
                using (var inStream = request.GetRequestStream())
                {
                    inStream.Write(buffer, 0, buffer.Length);
                }
            }
            else if (method != "GET")
            {
                if (!string.IsNullOrEmpty(contentType))
                    request.ContentType = contentType;
                request.ContentLength = 0;
            }

            using (var response = request.GetResponse())
            {
                WriteTrace(response);
                using (var stream = new StreamReader(response.GetResponseStream(), Encoding))
                {
                    return stream.ReadToEnd();
                }
            }
        }

        public string GetRequestAsString(string url)
        {
            return Send("GET", null, null, null, url);
        }

        public JToken GetRequestAsJson(string url)
        {
            return FromJson(Send("GET", null, null, "application/json", url));
        }

        public string PostRequest(string data, string contentType, string accept, string url)
        {
            return Send("POST", data, contentType, accept, url);
        }

        public string PostRequestAsString(string data, string url)
        {
            return Send("POST", data, null, null, url);
        }

        public string PostRequestAsString(string data, string contentType, string url)
        {
            return Send("POST", data, contentType, null, url);
        }

        public string PutRequestAsString(string data, string contentType, string url)
        {
            return Send("PUT", data, contentType, null, url);
        }

        public string PatchRequestAsString(string data, string contentType, string url)
        {
            return Send("PATCH", data, contentType, null, url);
        }

        public string DeleteRequestAsString(string data, string url)
        {
            return Send("DELETE", data, null, null, url);
        }

        public string DeleteRequestAsString(string data, string contentType, string url)
        {
            return Send("DELETE", data, contentType, null, url);
        }

        /// <summary>Sends the values as an url-encoded form body.</summary>
        public string PostRequestAsString(IDictionary<string, string> formValues, string contentType, string url)
        {
            return Send("POST", ToFormBody(formValues), contentType, null, url);
        }

        public string PutRequestAsString(IDictionary<string, string> formValues, string contentType, string url)
        {
            return Send("PUT", ToFormBody(formValues), contentType, null, url);
        }

        public string PatchRequestAsString(IDictionary<string, string> formValues, string contentType, string url)
        {
            return Send("PATCH", ToFormBody(formValues), contentType, null, url);
        }

        public string DeleteRequestAsString(IDictionary<string, string> formValues, string contentType, string url)
        {
            return Send("DELETE", ToFormBody(formValues), contentType, null, url);
        }

        private static string ToFormBody(IDictionary<string, string> formValues)
        {
            return formValues == null ? null : string.Join("&", formValues.Select(v => Uri.EscapeDataString(v.Key) + "=" + Uri.EscapeDataString(v.Value ?? string.Empty)));
        }

        public JToken PostRequestAsJson(object data, string url)
        {
            return FromJson(Send("POST", ToJsonBody(data), "application/json", "application/json", url));
        }

        public JToken PutRequestAsJson(object data, string url)
        {
            return FromJson(Send("PUT", ToJsonBody(data), "application/json", "application/json", url));
        }

        public JToken PatchRequestAsJson(object data, string url)
        {
            return FromJson(Send("PATCH", ToJsonBody(data), "application/json", "application/json", url));
        }

        public JToken DeleteRequestAsJson(object data, string url)
        {
            return FromJson(Send("DELETE", ToJsonBody(data), "application/json", "application/json", url));
        }

        /// <summary>Opens the reply body of a GET for reading; disposing the stream closes the reply.</summary>
        public Stream OpenReadStream(string url)
        {
            var response = CreateRequest("GET", url).GetResponse();
            WriteTrace(response);
            return response.GetResponseStream();
        }

        /// <summary>Sends the stream as the request body and returns the reply.</summary>
        public HttpWebResponse WriteStreamData(Stream data, string method, string contentType, string accept, string url)
        {
            var request = CreateRequest(method, url);
            if (!string.IsNullOrEmpty(contentType))
                request.ContentType = contentType;
            if (!string.IsNullOrEmpty(accept))
                request.Accept = accept;
            if (data.CanSeek)
                request.ContentLength = data.Length - data.Position;
            else
                request.SendChunked = true;

            using (var inStream = request.GetRequestStream())
            {
                data.CopyTo(inStream);
            }

            var response = (HttpWebResponse)request.GetResponse();
            WriteTrace(response);
            return response;
        }

        /// <summary>A WebClient that shares this helper's credentials, cookies, headers and timeout.</summary>
        public WebClient GetWebClient()
        {
            return new HelperWebClient(this);
        }

        private sealed class HelperWebClient : WebClient
        {
            private readonly HttpWebRequestHelper _helper;

            public HelperWebClient(HttpWebRequestHelper helper)
            {
                _helper = helper;
                Encoding = helper.Encoding;
            }

            protected override WebRequest GetWebRequest(Uri address)
            {
                return _helper.CreateRequest("GET", address.ToString());
            }
        }

        #endregion

        #region Paths and JSON

        public string CombinePaths(params string[] paths)
        {
            var result = string.Empty;
            foreach (var path in paths.Where(p => !string.IsNullOrEmpty(p)))
            {
                result = result.Length == 0 ? path : Utility.CombineWebPath(result, path);
            }
            return result;
        }

        public string ToJsonString(object value)
        {
            return JsonConvert.SerializeObject(value);
        }

        public string ToJsonStringIndented(object value)
        {
            return JsonConvert.SerializeObject(value, Formatting.Indented);
        }

        private string ToJsonBody(object data)
        {
            if (data == null) return null;
            return data as string ?? ToJsonString(data);
        }

        public static JToken FromJson(string json)
        {
            return string.IsNullOrWhiteSpace(json) ? null : JToken.Parse(json);
        }

        public static IDictionary<string, object> FromJsonToDictionary(string json)
        {
            return new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(json);
        }

        #endregion

        /// <summary>
        /// OAuth2 client settings and the current token; the token is fetched or refreshed from TokenUrl when it expires.
        /// </summary>
        public class OAuth2Configuration
        {
            public string AuthoriseUrl { get; set; }
            public string TokenUrl { get; set; }
            public string ClientId { get; set; }
            public string ClientSecret { get; set; }
            public string Resource { get; set; }
            public string RedirectUrl { get; set; }
            public string Code { get; set; }
            public string Scope { get; set; }
            public string GrantType { get; set; }
            public string AccessToken { get; set; }
            public string RefreshToken { get; set; }
            public DateTime TokenExpires { get; set; }
            public string TokenType { get; set; }

            /// <summary>Called after a new token was obtained, so the caller can keep it.</summary>
            public Action OnTokenRefresh { get; set; }

            internal void EnsureToken(HttpWebRequestHelper owner)
            {
                if (!string.IsNullOrEmpty(AccessToken) && TokenExpires.ToUniversalTime() > DateTime.UtcNow.AddMinutes(1))
                {
                    return;
                }

                var form = new List<string>();
                void Add(string name, string value)
                {
                    if (!string.IsNullOrEmpty(value)) form.Add(name + "=" + Uri.EscapeDataString(value));
                }

                if (!string.IsNullOrEmpty(RefreshToken))
                {
                    Add("grant_type", "refresh_token");
                    Add("refresh_token", RefreshToken);
                }
                else
                {
                    Add("grant_type", string.IsNullOrEmpty(GrantType) ? "authorization_code" : GrantType);
                    Add("code", Code);
                    Add("redirect_uri", RedirectUrl);
                }
                Add("client_id", ClientId);
                Add("client_secret", ClientSecret);
                Add("resource", Resource);
                Add("scope", Scope);

                var tokenHelper = new HttpWebRequestHelper { Timeout = owner.Timeout, UserAgent = owner.UserAgent, TraceEnabled = owner.TraceEnabled };
                var reply = FromJsonToDictionary(tokenHelper.PostRequestAsString(string.Join("&", form), "application/x-www-form-urlencoded", TokenUrl));

                AccessToken = reply.TryGetValue("access_token", out var at) ? Convert.ToString(at) : null;
                if (reply.TryGetValue("refresh_token", out var rt)) RefreshToken = Convert.ToString(rt);
                if (reply.TryGetValue("token_type", out var tt)) TokenType = Convert.ToString(tt);
                TokenExpires = reply.TryGetValue("expires_in", out var ei) ? DateTime.UtcNow.AddSeconds(Convert.ToDouble(ei)) : DateTime.UtcNow.AddHours(1);

                OnTokenRefresh?.Invoke();
            }
        }
    }
}
