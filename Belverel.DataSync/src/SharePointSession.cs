/*
 * Hands out SharePoint SOAP service proxies, web clients and raw requests that share the session
 * cookie container of the base session's WebSession. Every factory first runs the authentication
 * check for the list URL, which sets the session's scheme and IsAuthenticated flag. After that
 * check, it adds Credentials only when the scheme came out as Windows; with Forms or Federated the
 * cookies alone carry the login. Once IsAuthenticated is true, later calls return at once, so only
 * the first factory call does any network probing.
 */
using System;
using System.Net;
using Belverel.DataSync.AuthenticationWS;
using Belverel.DataSync.ListDataWS;
using Belverel.DataSync.ListWS;
using Belverel.DataSync.BelverelListWS;
using Belverel.DataSync.ViewWS;
using Belverel.DataSync.WebWS;

namespace Belverel.DataSync
{
    public class SharePointSession : GenericSession
    {
        /// <summary>
        /// Filled directly by the ICredentials constructor when that argument is not a
        /// NetworkCredential; otherwise built by the Credentials getter on first read.
        /// </summary>
        private ICredentials _credentials;

        protected string Username { get; set; }

        protected string Password { get; set; }

        protected string Domain { get; set; }

        /// <summary>
        /// Built once and cached, so changing Username, Password or Domain after the first read has
        /// no effect. An empty or null Username selects WebCredentials.Credentials. An empty Domain
        /// uses the two-argument NetworkCredential constructor.
        /// </summary>
        protected ICredentials Credentials
        {
            get
            {
                if (this._credentials == null) {
                    if (string.IsNullOrEmpty(Username)) {
                        this._credentials = WebCredentials.Credentials;
                    }
                    else {
                        this._credentials = string.IsNullOrEmpty(Domain) ? new NetworkCredential(Username, Password) : new NetworkCredential(Username, Password, Domain);
                    }
                }

                return this._credentials;
            }
        }

        /// <summary>
        /// Only stores the values; no credential object is built until Credentials is first read.
        /// </summary>
        public SharePointSession(WebSession session, string username, string password, string domain)
            : base(session)
        {
            this.Username = username;
            this.Password = password;
            this.Domain = domain;
        }

        /// <summary>
        /// A NetworkCredential is split into Username, Password and Domain so the factory methods
        /// can pass plain values to the login. Any other ICredentials is cached as is, which leaves
        /// Username, Password and Domain null for that login.
        /// </summary>
        public SharePointSession(WebSession session, ICredentials credentials)
            : base(session)
        {
            if (credentials is NetworkCredential nc) {
                this.Username = nc.UserName;
                this.Password = nc.Password;
                this.Domain = nc.Domain;
            }
            else {
                this._credentials = credentials;
            }
        }

        /// <summary>
        /// Returns true early if the session is already authenticated, and throws
        /// ApplicationException when the session is not interactive. Otherwise it shows a 925 by
        /// 525 claims login window and copies back only cookies named rtFa or FedAuth, ignoring
        /// case. The session counts as authenticated if at least one of them arrived; a null result
        /// from the window leaves it false.
        /// </summary>
        public bool TryPerformFederatedBasedAuthentication(Uri uri)
        {
            if (this.session.IsAuthenticated) {
                return this.session.IsAuthenticated;
            }

            if (DataSyncSession.IsInteractive) {
                using (ClaimsWebAuth auth = new ClaimsWebAuth(uri.AbsoluteUri, 925, 525)) {
                    var claims = auth.Show();
                    if (claims != null) {
                        foreach (Cookie cookie in claims) {
                            if (cookie.Name.Equals("rtFa", StringComparison.OrdinalIgnoreCase) || cookie.Name.Equals("FedAuth", StringComparison.OrdinalIgnoreCase)) {
                                this.session.AddCookie(cookie);
                                this.session.IsAuthenticated = true;
                            }
                        }
                    }
                }
            }
            else {
                throw new ApplicationException("Cannot establish Federation Authentication without Interactive Session.");
            }

            return this.session.IsAuthenticated;
        }

