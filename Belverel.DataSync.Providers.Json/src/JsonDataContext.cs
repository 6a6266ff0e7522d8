/*
 * Carries the state of one pipeline run: parameters, schema, result store, fetched JSON and an
 * element stack. It also hands out one shared HTTP helper set up from the Authentication settings.
 * The helper is built on the first GetWebRequestHelper call, and basic auth, custom headers and
 * the Authorization header are applied only then. Every call, the first and all later ones, checks
 * whether the OAuth2 token is near expiry and renews it through SourceReader. StopRequested lets
 * pipeline steps ask the store's ContinueLoad callback whether loading should go on.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Belverel.DataSync;
using Belverel.DataSync.OAuth;

namespace Belverel.DataSync.Providers.Json
{
    class JsonDataContext
    {
        private HttpWebRequestHelper _httpWebRequestHelper = null;
        /// <summary>
        /// The token counts as expired this long before its real expiry. A token expiring at 12:00
        /// UTC is renewed by any call from 11:45 UTC on.
        /// </summary>
        private TimeSpan TokenClockSkew = TimeSpan.FromMinutes(15);
        /// <summary>
        /// Starting in the past makes the first expiry check succeed, so an OAuth2 token is fetched
        /// on first use.
        /// </summary>
        private DateTime TokenExpires = new DateTime(1970, 1, 1);

        //True if the Token is Expired
        private bool IsExpiredAccessToken(TimeSpan TokenClockSkew) => DateTime.UtcNow.Add(TokenClockSkew) > TokenExpires.ToUniversalTime();

        public JsonDatasourceReader SourceReader { get; set; }
        
        public DataSchema SchemaMap { get; set; }

        public DataTableStore Store { get; set; }

        public JToken FetchResult { get; set; }

        public bool EnableTrace { get; set; }

        public JsonAuthentication Authentication { get; set; }

        /// <summary>
        /// Keys ignore case for lookup, but Expand matches placeholders by exact text, as shown
        /// below.
        /// </summary>
        public Dictionary<string, string> Parameters { get; set; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public Stack<JToken> Elements { get; set; } = new Stack<JToken>();

        /// <summary>
        /// Later calls return the cached helper and only renew the token. Headers are never applied
        /// again, so later changes to Authentication or Parameters don't reach it.
        /// </summary>
        public HttpWebRequestHelper GetWebRequestHelper()
        {
            if (_httpWebRequestHelper != null)
            {
                AuthorizeOrRefreshToken(this._httpWebRequestHelper);

                return this._httpWebRequestHelper;
            }

            this._httpWebRequestHelper = new HttpWebRequestHelper
            {
                UseDefaultCredentials = true,
                TraceEnabled = EnableTrace,
                Timeout = TimeSpan.FromMinutes(3)
            };

            // The OAuth2 token is set before the basic auth and fixed Authorization header
            // settings below are applied.
            AuthorizeOrRefreshToken(this._httpWebRequestHelper);

            if (Authentication.BasicAuth != null && !string.IsNullOrEmpty(Authentication.BasicAuth.Username))
            {
                this._httpWebRequestHelper.SetBasicAuthHeader(Authentication.BasicAuth.Username, Authentication.BasicAuth.Password);
            }

            if (Authentication.HttpHeaders != null)
            {
                foreach (var header in Authentication.HttpHeaders)
                {
                    // Placeholders in header values are filled from Parameters as they are at the
                    // moment the helper is created.
                    this._httpWebRequestHelper.AddRequestHeader(header.Name, Expand(header.Value, Parameters));
                }
            }

            if (Authentication.AuthorizationHeader != null)
            {
                this._httpWebRequestHelper.SetAuthorizationHeader(Authentication.AuthorizationHeader.Type, Authentication.AuthorizationHeader.Token);
            }
           
            return this._httpWebRequestHelper;
        }

        private void AuthorizeOrRefreshToken(HttpWebRequestHelper httpWebRequestHelper)
        {
            // Nothing happens unless OAuth2 is configured and the stored expiry falls within the
            // clock skew.
            if (Authentication.OAuth2 != null && IsExpiredAccessToken(TokenClockSkew))
            {
                this.SourceReader.BeginOAuthAuthorize(this.SourceReader);

                var ret = this.SourceReader.OAuthOperation.AuthorizeOrRefreshToken();

                // The expiry is kept on this context, not on the OAuth2 settings, and it drives
                // the next check.
                this.TokenExpires = ret.TokenExpires;

                // Set the new Token
                httpWebRequestHelper.SetAuthorizationHeader(ret.AccessToken);
            }
        }

        /// <summary>
        /// Replaces every "{key}" with that key's value. With token=abc, "Bearer {token}" becomes
        /// "Bearer abc". string.Replace is case-sensitive, so "{Token}" is left as is even though
        /// the dictionary ignores case for lookups. Null or empty values come back unchanged.
        /// </summary>
        private string Expand(string value, IDictionary<string, string> parameters)
        {
            if (!string.IsNullOrEmpty(value))
            {
                foreach (var key in parameters.Keys)
                {
                    value = value.Replace("{" + key + "}", parameters[key]);
                }
            }

            return value;
        }

        public bool StopRequested
        {
            get
            {
                // False when there is no store or no ContinueLoad callback. True only when the
                // callback returns false for the current row count.
                return Store?.ContinueLoad != null && !Store.ContinueLoad(Store.Rows.Count);
            }
        }
    }
}
