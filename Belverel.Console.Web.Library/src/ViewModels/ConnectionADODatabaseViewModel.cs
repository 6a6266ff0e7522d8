/*
 * Edits a connection that uses an ADO.NET provider. The constructor copies the known stored
 * parameters into properties, and GetConnectionParameters writes them back into the dictionary it
 * receives. IsValid requires all five values to be non-empty, on top of the base name checks.
 * GetAdoProviders builds the display list of providers from the framework's registered factories,
 * plus a managed Oracle entry when its assembly is found in the DataSync install path.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Runtime.Versioning;
using System.Web.Mvc;
using Belverel.Console.Library;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Interfaces;
using Belverel.Console.Library.Services;

namespace Belverel.Console.Web.Library.ViewModels
{
	public class ConnectionADODatabaseViewModel : ConnectionGenericViewModel
	{
		public ConnectionADODatabaseViewModel() 
		{ }

		/// <summary>
		/// Parameter names outside these five are ignored. A value that is missing keeps its
		/// default: a double-quote character for both quote properties and ":{0}" for the marker.
		/// </summary>
		public ConnectionADODatabaseViewModel(RegistryItemViewModel model, ConnectionRegistryItem connection)
		{
			this.RegistryItem = model;

			foreach (var p in connection.Parameters)
			{
				switch (p.Name)
				{
					case "ProviderName": ProviderName = p.Value; break;
					case "ConnectionString": ConnectionString = p.Value; break;
					case "StartQuoteChar": StartQuoteChar = p.Value; break;
					case "EndQuoteChar": EndQuoteChar = p.Value; break;
					case "ParameterMarker": ParameterMarker = p.Value; break;
				}
			}
		}


		public override Dictionary<string, string> GetConnectionParameters(Dictionary<string, string> parameters, ISecurityService securityService)
		{
			parameters["ProviderName"] = this.ProviderName;
			// The stored value is the SafeConnectionString of a SecureSqlConnectionString built
			// from the entered text, not the raw text.
			parameters["ConnectionString"] = new SecureSqlConnectionString(securityService, ConnectionString).SafeConnectionString;
			parameters["StartQuoteChar"] = this.StartQuoteChar;
			parameters["EndQuoteChar"] = this.EndQuoteChar;
			parameters["ParameterMarker"] = this.ParameterMarker;

			return parameters;
		}

		public string ProviderName { get; set; }
		public string ConnectionString { get; set; }
		public string StartQuoteChar { get; set; } = "\"";
		public string EndQuoteChar { get; set; } = "\"";
		/// <summary>
		/// A composite format string: formatted with "id", the default gives ":id".
		/// </summary>
		public string ParameterMarker { get; set; } = ":{0}";

		public override bool IsValid(ModelStateDictionary state)
		{
			// The base result is discarded. Its model errors are still added to state, and the
			// final state.IsValid reflects them.
			base.IsValid(state);

			if (string.IsNullOrEmpty(ConnectionString))
				state.AddModelError("ConnectionString", "ConnectionString is required.");
			
			if (string.IsNullOrEmpty(ProviderName))
				state.AddModelError("ProviderName", "ProviderName is required.");

			if (string.IsNullOrEmpty(StartQuoteChar))
				state.AddModelError("StartQuoteChar", "StartQuoteChar is required.");

			if (string.IsNullOrEmpty(EndQuoteChar))
				state.AddModelError("EndQuoteChar", "EndQuoteChar is required.");

			if (string.IsNullOrEmpty(ParameterMarker))
				state.AddModelError("ParameterMarker", "ParameterMarker is required.");

			return state.IsValid;
		}

		public IEnumerable<string> GetAdoProviders()
		{
			var list = new List<string>();

			// DbProviderFactories.GetFactoryClasses returns one row for each provider registered
			// in configuration, with Name, Description, InvariantName and AssemblyQualifiedName
			// columns.
			var dataTable = DbProviderFactories.GetFactoryClasses();

			// The Oracle row is added only to this local table and only when the DLL is present.
			// It is not registered with DbProviderFactories.
			if (File.Exists(Path.Combine(new ConnectionStringService().DataSyncInstallPath, "Oracle.ManagedDataAccess.dll")))
			{
				var oraProvider = dataTable.NewRow();
				oraProvider["Name"] = "ODP.NET, Managed Driver";
				oraProvider["Description"] = "Oracle Data Provider for .NET, Managed Driver";
				oraProvider["InvariantName"] = "Oracle.ManagedDataAccess.Client";
				oraProvider["AssemblyQualifiedName"] = "Oracle.ManagedDataAccess.Client.OracleClientFactory, Oracle.ManagedDataAccess";
				dataTable.Rows.Add(oraProvider);
			}
			
			foreach (DataRow row in dataTable.Rows)
			{
				// Each entry has the form "Name (InvariantName)", for example "ODP.NET, Managed
				// Driver (Oracle.ManagedDataAccess.Client)".
				list.Add($"{row["Name"]} ({row["InvariantName"]})");
			}

			return list;
		}
	}
}
