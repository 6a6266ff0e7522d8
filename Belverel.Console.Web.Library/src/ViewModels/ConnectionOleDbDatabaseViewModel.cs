/*
 * Edits an OLE DB connection that has only a connection string. The constructor copies the string
 * from stored parameters. GetConnectionParameters stores it through SecureSqlConnectionString's
 * SafeConnectionString. IsValid adds a required check on top of the base name checks.
 */
using System.Collections.Generic;
using System.Web.Mvc;
using Belverel.Console.Library;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Interfaces;

namespace Belverel.Console.Web.Library.ViewModels
{
	public class ConnectionOleDbDatabaseViewModel : ConnectionGenericViewModel
	{
		public ConnectionOleDbDatabaseViewModel() { }

		public ConnectionOleDbDatabaseViewModel(RegistryItemViewModel model, ConnectionRegistryItem connection) 
		{
			this.RegistryItem = model;

			// Parameters other than ConnectionString are ignored.
			foreach (var p in connection.Parameters)
			{
				switch (p.Name)
				{
					case "ConnectionString": ConnectionString = p.Value; break;
				}
			}
		}
		public override Dictionary<string, string> GetConnectionParameters(Dictionary<string, string> parameters, ISecurityService securityService)
		{
			parameters["ConnectionString"] = new SecureSqlConnectionString(securityService, ConnectionString).SafeConnectionString;
			return parameters;
		}

		public string ConnectionString { get; set; }
		
		public override bool IsValid(ModelStateDictionary state)
		{
			base.IsValid(state);
			
			if (string.IsNullOrEmpty(ConnectionString))
				state.AddModelError("ConnectionString", "ConnectionString is required.");

			return state.IsValid;
		}
	}
}
