/*
 * Converts a stored Salesforce connection's parameters into editable fields and back, encrypting
 * the secret values on the way out. The second constructor reads ConnectionRegistryItem.Parameters
 * by name. GetPasswordValue gives the mask shown in place of a stored secret.
 * GetConnectionParameters treats a secret still equal to that mask as unchanged and skips it, and
 * encrypts any other value via ISecurityService. IsValid requires all five text fields.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Web.Mvc;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Interfaces;

namespace Belverel.Console.Web.Library.ViewModels
{
    public class ConnectionSalesforceViewModel : ConnectionGenericViewModel
    {
        public string Username { get; set; }
        public string Password { get; set; }
        public string SecurityToken { get; set; }
        public bool IsSandboxUser { get; set; }
        public string ConsumerKey { get; set; }
        public string ConsumerSecret { get; set; }

        /// <summary>
        /// Parameterless so MVC model binding can create the model from posted form values.
        /// </summary>
        public ConnectionSalesforceViewModel()
        {
            
        }

        /// <summary>
        /// This mask stands for an unchanged secret: a field whose posted value equals it is left
        /// out when parameters are written.
        /// </summary>
        private static string DEFAULT_PASSWORD_VALUE = "********";

        public ConnectionSalesforceViewModel(RegistryItemViewModel model, ConnectionRegistryItem connection)
        {
            RegistryItem = model;

            // Names not listed are ignored, and if a name repeats the last value wins.
            foreach (ProviderParameter p in connection.Parameters)
            {
                switch (p.Name)
                {
                    case "Username":
                        Username = p.Value;
                        break;
                    case "Password":
                        Password = p.Value;
                        break;
                    case "SecurityToken":
                        SecurityToken = p.Value;
                        break;
                    case "IsSandboxUser":
                        bool isSandboxUser;
                        // bool.TryParse accepts "true" or "False" in any letter case; any other
                        // text leaves IsSandboxUser at false.
                        if (bool.TryParse(p.Value, out isSandboxUser))
                        {
                            IsSandboxUser = isSandboxUser;
                        }
                        break;
                    case "ConsumerKey":
                        ConsumerKey = p.Value;
                        break;
                    case "ConsumerSecret":
                        ConsumerSecret = p.Value;
                        break;
                }
            }
        }

        public override Dictionary<string, string> GetConnectionParameters(Dictionary<string, string> parameters, ISecurityService securityService)
        {
            parameters["Username"] = Username;
            // Invariant culture keeps the stored text as "True" or "False", which the
            // constructor's TryParse reads back.
            parameters["IsSandboxUser"] = IsSandboxUser.ToString(CultureInfo.InvariantCulture);

            // Each secret, ConsumerKey included, is handled the same way. If the value still
            // equals the mask, the key keeps whatever the passed dictionary held. Any other value,
            // such as a newly typed password, is encrypted and written.
            if (!DEFAULT_PASSWORD_VALUE.Equals(Password))
            {
                parameters["Password"] = securityService.EncryptString(Password);
            }

            if (!DEFAULT_PASSWORD_VALUE.Equals(SecurityToken))
            {
                parameters["SecurityToken"] = securityService.EncryptString(SecurityToken);
            }

            if (!DEFAULT_PASSWORD_VALUE.Equals(ConsumerKey))
            {
                parameters["ConsumerKey"] = securityService.EncryptString(ConsumerKey);
            }

            if (!DEFAULT_PASSWORD_VALUE.Equals(ConsumerSecret))
            {
                parameters["ConsumerSecret"] = securityService.EncryptString(ConsumerSecret);
            }

            return parameters;
        }

        /// <summary>
        /// Returns the mask for any non-empty value and null for null or empty, so an absent secret
        /// shows as blank rather than masked.
        /// </summary>
        public string GetPasswordValue(string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                return DEFAULT_PASSWORD_VALUE;
            }

            return null;
        }

        public override bool IsValid(ModelStateDictionary state)
        {
            // Run for the errors it adds; the result comes from state.IsValid, which counts base
            // and local errors together.
            base.IsValid(state);

            if (string.IsNullOrEmpty(Username))
            {
                state.AddModelError("Username","Username is required.");
            }

            // A mask posted back counts as present, so an untouched secret passes these checks.
            if (string.IsNullOrEmpty(Password))
            {
                state.AddModelError("Password", "Password is required.");
            }

            if (string.IsNullOrEmpty(SecurityToken))
            {
                state.AddModelError("SecurityToken", "Security Token is required.");
            }

            if (string.IsNullOrEmpty(ConsumerKey))
            {
                state.AddModelError("ConsumerKey", "Consumer Key is required.");
            }

            if (string.IsNullOrEmpty(ConsumerSecret))
            {
                state.AddModelError("ConsumerSecret", "Consumer Secret is required.");
            }

            return state.IsValid;
        }
    }
}
