/*
 * Edits an ODBC connection whose only stored setting is a connection string. The constructor reads
 * the ConnectionString parameter, IsValid requires it on top of the base name checks, and
 * GetConnectionParameters stores the value after passing it through SecureSqlConnectionString.
 */
using Belverel.Console.Library;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Interfaces;
using Belverel.Console.Web.Library.ViewModels;
using System.Collections.Generic;
using System.Web.Mvc;

namespace Belverel.Console.Web.Library.ConnectionViewModels
{
    public class ConnectionODBCDatabaseViewModel : ConnectionGenericViewModel
    {
        [AllowHtml]
        public string ConnectionString { get; set; }

        public ConnectionODBCDatabaseViewModel()
        {

        }

        public ConnectionODBCDatabaseViewModel(RegistryItemViewModel model, ConnectionRegistryItem connection)
        {
            RegistryItem = model;

            foreach (var p in connection.Parameters)
            {
                // Other parameter names are ignored. If ConnectionString appears more than once,
                // the last value wins.
                if (p.Name == "ConnectionString")
                {
                    ConnectionString = p.Value;
                }
            }
        }

        public override Dictionary<string, string> GetConnectionParameters(Dictionary<string, string> parameters, ISecurityService securityService)
        {
            // Passes true as the third SecureSqlConnectionString argument, which the OLE DB model
            // omits. What gets stored is its SafeConnectionString.
            parameters["ConnectionString"] = new SecureSqlConnectionString(securityService, ConnectionString, true).SafeConnectionString;
            return parameters;
        }

        public override bool IsValid(ModelStateDictionary state)
        {
            // Base errors land in the same ModelState, so the final state.IsValid covers both sets
            // of checks.
            base.IsValid(state);

            if (string.IsNullOrEmpty(ConnectionString))
            {
                state.AddModelError("ConnectionString", "ConnectionString is required.");
            }

            return state.IsValid;
        }
    }
}
