/*
 * Carries the endpoints, client credentials and resulting tokens of a generic OAuth exchange, with
 * TokenExpires held as a DateTime rather than a string.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Belverel.Console.Web.Library.ViewModels
{
    public class OAuthAuthenticationViewModel
    {
        public string AuthoriseUrl { get; set; }

        public string TokenUrl { get; set; }

        public string ClientId { get; set; }

        [Display(Name = "Client Secret")]
        public string ClientSecret { get; set; }

        public string Scope { get; set; }

        public string Resource { get; set; }

        public string RedirectUrl { get; set; }

        public string AccessToken { get; set; }

        public string RefreshToken { get; set; }

        public DateTime TokenExpires { get; set; }

        public string Code { get; set; }

        /// <summary>
        /// True only when AuthoriseUrl, TokenUrl and ClientId are all non-empty; ClientSecret,
        /// Scope, Resource and RedirectUrl are not required.
        /// </summary>
        public bool IsConfigured()
        {
            if (string.IsNullOrEmpty(AuthoriseUrl)) return false;
            if (string.IsNullOrEmpty(TokenUrl)) return false;
            if (string.IsNullOrEmpty(ClientId)) return false;
            return true;
        }
    }
}