        /// <summary>
        /// Classifies the server's scheme from one unredirected GET, checking in this order: a 302
        /// redirect means Forms, then mutual authentication, then a SharePoint 15 or 16 version
        /// header, which all mean Windows. If none matches, it asks Authentication.asmx for the
        /// mode.
        /// </summary>
        public override bool TryPerformFormsBasedAuthentication(Uri uri, string username, string password, string domain)
        {
            if (this.session.IsAuthenticated) {
                return true;
            }

            // A scheme already set to Federated skips the probe and goes to the interactive claims
            // login.
            if (session.AuthenticationScheme == WebSession.AuthenticationMode.Federated) {
                return this.TryPerformFederatedBasedAuthentication(uri);
            }

            try {

                HttpWebRequest request = (HttpWebRequest)System.Net.HttpWebRequest.Create(uri.AbsoluteUri);
                request.Method = "GET";
                request.CookieContainer = this.session.Cookies;
                request.UserAgent = GenericSession.USER_AGENT;
                // Redirects must not be followed, or the 302 pointing to the login page would
                // never be seen.
                request.AllowAutoRedirect = false;
                request.Credentials = this.GetNetworkCredentials(username, password, domain);

                // The same header with value f is added by GetWebClient and GetWebRequest for
                // Windows-scheme clients.
                request.Headers.Add("X-FORMS_BASED_AUTH_ACCEPTED", "f");

                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse()) {
                    // Both status texts are accepted with code 302. An empty Location sets the
                    // scheme to Forms but leaves the session unauthenticated. A relative Location
                    // such as "/_login" is joined onto the probed URL before the logon runs.
                    if (response.StatusCode == HttpStatusCode.Found && (response.StatusDescription.Equals("Moved Temporarily", StringComparison.OrdinalIgnoreCase) || response.StatusDescription.Equals("Found", StringComparison.OrdinalIgnoreCase))) {
                        this.session.AuthenticationScheme = WebSession.AuthenticationMode.Forms;
                        string loginUrl = response.Headers["Location"];
                        if (!String.IsNullOrEmpty(loginUrl)) {
                            if (loginUrl.StartsWith("/", StringComparison.Ordinal)) {
                                loginUrl = Utility.CombineWebPath(uri.AbsoluteUri, loginUrl);
                            }
                            this.PerformFBALogon(uri, loginUrl, username, password, domain);
                            this.session.IsAuthenticated = true;
                        }
                    }
                    else if (IsMutuallyAuthenticated(response)) {
                        this.session.AuthenticationScheme = WebSession.AuthenticationMode.Windows;
                        this.session.IsAuthenticated = true;
                    }
                    else if (response.Headers["MicrosoftSharePointTeamServices"] != null && response.Headers["MicrosoftSharePointTeamServices"].StartsWith("15.", StringComparison.Ordinal)) {
                        this.session.AuthenticationScheme = WebSession.AuthenticationMode.Windows;
                        this.session.IsAuthenticated = true;
                    }
                    else if (response.Headers["MicrosoftSharePointTeamServices"] != null && response.Headers["MicrosoftSharePointTeamServices"].StartsWith("16.", StringComparison.Ordinal)) {
                        this.session.AuthenticationScheme = WebSession.AuthenticationMode.Windows;
                        this.session.IsAuthenticated = true;
                    }
                    else {
                        // Fallback: the Authentication web service reports the mode. Forms then
                        // requires a Login whose ErrorCode is NoError, and any other mode is taken
                        // as Windows.
                        Authentication auth = new Authentication();
                        auth.Url = Utility.CombineWebPath(uri.AbsoluteUri, "_vti_bin/Authentication.asmx");
                        auth.CookieContainer = this.session.Cookies;
                        auth.Credentials = this.GetNetworkCredentials(username, password, domain);

                        if (auth.Mode() == AuthenticationMode.Forms) {
                            var r = auth.Login(username, password);
                            if (r.ErrorCode == LoginErrorCode.NoError) {
                                this.session.AuthenticationScheme = WebSession.AuthenticationMode.Forms;
                                this.session.IsAuthenticated = true;
                            }
                        }
                        else {
                            this.session.AuthenticationScheme = WebSession.AuthenticationMode.Windows;
                            this.session.IsAuthenticated = true;
                        }
                    }
                }
            }
            catch (FBAUnauthorizedException) {
            }

            return this.session.IsAuthenticated;
        }

        /// <summary>
        /// Mono does not implement HttpWebResponse.IsMutuallyAuthenticated (it throws); there it counts as false.
        /// </summary>
        private static bool IsMutuallyAuthenticated(HttpWebResponse response)
        {
            try {
                return response.IsMutuallyAuthenticated;
            }
            catch (NotImplementedException) {
                return false;
            }
        }

        /// <summary>
        /// Targets the standard _vti_bin/Lists.asmx under listUrl; credentials are added only for
        /// the Windows scheme, while Forms relies on the shared cookies.
        /// </summary>
        public Belverel.DataSync.ListWS.Lists GetListService(string listUrl)
        {
            this.TryPerformFormsBasedAuthentication(listUrl, this.Username, this.Password, this.Domain);

            Belverel.DataSync.ListWS.Lists listService = new Belverel.DataSync.ListWS.Lists();

            if (this.session.AuthenticationScheme == WebSession.AuthenticationMode.Windows) {
                listService.Credentials = this.Credentials;
            }

            listService.Url = Utility.CombineWebPath(listUrl, "_vti_bin/Lists.asmx");
            listService.CookieContainer = this.session.Cookies;

            return listService;
        }

