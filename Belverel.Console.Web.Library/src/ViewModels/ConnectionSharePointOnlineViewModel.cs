/*
 * Moves SharePoint Online connection settings between stored parameters and an edit form. The
 * second constructor copies each known ConnectionRegistryItem parameter into a property.
 * GetConnectionParameters normalizes SharePointUrl, then writes only the non-empty optional
 * fields, encrypting Password and OAuth_ClientSecret with ISecurityService. IsValid checks only
 * the URL, so the username, password and OAuth fields may all be blank.
 */
using System;
using System.Collections.Generic;
using System.Web.Mvc;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Interfaces;

namespace Belverel.Console.Web.Library.ViewModels
{
    public class ConnectionSharePointOnlineViewModel : ConnectionGenericViewModel
    {
        public string SharePointUrl { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }

        public string OAuth_TokenUrl { get; set; }

        public string OAuth_Realm { get; set; }

        public string OAuth_ClientId { get; set; }

        public string OAuth_ClientSecret { get; set; }

        /// <summary>
        /// Parameterless so MVC model binding can create the model from posted form values.
        /// </summary>
        public ConnectionSharePointOnlineViewModel()
        {
            
        }

        public ConnectionSharePointOnlineViewModel(RegistryItemViewModel model, ConnectionRegistryItem connection)
        {
            RegistryItem = model;


            // Names not listed are ignored, a repeated name keeps its last value, and properties
            // with no matching parameter stay null.
            foreach (ProviderParameter p in connection.Parameters)
            {
                switch (p.Name)
                {
                    case "SharePointUrl":
                        SharePointUrl = p.Value;
                        break;
                    case "Username":
                        Username = p.Value;
                        break;
                    case "Password":
                        Password = p.Value;
                        break;
                    case "OAuth_TokenUrl":
                        OAuth_TokenUrl = p.Value;
                        break;
                    case "OAuth_Realm":
                        OAuth_Realm = p.Value;
                        break;
                    case "OAuth_ClientId":
                        OAuth_ClientId = p.Value;
                        break;
                    case "OAuth_ClientSecret":
                        OAuth_ClientSecret = p.Value;
                        break;
                }
            }
        }

        public override Dictionary<string, string> GetConnectionParameters(Dictionary<string, string> parameters, ISecurityService securityService)
        {
            if (Uri.IsWellFormedUriString(SharePointUrl, UriKind.Absolute))
            {
                SharePointUrl = new Uri(SharePointUrl).GetLeftPart(UriPartial.Path);
            }

            parameters["SharePointUrl"] = SharePointUrl;

            // Optional fields are written only when non-empty, so a blank field leaves any
            // existing entry in the passed dictionary untouched.
            if (!string.IsNullOrEmpty(Username))
            {
                parameters["Username"] = Username;
            }

            // Password and OAuth_ClientSecret are the only values encrypted; the token URL, realm
            // and client id are stored as plain text.
            if (!string.IsNullOrEmpty(Password))
            {
                parameters["Password"] = securityService.EncryptString(Password);
            }

            if (!string.IsNullOrEmpty(OAuth_TokenUrl))
            {
                parameters["OAuth_TokenUrl"] = OAuth_TokenUrl;
            }

            if (!string.IsNullOrEmpty(OAuth_Realm))
            {
                parameters["OAuth_Realm"] = OAuth_Realm;
            }

            if (!string.IsNullOrEmpty(OAuth_ClientId))
            {
                parameters["OAuth_ClientId"] = OAuth_ClientId;
            }

            if (!string.IsNullOrEmpty(OAuth_ClientSecret))
            {
                parameters["OAuth_ClientSecret"] = securityService.EncryptString(OAuth_ClientSecret);
            }

            return parameters;
        }

        public override bool IsValid(ModelStateDictionary state)
        {
            // Run for the errors it adds; the result comes from state.IsValid, which counts base
            // and local errors together.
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
