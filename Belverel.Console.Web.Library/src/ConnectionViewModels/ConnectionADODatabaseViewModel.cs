/*
 * View model for an ADO.NET database connection. The constructor fills its fields from a
 * connection's named provider parameters. IsValid records any missing value in MVC model state.
 * GetConnectionParameters writes the fields back into a name/value dictionary, and passes the
 * connection string through SecureSqlConnectionString before storing it. GetAdoProviders lists the
 * installed ADO providers as display strings for the provider choice.
 */
using Belverel.Console.Library;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Interfaces;
using Belverel.Console.Library.Services;
using Belverel.Console.Web.Library.ViewModels;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Web.Mvc;

namespace Belverel.Console.Web.Library.ConnectionViewModels
{
    public class ConnectionADODatabaseViewModel : ConnectionGenericViewModel
    {
        public string ProviderName { get; set; }

        [AllowHtml]
        public string ConnectionString { get; set; }

        /// <summary>
        /// The quote characters and parameter marker keep these defaults when the registry item has
        /// no parameter of that name.
        /// </summary>
        public string StartQuoteChar { get; set; } = "\"";

        public string EndQuoteChar { get; set; } = "\"";

        public string ParameterMarker { get; set; } = ":{0}";

        public ConnectionADODatabaseViewModel()
        {
        }

        public ConnectionADODatabaseViewModel(RegistryItemViewModel model, ConnectionRegistryItem connection)
        {
            this.RegistryItem = model;

            // Parameter names not matched below are ignored. If a name appears more than once, the
            // last value wins.
            foreach (ProviderParameter parameter in connection.Parameters)
            {
                switch (parameter.Name)
                {
                    case "ProviderName":
                        ProviderName = parameter.Value;
                        break;

                    case "ConnectionString":
                        ConnectionString = parameter.Value;
                        break;

                    case "StartQuoteChar":
                        StartQuoteChar = parameter.Value;
                        break;

                    case "EndQuoteChar":
                        EndQuoteChar = parameter.Value;
                        break;

                    case "ParameterMarker":
                        ParameterMarker = parameter.Value;
                        break;
                }
            }
        }

        /// <summary>
        /// Writes into the caller's dictionary, overwrites these five keys and leaves any other
        /// keys alone, then returns that same instance.
        /// </summary>
        public override Dictionary<string, string> GetConnectionParameters(Dictionary<string, string> parameters, ISecurityService securityService)
        {
            parameters["ProviderName"] = this.ProviderName;
            // The stored connection string is the SafeConnectionString of a
            // SecureSqlConnectionString built with the security service, not the raw form value.
            parameters["ConnectionString"] = new SecureSqlConnectionString(securityService, ConnectionString).SafeConnectionString;
            parameters["StartQuoteChar"] = this.StartQuoteChar;
            parameters["EndQuoteChar"] = this.EndQuoteChar;
            parameters["ParameterMarker"] = this.ParameterMarker;
            return parameters;
        }

        /// <summary>
        /// The base checks run first and add to the same state, so the result also reflects their
        /// errors and any error already in the state.
        /// </summary>
        public override bool IsValid(ModelStateDictionary state)
        {
            base.IsValid(state);
            if (String.IsNullOrEmpty(this.ConnectionString))
            {
                state.AddModelError("ConnectionString", "ConnectionString is required.");
            }

            if (String.IsNullOrEmpty(this.ProviderName))
            {
                state.AddModelError("ProviderName", "ProviderName is required.");
            }

            if (String.IsNullOrEmpty(this.StartQuoteChar))
            {
                state.AddModelError("StartQuoteChar", "StartQuoteChar is required.");
            }

            if (String.IsNullOrEmpty(this.EndQuoteChar))
            {
                state.AddModelError("EndQuoteChar", "EndQuoteChar is required.");
            }

            if (String.IsNullOrEmpty(this.ParameterMarker))
            {
                state.AddModelError("ParameterMarker", "ParameterMarker is required.");
            }

            return state.IsValid;
        }

        /// <summary>
        /// Each entry reads "Name (InvariantName)" and comes from the machine's registered ADO
        /// provider factories.
        /// </summary>
        public IEnumerable<string> GetAdoProviders()
        {
            var returnValue = new List<string>();
            var dbProviders = DbProviderFactories.GetFactoryClasses();

            // The Oracle managed provider is added to the table only when its assembly is present
            // in the install path. For example, it then lists as "ODP.NET, Managed Driver
            // (Oracle.ManagedDataAccess.Client)".
            if (File.Exists(Path.Combine(new ConnectionStringService().DataSyncInstallPath, "Oracle.ManagedDataAccess.dll")))
            {
                var dbRow = dbProviders.NewRow();
                dbRow["Name"] = "ODP.NET, Managed Driver";
                dbRow["Description"] = "Oracle Data Provider for .NET, Managed Driver";
                dbRow["InvariantName"] = "Oracle.ManagedDataAccess.Client";
                dbRow["AssemblyQualifiedName"] = "Oracle.ManagedDataAccess.Client.OracleClientFactory, Oracle.ManagedDataAccess";
                dbProviders.Rows.Add(dbRow);
            }

            foreach (DataRow dr in dbProviders.Rows)
            {
                returnValue.Add(String.Format("{0} ({1})", dr["Name"].ToString(), dr["InvariantName"].ToString()));
            }

            return returnValue;
        }
    }
}
