/*
 * View model for an LDAP / Active Directory connection. The constructor loads the path,
 * credentials and SSL flag from a connection's named parameters. GetConnectionParameters writes
 * them back, encrypting the password with the security service. IsValid adds a model error when
 * the path is empty.
 */
using Belverel.Console.Library;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Interfaces;
using Belverel.Console.Web.Library.ViewModels;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Web.Mvc;

namespace Belverel.Console.Web.Library.ConnectionViewModels
{
    public class ConnectionActiveDirectoryViewModel : ConnectionGenericViewModel
    {
        [Required]
        public string LDAPPath { get; set; }

        public string LDAPUsername { get; set; }

        [AllowHtml]
        public string LDAPPassword { get; set; }

        public bool UseSecureSocketsLayer { get; set; }

        /// <summary>
        /// Builds a new list on each access. Its "True"/"False" values match bool.ToString, so the
        /// selected option lines up with the stored flag.
        /// </summary>
        public static SelectList UseSecureSocketsLayerTypes
        {
            get
            {
                return new SelectList(new[] { new SelectListItem() { Text = "True", Value = "True" }, new SelectListItem() { Text = "False", Value = "False" } }, "Value", "Text");
            }
        }

        public ConnectionActiveDirectoryViewModel()
        {
        }

        public ConnectionActiveDirectoryViewModel(RegistryItemViewModel model, ConnectionRegistryItem connection)
        {
            this.RegistryItem = model;

            foreach (ProviderParameter parameter in connection.Parameters)
            {
                switch (parameter.Name)
                {
                    case "LDAPPath":
                        LDAPPath = parameter.Value;
                        break;

                    case "LDAPUsername":
                        LDAPUsername = parameter.Value;
                        break;

                    case "LDAPPassword":
                        LDAPPassword = parameter.Value;
                        break;

                    // A value that does not parse as a bool leaves UseSecureSocketsLayer at false.
                    case "UseSecureSocketsLayer":
                        bool b;
                        if (bool.TryParse(parameter.Value, out b))
                        {
                            UseSecureSocketsLayer = b;
                        }
                        break;
                }
            }
        }

        public override Dictionary<string, string> GetConnectionParameters(Dictionary<string, string> parameters, ISecurityService securityService)
        {
            parameters["LDAPPath"] = this.LDAPPath;
            parameters["LDAPUsername"] = this.LDAPUsername;
            parameters["UseSecureSocketsLayer"] = this.UseSecureSocketsLayer.ToString();

            // An empty password writes nothing, so a password entry the caller already put in the
            // dictionary stays as it was.
            if (!string.IsNullOrEmpty(this.LDAPPassword))
            {
                parameters["LDAPPassword"] = securityService.EncryptString(this.LDAPPassword);
            }

            return parameters;
        }

        public override bool IsValid(ModelStateDictionary state)
        {
            base.IsValid(state);
            if (string.IsNullOrEmpty(this.LDAPPath))
            {
                state.AddModelError("LDAPPath", "LDAPPath is required.");
            }
            return state.IsValid;
        }
    }
}
