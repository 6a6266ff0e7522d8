/*
 * Maps a connection form with a URL, an authentication type and an optional username and password
 * to the flat name/value parameters of a ConnectionRegistryItem. The constructor reads the stored
 * parameters into the properties. IsValid checks the posted form. GetConnectionParameters writes
 * the values back into the caller's dictionary and encrypts the password through the supplied
 * ISecurityService.
 */
using Belverel.Console.Library;
using Utility = Belverel.DataSync.Utility;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Interfaces;
using Belverel.Console.Web.Library.ViewModels;
using System;
using System.Collections.Generic;
using System.Web.Mvc;

namespace Belverel.Console.Web.Library.ConnectionViewModels
{
    public class ConnectionAppsViewModel : ConnectionGenericViewModel
    {
        public string Url { get; set; }

        public string Username { get; set; }

        [AllowHtml]
        public string Password { get; set; }

        public string AuthenticationType { get; set; }

        /// <summary>
        /// Builds a new SelectList on every read. The stored values are Windows, BasicAuth and
        /// Oauth, so the third option's value differs from its label.
        /// </summary>
        public static SelectList AuthenticationTypes
        {
            get
            {
                return new SelectList(new[] { new SelectListItem() { Text = "Windows", Value = "Windows" }, new SelectListItem() { Text = "Basic Auth", Value = "BasicAuth" }, new SelectListItem() { Text = "OAuth", Value = "Oauth" } }, "Value", "Text");
            }
        }

        public ConnectionAppsViewModel()
        {
        }

        /// <summary>
        /// Parameter names it does not recognise are ignored. The stored Password is never loaded,
        /// so an edit form starts with an empty password field.
        /// </summary>
        public ConnectionAppsViewModel(RegistryItemViewModel model, ConnectionRegistryItem connection)
        {
            this.RegistryItem = model;

            // Defaults to Windows when no stored AuthenticationType is found.
            this.AuthenticationType = "Windows";

            foreach (ProviderParameter parameter in connection.Parameters)
            {
                switch (parameter.Name)
                {
                    case "Url":
                        Url = parameter.Value;
                        break;

                    case "AuthenticationType":
                        AuthenticationType = parameter.Value;
                        break;

                    case "Username":
                        Username = parameter.Value;
                        break;
                }
            }
        }

        /// <summary>
        /// Fills the caller's dictionary in place and returns that same instance. Any key this
        /// method does not set keeps whatever the caller already put there.
        /// </summary>
        public override Dictionary<string, string> GetConnectionParameters(Dictionary<string, string> parameters, ISecurityService securityService)
        {
            // Without a username, no credentials are written and any stored ones are left
            // untouched.
            if (String.IsNullOrEmpty(this.Username))
            {
                parameters["Url"] = Utility.StripEndSlash(this.Url);
                parameters["AuthenticationType"] = this.AuthenticationType;
            }
            else
            {
                parameters["Url"] = Utility.StripEndSlash(this.Url);
                parameters["AuthenticationType"] = this.AuthenticationType;
                parameters["Username"] = this.Username;
                // The password is encrypted on every save with a username, so the form must post
                // the password each time.
                parameters["Password"] = securityService.EncryptString(this.Password);
            }

            return parameters;
        }

        /// <summary>
        /// The base result is discarded, but its errors stay in state, so the returned
        /// state.IsValid covers the base checks and the password and URL checks together. Example:
        /// a set Username with an empty Password and an empty Url adds two errors and returns
        /// false.
        /// </summary>
        public override bool IsValid(ModelStateDictionary state)
        {
            base.IsValid(state);

            // A password is only required when a username is given.
            if (!String.IsNullOrEmpty(this.Username))
            {
                if (String.IsNullOrEmpty(this.Password))
                    state.AddModelError("Password", "Password is required.");
            }

            if (String.IsNullOrEmpty(this.Url))
            {
                state.AddModelError("Url", "Url is required.");
            }

            return state.IsValid;
        }
    }
}
