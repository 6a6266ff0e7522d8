/*
 * Edits an LDAP directory connection. The constructor loads the path, the username, the password
 * and the SSL flag from stored parameters. GetConnectionParameters writes them back and encrypts
 * the password through the security service. IsValid adds a check that the path is present.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Web.Mvc;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Interfaces;

namespace Belverel.Console.Web.Library.ViewModels
{
	public class ConnectionActiveDirectoryViewModel : ConnectionGenericViewModel
	{
		public ConnectionActiveDirectoryViewModel() 
		{ }

		public ConnectionActiveDirectoryViewModel(RegistryItemViewModel model, ConnectionRegistryItem connection) 
		{
			this.RegistryItem = model;

			foreach (var p in connection.Parameters)
			{
				switch (p.Name)
				{
					case "LDAPPath": LDAPPath = p.Value; break;
					case "LDAPUsername": LDAPUsername = p.Value; break;
					case "LDAPPassword": LDAPPassword = p.Value; break;
					// The SSL flag stays false when the value is missing or does not parse as a
					// boolean.
					case "UseSecureSocketsLayer": if (bool.TryParse(p.Value, out bool v)) UseSecureSocketsLayer = v; break;
				}
			}
		}

		public override Dictionary<string, string> GetConnectionParameters(Dictionary<string, string> parameters, ISecurityService securityService)
		{
			parameters["LDAPPath"] = this.LDAPPath;
			parameters["LDAPUsername"] = this.LDAPUsername;
			// bool.ToString gives "True" or "False", which match the values in
			// UseSecureSocketsLayerTypes.
			parameters["UseSecureSocketsLayer"] = this.UseSecureSocketsLayer.ToString();

			// A blank password writes nothing. The dictionary comes from the item's existing
			// parameters, so the previously stored password entry is kept.
			if (!string.IsNullOrEmpty(LDAPPassword))
				parameters["LDAPPassword"] = securityService.EncryptString(this.LDAPPassword); 

			return parameters;
		}
		
		[Required]
		public string LDAPPath { get; set; }
		
		public string LDAPUsername { get; set; }

		public string LDAPPassword { get; set; }

		public bool UseSecureSocketsLayer { get; set; }

		public static SelectList UseSecureSocketsLayerTypes
		{
			get
			{
				return new SelectList(new SelectListItem[]
				{
					new SelectListItem{ Text = "True", Value = "True" },
					new SelectListItem{ Text = "False", Value = "False" },
				}, "Value", "Text");
			}
		}

		public override bool IsValid(ModelStateDictionary state)
		{
			base.IsValid(state);

			if (string.IsNullOrEmpty(LDAPPath))
				state.AddModelError("LDAPPath", "LDAPPath is required.");

			return state.IsValid;
		}
	}
}
