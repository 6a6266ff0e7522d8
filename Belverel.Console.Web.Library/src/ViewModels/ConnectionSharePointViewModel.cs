/*
 * Edits a SharePoint connection as a site URL, an authentication scheme chosen from
 * AuthenticationSchemeItems, and optional credentials. The constructor copies the stored
 * parameters with matching names into the properties. GetConnectionParameters trims the URL and
 * writes the fields back, passing the password through ISecurityService.EncryptString. IsValid
 * requires an absolute URL.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Web.Mvc;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Interfaces;

namespace Belverel.Console.Web.Library.ViewModels
{
    public class ConnectionSharePointViewModel : ConnectionGenericViewModel
    {
        #region Properties

        public string SharePointUrl { get; set; }

        public string AuthenticationScheme { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }

        public string Domain { get; set; }

        #endregion Properties

        #region Constructor

        public ConnectionSharePointViewModel()
        {
        }

        /// <summary>
        /// AuthenticationScheme defaults to Windows and changes only if the stored parameters
        /// contain that name; all values are copied unchanged, and unknown names are ignored.
        /// </summary>
        public ConnectionSharePointViewModel(RegistryItemViewModel model, ConnectionRegistryItem connection)
        {
            RegistryItem = model;
            AuthenticationScheme = "Windows";

            foreach (var item in connection.Parameters)
            {
                switch (item.Name)
                {
                    case "SharePointUrl":
                        SharePointUrl = item.Value;
                        break;

                    case "AuthenticationScheme":
                        AuthenticationScheme = item.Value;
                        break;

                    case "Username":
                        Username = item.Value;
                        break;

                    case "Password":
                        Password = item.Value;
                        break;

                    case "Domain":
                        Domain = item.Value;
                        break;
                }
            }
        }

        #endregion Constructor


        /// <summary>
        /// Each read builds a new list of the three schemes, with value equal to text.
        /// </summary>
        public static SelectList AuthenticationSchemeItems
        {
            get
            {
                return new SelectList(new[]
                {
                    new SelectListItem
                    {
                        Text = "Windows", Value = "Windows"
                    }, 
                    new SelectListItem
                    {
                        Text = "Forms", Value = "Forms"
                    }, 
                    new SelectListItem
                    {
                        Text = "Federated", Value = "Federated"
                    }, 
                }, "Value", "Text");
            }
        }

        /// <summary>
        /// Writes into the caller's dictionary and returns it. SharePointUrl is normalized on the
        /// view model itself, so the property changes as well.
        /// </summary>
        public override Dictionary<string, string> GetConnectionParameters(Dictionary<string, string> parameters, ISecurityService securityService)
        {
            // For a well-formed absolute URL, GetLeftPart(UriPartial.Path) keeps the scheme, host
            // and path and drops a trailing query or fragment such as '?x=1#top'; any other value
            // is saved unchanged.
            if (Uri.IsWellFormedUriString(SharePointUrl, UriKind.Absolute))
            {
                SharePointUrl = new Uri(SharePointUrl).GetLeftPart(UriPartial.Path);
            }

            parameters["SharePointUrl"] = SharePointUrl;
            parameters["AuthenticationScheme"] = AuthenticationScheme;
            parameters["Username"] = Username;
            parameters["Domain"] = Domain;

            // A blank password is not written, so the key keeps whatever value the incoming
            // dictionary held; Username and Domain are written even when null.
            if (!string.IsNullOrEmpty(Password))
            {
                parameters["Password"] = securityService.EncryptString(Password);
            }

            return parameters;
        }

        /// <summary>
        /// Adds at most one SharePointUrl error, either for a missing value or for one that is not
        /// an absolute, well-formed URI; credentials are not checked for any scheme.
        /// </summary>
        public override bool IsValid(ModelStateDictionary state)
        {
            base.IsValid(state);
            
            if (string.IsNullOrEmpty(SharePointUrl))
            {
                state.AddModelError("SharePointUrl", "SharePointUrl is required.");
            }
            else if (!Uri.IsWellFormedUriString(SharePointUrl, UriKind.Absolute))
            {
                state.AddModelError("SharePointUrl", "SharePointUrl must be a URL.");
            }

            return state.IsValid;
        }
    }
}
