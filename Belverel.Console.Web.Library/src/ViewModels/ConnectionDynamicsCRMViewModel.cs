/*
 * Maps a stored CRM connection's name/value parameters onto editable fields, and maps them back
 * again. The second constructor fills the properties from ConnectionRegistryItem.Parameters.
 * IsValid checks the edited values against a ModelStateDictionary. GetConnectionParameters writes
 * them into a dictionary, encrypting the password through ISecurityService.
 * AuthenticationTypeItems supplies the choices whose values CrmAuthenticationProvider holds.
 */
using System;
using System.Collections.Generic;
using System.Web.Mvc;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Interfaces;

namespace Belverel.Console.Web.Library.ViewModels
{
    public class ConnectionDynamicsCRMViewModel : ConnectionGenericViewModel
    {
        public string OrganisationServiceUrl { get; set; }
        public string CrmAuthenticationProvider { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string Domain { get; set; }

        /// <summary>
        /// A new list is built on each access. Value is what gets stored in
        /// CrmAuthenticationProvider and Text is the label shown, so the default "Federated"
        /// matches the second entry.
        /// </summary>
        public static SelectList AuthenticationTypeItems => new SelectList(new[]
        {
            new SelectListItem{Text = "Managed Domain", Value = "ManagedDomain"},
            new SelectListItem{Text = "Federated (Office 365)", Value = "Federated"},
            new SelectListItem{Text = "LiveId", Value = "LiveId"},
            new SelectListItem{Text = "Oauth2", Value = "Oauth2"}
        }, "Value", "Text");

        /// <summary>
        /// Parameterless so MVC model binding can create the model from posted form values.
        /// </summary>
        public ConnectionDynamicsCRMViewModel()
        {
            
        }

        public ConnectionDynamicsCRMViewModel(RegistryItemViewModel model, ConnectionRegistryItem connection)
        {
            RegistryItem = model;

            // Set before the loop so a stored CrmAuthenticationProvider parameter overrides it,
            // while a connection without one falls back to Federated.
            CrmAuthenticationProvider = "Federated";

            // Names not listed are ignored, and if a name repeats the last value wins.
            foreach (ProviderParameter p in connection.Parameters)
            {
                switch (p.Name)
                {
                    case "OrganisationServiceUrl":
                        OrganisationServiceUrl = p.Value;
                        break;
                    case "CrmAuthenticationProvider":
                        CrmAuthenticationProvider = p.Value;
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

        public override Dictionary<string, string> GetConnectionParameters(Dictionary<string, string> parameters, ISecurityService securityService)
        {
            parameters["OrganisationServiceUrl"] = OrganisationServiceUrl;
            parameters["CrmAuthenticationProvider"] = CrmAuthenticationProvider;
            parameters["Username"] = Username;
            parameters["Domain"] = Domain;

            // A null or empty password leaves any Password entry already in the passed dictionary
            // as it was, instead of overwriting it.
            if (!string.IsNullOrEmpty(Password))
            {
                parameters["Password"] = securityService.EncryptString(Password);
            }

            return parameters;
        }

        public override bool IsValid(ModelStateDictionary state)
        {
            // Called for the errors it adds to state; its return value is not needed because
            // state.IsValid below reflects both base and local errors.
            base.IsValid(state);

            if (string.IsNullOrEmpty(OrganisationServiceUrl))
            {
                state.AddModelError("OrganisationServiceUrl","Organisation Service Url is required.");
            }
            else if (!Uri.IsWellFormedUriString(OrganisationServiceUrl, UriKind.Absolute))
            {
                state.AddModelError("OrganisationServiceUrl", "CrmServerUrl must be a URL.");
            }

            return state.IsValid;
        }

    }
}
