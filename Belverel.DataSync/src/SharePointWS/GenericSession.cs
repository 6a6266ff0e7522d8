using System;
using System.Net;
using Belverel.DataSync.AuthenticationWS;

namespace Belverel.DataSync
{
    /// <summary>
    /// Base of the sessions over one WebSession: the credentials a request sends and the forms
    /// (FBA) logon that fills the shared cookie container.
    /// </summary>
    public abstract class GenericSession
    {
        public const string USER_AGENT = "Mozilla/4.0 (compatible; MSIE 4.01; Windows NT; MS Search 6.0 Robot)";

        protected WebSession session;

        protected GenericSession(WebSession session)
        {
            this.session = session;
        }

        public bool TryPerformFormsBasedAuthentication(string url, string username, string password, string domain)
        {
            return this.TryPerformFormsBasedAuthentication(new Uri(url), username, password, domain);
        }

        public abstract bool TryPerformFormsBasedAuthentication(Uri uri, string username, string password, string domain);

        /// <summary>
        /// An empty username falls back to WebCredentials.Credentials; an empty domain gives the
        /// two-argument NetworkCredential.
        /// </summary>
        protected ICredentials GetNetworkCredentials(string username, string password, string domain)
        {
            if (string.IsNullOrEmpty(username)) {
                return WebCredentials.Credentials;
            }

            return string.IsNullOrEmpty(domain) ? new NetworkCredential(username, password) : new NetworkCredential(username, password, domain);
        }

        /// <summary>
        /// Forms logon through the site's Authentication.asmx Login, which sets the forms cookie in
        /// the session's cookie container. A rejected logon throws FBAUnauthorizedException.
        /// </summary>
        protected void PerformFBALogon(Uri uri, string loginUrl, string username, string password, string domain)
        {
            Authentication auth = new Authentication();
            auth.Url = Utility.CombineWebPath(uri.AbsoluteUri, "_vti_bin/Authentication.asmx");
            auth.CookieContainer = this.session.Cookies;
            auth.UserAgent = USER_AGENT;

            var result = auth.Login(username, password);
            if (result == null || result.ErrorCode != LoginErrorCode.NoError) {
                throw new FBAUnauthorizedException(string.Format("Forms logon to {0} failed: {1}", loginUrl, result == null ? "no answer" : result.ErrorCode.ToString()));
            }
        }
    }

    public class FBAUnauthorizedException : Exception
    {
        public FBAUnauthorizedException(string message) : base(message)
        {
        }
    }
}
