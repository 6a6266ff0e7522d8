using System.Net;

namespace Belverel.DataSync
{
    /// <summary>
    /// Sign-in state of one SharePoint site shared by the sessions built over it: the scheme found
    /// (or set from a connection's AuthenticationScheme), whether sign-in is done, and the cookie
    /// container every request of the session uses.
    /// </summary>
    public class WebSession
    {
        /// <summary>
        /// How a SharePoint site signs users in.
        /// </summary>
        public enum AuthenticationMode
        {
            Windows = 0,
            Forms = 1,
            Federated = 2,
            Office365 = 3
        }

        public WebSession()
        {
            Cookies = new CookieContainer();
        }

        public AuthenticationMode AuthenticationScheme { get; set; }

        public bool IsAuthenticated { get; set; }

        public CookieContainer Cookies { get; private set; }

        public void AddCookie(Cookie cookie)
        {
            Cookies.Add(cookie);
        }
    }
}
