using Belverel.Console.Library;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Interfaces;
using Belverel.Console.Web.Library.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;

namespace Belverel.Console.Web.Library.ConnectionViewModels
{
    /// <summary>
    /// Base view model for a connection edit screen. Subclasses map their own fields to and from
    /// the flat name/value parameter list of a ConnectionRegistryItem and override the OAuth hooks
    /// when they sign in.
    /// </summary>
    public class ConnectionGenericViewModel
    {
        /// <summary>
        /// Placeholder shown instead of a stored secret. Subclasses skip re-saving a secret whose
        /// posted value still equals this text, so the stored value is kept.
        /// </summary>
        public const string DEFAULT_PASSWORD = "********";

        public string DefaultPassword { get; set; }

        public RegistryItemViewModel RegistryItem { get; set; }

        public string ConnectionDisplayName
        {
            get
            {
                return ConnectionLibraryHelper.GetConnectionViewName(RegistryItem?.DataType);
            }
        }

        public bool CanDownload
        {
            get
            {
                // Download is only offered once the item has a name.
                return RegistryItem != null && !string.IsNullOrEmpty(RegistryItem.Name);
            }
        }

        public string CreatedLabelTitle
        {
            get
            {
                return RegistryItem?.CreatedLabelTitle;
            }
        }

        public string CreatedLabel
        {
            get
            {
                return RegistryItem?.CreatedLabel;
            }
        }

        public string UpdatedLabelTitle
        {
            get
            {
                return RegistryItem?.UpdatedLabelTitle;
            }
        }

        public string UpdatedLabel
        {
            get
            {
                return RegistryItem?.UpdatedLabel;
            }
        }

        public DateTime? Updated
        {
            get
            {
                return RegistryItem?.Updated;
            }
        }

        /// <summary>
        /// The ConnectionRegistry Item
        /// </summary>
        public ConnectionRegistryItem ToConnectionRegistryItem(ConnectionRegistryItem item, ISecurityService securityService)
        {
            // A null item starts a new registry entry; otherwise the existing entry is updated in
            // place.
            if (item == null)
            {
                item = new ConnectionRegistryItem();
            }

            // RegistryItem must be set here, or this throws.
            item.Key = RegistryItem.Key;
            item.Description = RegistryItem.Description;
            item.DataType = RegistryItem.DataType;

            // Setup the Parameters
            var parameters = item.Parameters.ToDictionary(k => k.Name, e=> e.Value);

            // Existing parameters go in first so that keys a subclass does not write survive the
            // save. Duplicate parameter names in item.Parameters make ToDictionary throw.
            item.Parameters = GetConnectionParameters(parameters, securityService).Select(kv => new ProviderParameter(kv.Key, kv.Value)).ToList();

            return item;
        }

        /// <summary>
        /// Default keeps the parameters unchanged. Overrides add or replace their own keys and may
        /// encrypt secret values.
        /// </summary>
        public virtual Dictionary<string,string> GetConnectionParameters(Dictionary<string, string> parameters, ISecurityService securityService)
        {
            return parameters;
        }

        public virtual bool IsValid(ModelStateDictionary state)
        {
            // Without a RegistryItem the model is never valid, and no error is added to the state.
            if (RegistryItem != null)
            {
                if (string.IsNullOrEmpty(RegistryItem.Name))
                {
                    state.AddModelError("RegistryItem.Name", "Name is required");
                }
                // Runs even when the name is empty, so an empty name can report both errors.
                if (!RegistryItemViewModel.IsValidName(RegistryItem.Name))
                {
                    state.AddModelError("RegistryItem.Name", "Name is invalid");
                }

                // Reflects every error in the state, including errors added before this call.
                return state.IsValid;
            }

            return false;
        }

        /// <summary>
        /// This Simply determees if the connection is configured as OAUTH
        /// </summary>
        /// <returns></returns>
        public virtual bool IsOAuth => false;

        /// <summary>
        /// This Simply determees if the connection is configured as OAUTH2 Authorization Code
        /// </summary>
        /// <returns></returns>
        public virtual bool IsOAuthAuthorizationCode => false;

        /// <summary>
        /// This will create a URL that begins the OAuth authentication process. For example ConnectionODataViewModel would return the full OAUTH Url required to get session token. This Url can be redirected to for example to login to Azure.
        /// </summary>
        /// <returns></returns>
        public virtual string GetOAuthUrl(string redirecturl, string state, string codeChallenge, string codeVerifier)
        {
            return null;
        }

        /// <summary>
        /// This will create A path Url that begins the OAuth authentication process.
        /// </summary>
        /// <returns></returns>
        public virtual string GetOAuthUrlPath(string redirecturl)
        {
            return redirecturl;
        }

        /// <summary>
        /// This will exchange the returned code to get the OAuth Session Token from the Service. Once called the connection should have a valid Session Token anyone that calls a Service will have the Authorization: Bearer token header added automatically. The SessionToken is cached on this Instance
        /// </summary>
        /// <param name="redirectUri">The URI redirected to by the Azure OAUTH</param>
        /// <param name="code">The code that was return by the Azure OAUTH process</param>
        /// <param name="securityService">The Security Service used to get environment settings of decrypt password values.</param>
        /// <returns></returns>
        public virtual bool GetOAuthToken(string redirectUri, string code, string codeVerifier, ISecurityService securityService)
        {
            return false;
        }

        protected string StripParameterQuotes(string value)
        {
            // Null and empty input both give null.
            if (String.IsNullOrEmpty(value))
            {
                return null;
            }
            // Only a value quoted at both ends is stripped. A lone quote character also passes
            // this test and would fail in Substring, because its length minus two is negative.
            if (value.StartsWith("\"") && value.EndsWith("\""))
            {
                // Strip the Trailing Quotes
                return value.Substring(1, value.Length - 2);
            }

            return value;
        }

        /// <summary>
        /// Use this method to rebind code from the normalized format.
        /// </summary>
        public virtual void AfterModelBind(bool formPost)
        {
            
        }
    }
}
