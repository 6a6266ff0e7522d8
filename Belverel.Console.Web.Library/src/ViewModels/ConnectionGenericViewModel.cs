/*
 * Base class for the connection editor view models. ToConnectionRegistryItem copies the registry
 * metadata, turns the item's parameter list into a name-to-value dictionary, lets the subclass
 * overwrite entries through GetConnectionParameters, and turns the result back into a list.
 * Entries a subclass leaves alone survive unchanged. Subclasses override the validation and OAuth
 * members, which default to "not OAuth".
 */
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Interfaces;

namespace Belverel.Console.Web.Library.ViewModels
{
	public class ConnectionGenericViewModel
	{
		public RegistryItemViewModel RegistryItem { get; set; }

		public ConnectionRegistryItem ToConnectionRegistryItem(ConnectionRegistryItem item, ISecurityService securityService)
		{
			if (item == null)
				item = new ConnectionRegistryItem();

			item.Key = RegistryItem.Key;
			item.Description = RegistryItem.Description;
			item.DataType = RegistryItem.DataType;
			// ToDictionary throws if two existing parameters share a name. Parameters the subclass
			// does not write are carried over as they were.
			item.Parameters = GetConnectionParameters(item.Parameters.ToDictionary(k => k.Name, e => e.Value), securityService).Select(kv => new ProviderParameter(kv.Key, kv.Value)).ToList();
			return item;
		}

		public virtual Dictionary<string, string> GetConnectionParameters(Dictionary<string, string> parameters, ISecurityService securityService)
		{
			return parameters;
		}

		public virtual bool IsValid(ModelStateDictionary state)
		{
			// With no RegistryItem, the result is false and no model error is recorded.
			if (RegistryItem != null)
			{
				if (string.IsNullOrEmpty(RegistryItem.Name))
					state.AddModelError("RegistryItem.Name", "Name is required");

				if (!RegistryItemViewModel.IsValidName(RegistryItem.Name))
					state.AddModelError("RegistryItem.Name", "Name is invalid");

				return state.IsValid;
			}
			
			return false;
		}

		/// <summary>
		/// Removes one pair of surrounding double quotes, so "\"abc\"" becomes "abc". Null or empty
		/// input returns null, and a value without both quotes comes back unchanged.
		/// </summary>
		protected string StripParameterQuotes(string value) { if (string.IsNullOrEmpty(value)) return null; return (value.StartsWith("\"") && value.EndsWith("\"")) ? value.Substring(1, value.Length - 2) : value; }

		public virtual bool IsOAuth => false;
		
		public virtual string GetOAuthUrl(string redirecturl)
		{
			return null;
		}

		public virtual bool GetOAuthToken(string redirectUri, string code, ISecurityService securityService)
		{
			return false;
		}
	}
}
