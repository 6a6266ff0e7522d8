using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Belverel.Console.Library
{
    /// <summary>
    /// HTTP client of the agent, handlers and web app: JSON and text requests with credentials, extra headers
    /// and an optional OAuth2 bearer token that is refreshed when it expires.
    /// </summary>
    public class HttpWebRequestHelper
    {
        /// <summary>
        /// OAuth2 client settings and the current token; OnValidateToken runs before each check of the token
        /// and OnTokenRefresh after a new token is fetched.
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
            public DateTime? TokenExpires { get; set; }
            public string TokenType { get; set; }
            public Action OnValidateToken { get; set; }
            public Action OnTokenRefresh { get; set; }
        }

        private readonly Dictionary<string, string> _headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public ICredentials Credentials { get; set; }
        public bool UseDefaultCredentials { get; set; }
        public bool KeepAlive { get; set; } = true;
        public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(100);
        public string UserAgent { get; set; }
        public OAuth2Configuration OAuth2Settings { get; set; }

        public void AddRequestHeader(string name, string value)
        {
            _headers[name] = value;
        }

        public void SetAuthorizationHeader(string token)
        {
            AddRequestHeader("Authorization", $"Bearer {token}");
        }

        public void SetBasicAuthHeader(string username, string password)
        {
            AddRequestHeader("Authorization", "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes($"{username}:{password}")));
        }

        /// <summary>
        /// Joins URL parts with single slashes: ("http://h/", "/api", "x") gives "http://h/api/x".
        /// </summary>
        public string CombinePaths(params string[] paths)
        {
            var parts = paths.Where(p => !string.IsNullOrEmpty(p)).ToArray();
            if (parts.Length == 0)
                return string.Empty;

            var sb = new StringBuilder(parts[0].TrimEnd('/'));
            for (var i = 1; i < parts.Length; i++)
            {
                sb.Append('/');
                sb.Append(parts[i].Trim('/'));
            }
            // keep a trailing slash when the last part had one
            if (parts.Length > 1 && parts[parts.Length - 1].EndsWith("/", StringComparison.Ordinal))
                sb.Append('/');
            return sb.ToString();
        }

        public static Dictionary<string, object> FromJsonToDictionary(string json)
        {
            return JsonConvert.DeserializeObject<Dictionary<string, object>>(json);
        }

        public string ToJsonString(object o)
        {
            return JsonConvert.SerializeObject(o);
        }

        public string ToJsonStringIndented(object o)
        {
            return JsonConvert.SerializeObject(o, Formatting.Indented);
        }

        private void ValidateToken()
        {
            var oauth = OAuth2Settings;
            if (oauth == null)
                return;

            oauth.OnValidateToken?.Invoke();

            if (!string.IsNullOrEmpty(oauth.AccessToken) && (oauth.TokenExpires == null || oauth.TokenExpires.Value > DateTime.UtcNow.AddMinutes(1)))
                return;

            var form = new List<string>();
            if (!string.IsNullOrEmpty(oauth.RefreshToken))
            {
                form.Add("grant_type=refresh_token");
                form.Add("refresh_token=" + Uri.EscapeDataString(oauth.RefreshToken));
            }
            else
            {
                form.Add("grant_type=" + Uri.EscapeDataString(string.IsNullOrEmpty(oauth.GrantType) ? "client_credentials" : oauth.GrantType));
                if (!string.IsNullOrEmpty(oauth.Code))
                    form.Add("code=" + Uri.EscapeDataString(oauth.Code));
                if (!string.IsNullOrEmpty(oauth.RedirectUrl))
                    form.Add("redirect_uri=" + Uri.EscapeDataString(oauth.RedirectUrl));
            }
            if (!string.IsNullOrEmpty(oauth.ClientId))
                form.Add("client_id=" + Uri.EscapeDataString(oauth.ClientId));
            if (!string.IsNullOrEmpty(oauth.ClientSecret))
                form.Add("client_secret=" + Uri.EscapeDataString(oauth.ClientSecret));
            if (!string.IsNullOrEmpty(oauth.Resource))
                form.Add("resource=" + Uri.EscapeDataString(oauth.Resource));
            if (!string.IsNullOrEmpty(oauth.Scope))
                form.Add("scope=" + Uri.EscapeDataString(oauth.Scope));

            var request = (HttpWebRequest)WebRequest.Create(oauth.TokenUrl);
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            request.Timeout = (int)Timeout.TotalMilliseconds;
            var body = Encoding.UTF8.GetBytes(string.Join("&", form));
            using (var s = request.GetRequestStream())
                s.Write(body, 0, body.Length);

            using (var response = request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                var token = JToken.Parse(reader.ReadToEnd());
                oauth.AccessToken = token["access_token"]?.ToObject<string>();
                oauth.TokenType = token["token_type"]?.ToObject<string>() ?? oauth.TokenType;
                var refresh = token["refresh_token"]?.ToObject<string>();
                if (!string.IsNullOrEmpty(refresh))
                    oauth.RefreshToken = refresh;
                var expiresIn = token["expires_in"]?.ToObject<int?>();
                oauth.TokenExpires = expiresIn.HasValue ? DateTime.UtcNow.AddSeconds(expiresIn.Value) : (DateTime?)null;
            }

            oauth.OnTokenRefresh?.Invoke();
        }

        public HttpWebRequest CreateRequest(string url)
        {
            return CreateRequest("GET", url);
        }

        public HttpWebRequest CreateRequest(Uri url)
        {
            return CreateRequest("GET", url.ToString());
        }

        public HttpWebRequest CreateRequest(string method, string url)
        {
            ValidateToken();

            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = string.IsNullOrEmpty(method) ? "GET" : method;
            request.Timeout = (int)Timeout.TotalMilliseconds;
            request.ReadWriteTimeout = (int)Timeout.TotalMilliseconds;
            request.KeepAlive = KeepAlive;

            if (!string.IsNullOrEmpty(UserAgent))
                request.UserAgent = UserAgent;

            if (Credentials != null)
                request.Credentials = Credentials;
            else if (UseDefaultCredentials)
                request.UseDefaultCredentials = true;

            foreach (var header in _headers)
                request.Headers[header.Key] = header.Value;

            if (OAuth2Settings != null && !string.IsNullOrEmpty(OAuth2Settings.AccessToken))
                request.Headers[HttpRequestHeader.Authorization] = $"Bearer {OAuth2Settings.AccessToken}";

            return request;
        }

        public WebClient GetWebClient()
        {
            ValidateToken();

            var client = new WebClient();
            if (Credentials != null)
                client.Credentials = Credentials;
            else if (UseDefaultCredentials)
                client.UseDefaultCredentials = true;
            if (!string.IsNullOrEmpty(UserAgent))
                client.Headers[HttpRequestHeader.UserAgent] = UserAgent;
            foreach (var header in _headers)
                client.Headers[header.Key] = header.Value;
            if (OAuth2Settings != null && !string.IsNullOrEmpty(OAuth2Settings.AccessToken))
                client.Headers[HttpRequestHeader.Authorization] = $"Bearer {OAuth2Settings.AccessToken}";
            return client;
        }

        private string Send(string method, string contentType, string accept, string body, string url)
        {
            var request = CreateRequest(method, url);
            if (!string.IsNullOrEmpty(accept))
                request.Accept = accept;

            if (body != null || method == "POST" || method == "PUT")
            {
                var data = Encoding.UTF8.GetBytes(body ?? string.Empty);
                request.ContentType = contentType ?? "application/json";
                request.ContentLength = data.Length;
                using (var s = request.GetRequestStream())
                    s.Write(data, 0, data.Length);
            }

            using (var response = request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                return reader.ReadToEnd();
            }
        }

        private static JToken ParseJson(string text)
        {
            return string.IsNullOrWhiteSpace(text) ? JValue.CreateNull() : JToken.Parse(text);
        }

        /// <summary>
        /// GET with the given Accept type; returns the body as text.
        /// </summary>
        public string GetRequest(string contentType, string url)
        {
            return Send("GET", null, contentType, null, url);
        }

        public string GetRequestAsString(string url)
        {
            return Send("GET", null, null, null, url);
        }

        public JToken GetRequestAsJson(string url)
        {
            return ParseJson(Send("GET", null, "application/json", null, url));
        }

        public string PostRequestAsString(string data, string url)
        {
            return Send("POST", "application/json", null, data, url);
        }

        public string PostRequestAsString(string data, string contentType, string url)
        {
            return Send("POST", contentType, null, data, url);
        }

        /// <summary>Sends the values as an url-encoded form body.</summary>
        public string PostRequestAsString(System.Collections.Generic.IDictionary<string, string> formValues, string contentType, string url)
        {
            return PostRequestAsString(string.Join("&", System.Linq.Enumerable.Select(formValues, p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value ?? string.Empty))), contentType, url);
        }

        public JToken PostRequestAsJson(object data, string url)
        {
            return ParseJson(Send("POST", "application/json", "application/json", JsonConvert.SerializeObject(data), url));
        }

        public JToken PutRequestAsJson(object data, string url)
        {
            return ParseJson(Send("PUT", "application/json", "application/json", JsonConvert.SerializeObject(data), url));
        }

        /// <summary>
        /// Opens the response body of a GET for reading; the caller disposes it.
        /// </summary>
        public Stream OpenReadStream(string url)
        {
            var response = CreateRequest("GET", url).GetResponse();
            return new ResponseStream(response);
        }

        /// <summary>
        /// Sends the stream as the body of the request (PUT or POST) and returns the response, which the
        /// caller disposes.
        /// </summary>
        public WebResponse WriteStreamData(Stream data, string method, string contentType, string accept, string url)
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
            using (var s = request.GetRequestStream())
                data.CopyTo(s);
            return request.GetResponse();
        }

        /// <summary>
        /// The body stream of a response that also closes the response.
        /// </summary>
        private sealed class ResponseStream : Stream
        {
            private readonly WebResponse _response;
            private readonly Stream _inner;

            public ResponseStream(WebResponse response)
            {
                _response = response;
                _inner = response.GetResponseStream();
            }

            public override bool CanRead => true;
            public override bool CanSeek => false;
            public override bool CanWrite => false;
            public override long Length => throw new NotSupportedException();
            public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
            public override void Flush() { }
            public override int Read(byte[] buffer, int offset, int count) => _inner.Read(buffer, offset, count);
            public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
            public override void SetLength(long value) => throw new NotSupportedException();
            public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();

            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    _inner.Dispose();
                    _response.Dispose();
                }
                base.Dispose(disposing);
            }
        }
    }
}
