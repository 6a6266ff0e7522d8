/*
 * Holds the settings of a SharePoint connection that signs in with a username, password and
 * optional domain under one of three authentication schemes. The constructor loads stored
 * parameters. GetConnectionParameters trims the URL and saves the values, encrypting a non-empty
 * password. IsValid requires an absolute site URL.
 */
using System;
using System.Collections.Generic;
using System.Web.Mvc;
using Belverel.Console.Library;
using Belverel.Console.Library.Entities;
using Belverel.Console.Web.Library.ViewModels;

namespace Belverel.Console.Web.Library.ConnectionViewModels
{
    public class ConnectionSharePointViewModel : ConnectionGenericViewModel
    {
        public string SharePointUrl { get; set; }

        public string AuthenticationScheme { get; set; }
                
        public string Username { get; set; }

        [AllowHtml]
        public string Password { get; set; }

        public string Domain { get; set; }

        /// <summary>
        /// Builds a new list on each access. The values are the scheme names stored in
        /// AuthenticationScheme.
        /// </summary>
        public static SelectList AuthenticationSchemeItems
        {
            get
            {
                return new SelectList(new[]
                {
                    new SelectListItem() { Text = "Windows", Value = "Windows" },
                    new SelectListItem() { Text = "Forms", Value = "Forms" },
                    new SelectListItem() { Text = "Federated", Value = "Federated" }
                },
                    "Value", "Text");
            }
        }



        public ConnectionSharePointViewModel()
        {
        }

        /// <summary>
        /// Each known parameter name sets one property, and others are ignored.
        /// AuthenticationScheme stays Windows when no value is stored.
        /// </summary>
        public ConnectionSharePointViewModel(RegistryItemViewModel model, ConnectionRegistryItem connection)
        {
            RegistryItem = model;
            // Ensures not info breaks..
            AuthenticationScheme = "Windows";

            foreach (var p in connection.Parameters)
            {
                switch (p.Name)
                {
                    case "SharePointUrl":
                        SharePointUrl = p.Value;
                        break;
                    case "AuthenticationScheme":
                        AuthenticationScheme = p.Value;
                        break;
                    case "Username":
                        Username = p.Value;
                        break;
                    case "Password":
                        Password = p.Value;
                        break;
                    case "Domain":
                        Domain = p.Value;
                        break;
                }
            }
        }

        public override Dictionary<string, string> GetConnectionParameters(Dictionary<string, string> parameters, Console.Library.Interfaces.ISecurityService securityService)
        {
            // Cuts an absolute URL down to scheme, host and path, dropping any query and fragment,
            // so a pasted address ending in ?a=1 is saved without it. Input that is not an
            // absolute URL is saved as entered.
            if (Uri.IsWellFormedUriString(SharePointUrl, UriKind.Absolute))
            {
                SharePointUrl = new Uri(SharePointUrl).GetLeftPart(UriPartial.Path);
            }

            parameters["SharePointUrl"] = SharePointUrl;
            parameters["AuthenticationScheme"] = AuthenticationScheme;
            parameters["Username"] = Username;
            parameters["Domain"] = Domain;

            // An empty password does not set the Password key, so the caller's dictionary keeps
            // whatever it already holds for that key.
            if (!string.IsNullOrEmpty(Password))
            {
                parameters["Password"] = securityService.EncryptString(Password);
            }

            return parameters;
        }

        /// <summary>
        /// Adds at most one SharePointUrl error: required when empty, otherwise it must be an
        /// absolute URL.
        /// </summary>
        public override bool IsValid(ModelStateDictionary state)
        {
            base.IsValid(state);

            if (string.IsNullOrEmpty(SharePointUrl))
                state.AddModelError("SharePointUrl", "SharePointUrl is required.");
            else
            {
                if (!Uri.IsWellFormedUriString(SharePointUrl, UriKind.Absolute))
                    state.AddModelError("SharePointUrl", "SharePointUrl must be a URL.");
            }

            return state.IsValid;
        }
    }
}
