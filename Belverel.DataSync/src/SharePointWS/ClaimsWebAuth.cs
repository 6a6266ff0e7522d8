using System;
using System.Net;
using System.Windows.Forms;

namespace Belverel.DataSync
{
    /// <summary>
    /// Sign-in window for a federated (claims) SharePoint site: shows the site's sign-in pages in a
    /// browser and, once the user closes it, hands back the cookies the browser holds for the site.
    /// </summary>
    public class ClaimsWebAuth : IDisposable
    {
        private readonly Uri _url;
        private readonly Form _form;
        private readonly WebBrowser _browser;

        public ClaimsWebAuth(string url, int width, int height)
        {
            _url = new Uri(url);
            _form = new Form { Text = url, Width = width, Height = height, StartPosition = FormStartPosition.CenterScreen };
            _browser = new WebBrowser { Dock = DockStyle.Fill, ScriptErrorsSuppressed = true };
            _form.Controls.Add(_browser);
        }

        /// <summary>The cookies of the site after the window closes; null when the page never loaded.</summary>
        public CookieCollection Show()
        {
            _browser.Navigate(_url);
            _form.ShowDialog();

            var text = _browser.Document?.Cookie;
            if (string.IsNullOrEmpty(text)) {
                return null;
            }

            var cookies = new CookieCollection();
            foreach (var part in text.Split(';')) {
                var pair = part.Trim();
                var eq = pair.IndexOf('=');
                if (eq > 0) {
                    cookies.Add(new Cookie(pair.Substring(0, eq), pair.Substring(eq + 1), "/", _url.Host));
                }
            }

            return cookies;
        }

        public void Dispose()
        {
            _form.Dispose();
        }
    }
}
