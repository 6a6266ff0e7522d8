/*
 * Edits a URL-based connection with optional credentials. The constructor loads the URL, the
 * authentication type and the username, defaulting the type to Windows. GetConnectionParameters
 * writes the credentials only when a username is entered. IsValid requires a URL, and a password
 * whenever a username is given.
 */
using System.Collections.Generic;
using System.Web.Mvc;
using Belverel.Console.Library;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Interfaces;
namespace Belverel.Console.Web.Library.ViewModels
{
	public class ConnectionAppsViewModel : ConnectionGenericViewModel
	{
		public ConnectionAppsViewModel() 
		{ }

		public ConnectionAppsViewModel(RegistryItemViewModel model, ConnectionRegistryItem connection) 
		{
			this.RegistryItem = model;
			// This is set before the parameters are read, so a stored AuthenticationType overrides
			// it.
			this.AuthenticationType = "Windows";

			foreach (var p in connection.Parameters)
			{
				switch (p.Name)
				{
					case "Url": this.Url = p.Value; break;
					case "AuthenticationType": this.AuthenticationType = p.Value; break;
					case "Username": this.Username = p.Value; break;
				}
			}
		}
		public override Dictionary<string, string> GetConnectionParameters(Dictionary<string, string> parameters, ISecurityService securityService)
		{
			// With no username, only Url and AuthenticationType are written, and any Username or
			// Password entries already in the dictionary stay as they were.
			if (string.IsNullOrEmpty(Username))
			{
				parameters["Url"] = Utility.StripEndSlash(Url);
				parameters["AuthenticationType"] = AuthenticationType;
			}
			else
			{
				parameters["Url"] = Utility.StripEndSlash(this.Url);
				parameters["AuthenticationType"] = this.AuthenticationType;
				parameters["Username"] = Username;
				// The constructor never loads Password, so it has to be entered again on every
				// save that has a username. IsValid enforces this.
				parameters["Password"] = securityService.EncryptString(Password);
			}
			return parameters;
		}

		public string Url { get; set; }
		public string Username { get; set; }
		public string Password { get; set; }
		public string AuthenticationType { get; set; }

		public static SelectList AuthenticationTypes
		{
			get
			{
				// The stored values are "Windows", "BasicAuth" and "Oauth". The display text
				// differs for the last two.
				var list = new[]
				{
					new SelectListItem { Text = "Windows", Value = "Windows" },
					new SelectListItem { Text = "Basic Auth", Value = "BasicAuth" },
					new SelectListItem { Text = "OAuth", Value = "Oauth" }
				};

				return new SelectList(list, "Value", "Text");
			}
		}
		
		
		public override bool IsValid(ModelStateDictionary state)
		{
			base.IsValid(state);

			if (!string.IsNullOrEmpty(Username))
			{
				if(string.IsNullOrEmpty(Password))
					state.AddModelError("Password", "Password is required.");
			}

			if (string.IsNullOrEmpty(Url))
				state.AddModelError("Url", "Url is required.");

			return state.IsValid;
		}
	}
}