        /// <summary>
        /// Probes the custom lists endpoint with a GET before building its proxy. A SharePointError
        /// response header is turned into a WebException, so that case and any failed request fall
        /// back to the standard Lists.asmx proxy. The authentication call repeated by the fallback
        /// returns early once the session is authenticated.
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough]
        public ILists GetCustomListService(string listUrl)
        {
            this.TryPerformFormsBasedAuthentication(listUrl, this.Username, this.Password, this.Domain);

            try {

                HttpWebRequest request = (HttpWebRequest)System.Net.HttpWebRequest.Create(Utility.CombineWebPath(listUrl, "_layouts/Belverel/lists.asmx"));

                if (this.session.AuthenticationScheme == WebSession.AuthenticationMode.Windows) {
                    request.Credentials = this.Credentials;
                }

                request.Method = "GET";
                request.CookieContainer = this.session.Cookies;

                using (WebResponse response = request.GetResponse()) {
                    foreach (string key in response.Headers.AllKeys) {
                        if (key.Equals("SharePointError", StringComparison.OrdinalIgnoreCase)) {
                            throw (new WebException("Belverel WebServices not Found"));
                        }
                    }
                    response.Close();
                }

                // The proxy points at the same URL that was just probed and shares the session
                // cookies.
                ILists listService = (ILists)new Belverel.DataSync.BelverelListWS.Lists() {
                    Url = Utility.CombineWebPath(listUrl, "_layouts/Belverel/lists.asmx"),
                    CookieContainer = this.session.Cookies
                };

                if (this.session.AuthenticationScheme == WebSession.AuthenticationMode.Windows) {
                    listService.Credentials = this.Credentials;
                }

                return listService;
            }
            catch (WebException) {
                return this.GetListService(listUrl);
            }
        }

        /// <summary>
        /// Same pattern as GetListService, pointed at _vti_bin/Views.asmx.
        /// </summary>
        public Belverel.DataSync.ViewWS.Views GetViewService(string listUrl)
        {
            this.TryPerformFormsBasedAuthentication(listUrl, this.Username, this.Password, this.Domain);

            Belverel.DataSync.ViewWS.Views viewService = new Belverel.DataSync.ViewWS.Views();
            if (this.session.AuthenticationScheme == WebSession.AuthenticationMode.Windows) {
                viewService.Credentials = this.Credentials;
            }
            viewService.Url = Utility.CombineWebPath(listUrl, "_vti_bin/Views.asmx");
            viewService.CookieContainer = this.session.Cookies;

            return viewService;
        }

        /// <summary>
        /// Same pattern as GetListService, pointed at _vti_bin/Webs.asmx.
        /// </summary>
        public Belverel.DataSync.WebWS.Webs GetWebService(string listUrl)
        {
            this.TryPerformFormsBasedAuthentication(listUrl, this.Username, this.Password, this.Domain);

            Belverel.DataSync.WebWS.Webs webService = new global::Belverel.DataSync.WebWS.Webs();
            if (this.session.AuthenticationScheme == WebSession.AuthenticationMode.Windows) {
                webService.Credentials = this.Credentials;
            }
            webService.Url = Utility.CombineWebPath(listUrl, "_vti_bin/Webs.asmx");
            webService.CookieContainer = this.session.Cookies;

            return webService;
        }

        /// <summary>
        /// Uses a default timeout of 180 seconds.
        /// </summary>
        public SharePointWebClient GetWebClient(string listUrl)
        {
            return this.GetWebClient(listUrl, TimeSpan.FromSeconds(180));
        }

        public SharePointWebClient GetWebClient(string listUrl, TimeSpan timeout)
        {
            // The cookie container and timeout are set for every scheme. Credentials and the forms
            // header are added only when the scheme is Windows.
            this.TryPerformFormsBasedAuthentication(listUrl, this.Username, this.Password, this.Domain);

            SharePointWebClient client = new SharePointWebClient();
            client.CookieContainer = this.session.Cookies;
            client.Timeout = timeout;

            if (this.session.AuthenticationScheme == WebSession.AuthenticationMode.Windows) {
                client.Credentials = this.Credentials;
                client.Headers["X-FORMS_BASED_AUTH_ACCEPTED"] = "f";
            }

            return client;
        }

        /// <summary>
        /// Authenticates against listUrl but creates the request for requestUrl, which may differ.
        /// The request is returned unsent with its default method, so the caller sets the method
        /// and body and calls GetResponse.
        /// </summary>
        public WebRequest GetWebRequest(string listUrl, string requestUrl)
        {
            this.TryPerformFormsBasedAuthentication(listUrl, this.Username, this.Password, this.Domain);

            HttpWebRequest request = (HttpWebRequest)System.Net.HttpWebRequest.Create(requestUrl);
            request.CookieContainer = this.session.Cookies;

            if (this.session.AuthenticationScheme == WebSession.AuthenticationMode.Windows) {
                request.Credentials = this.Credentials;
                request.Headers["X-FORMS_BASED_AUTH_ACCEPTED"] = "f";
            }

            return request;
        }
    }
}
