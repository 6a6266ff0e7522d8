/*
 * Edits an ODBC connection that has only a connection string. The string is required and is saved
 * through SecureSqlConnectionString with an extra true argument, which the ADO and OLE DB models
 * do not pass.
 */
using System.Collections.Generic;
using System.Web.Mvc;
using Belverel.Console.Library;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Interfaces;

namespace Belverel.Console.Web.Library.ViewModels
{
	public class ConnectionODBCDatabaseViewModel : ConnectionGenericViewModel
	{
		public ConnectionODBCDatabaseViewModel() 
		{ }

		public ConnectionODBCDatabaseViewModel(RegistryItemViewModel model, ConnectionRegistryItem connection)
		{
			this.RegistryItem = model;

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
			parameters["ConnectionString"] = new SecureSqlConnectionString(securityService, ConnectionString, true).SafeConnectionString;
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
