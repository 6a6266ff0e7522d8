/*
 * Edits a SQL Server connection through separate fields and stores it as a single connection
 * string. The constructor parses a stored ConnectionString parameter back into the fields.
 * GetConnectionParameters rebuilds the string from those fields and passes it through
 * SecureSqlConnectionString, and IsValid checks the fields the string needs. A blank Username
 * selects integrated security in both the write path and the validation path.
 */
using System.Collections.Generic;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library;
using System.Linq;
using Belverel.Console.Library.Interfaces;
using System.Web.Mvc;

namespace Belverel.Console.Web.Library.ViewModels
{
    public class ConnectionSQLClientServerViewModel : ConnectionGenericViewModel
    {
        #region Properties

        public string ServerName { get; set; }

        public string DatabaseName { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }

        public bool TrustServerCertificate { get; set; }

        public bool Encrypt { get; set; }

        #endregion Properties

        #region Constructor

        public ConnectionSQLClientServerViewModel()
        {
        }

        /// <summary>
        /// Only the parameter named ConnectionString is read. It is split on ';', empty segments
        /// are dropped, and each segment is split on '=' by StringSplit. Keys are matched
        /// case-insensitively, and unknown keys such as Integrated Security are ignored; for
        /// example, 'Data Source=db1;Initial Catalog=Sales' sets ServerName to db1 and DatabaseName
        /// to Sales.
        /// </summary>
        public ConnectionSQLClientServerViewModel(RegistryItemViewModel model, ConnectionRegistryItem connection)
        {
            RegistryItem = model;

            foreach (var item in connection.Parameters)
            {
                if (item.Name == "ConnectionString")
                {
                    var attributes = from x in item.Value.Split(';')
                                     where !string.IsNullOrEmpty(x)
                                     select new StringSplit(x, '=');

                    foreach (var a in attributes)
                    {
                        // Segments that produce no key are skipped.
                        if (a?.Value1 != null)
                        {
                            if (a.Value1.Equals("Data Source", System.StringComparison.OrdinalIgnoreCase))
                                ServerName = StripParameterQuotes(a.Value2);

                            else if (a.Value1.Equals("Initial Catalog", System.StringComparison.OrdinalIgnoreCase))
                                DatabaseName = StripParameterQuotes(a.Value2);

                            else if (a.Value1.Equals("User ID", System.StringComparison.OrdinalIgnoreCase))
                                Username = StripParameterQuotes(a.Value2);

                            else if (a.Value1.Equals("Password", System.StringComparison.OrdinalIgnoreCase))
                                Password = StripParameterQuotes(a.Value2);

                            else if (a.Value1.Equals("Encrypt", System.StringComparison.OrdinalIgnoreCase))
                                Encrypt = BooleanHelper.GetBoolValue(a.Value2);

                            else if (a.Value1.Equals("TrustServerCertificate", System.StringComparison.OrdinalIgnoreCase))
                                TrustServerCertificate = BooleanHelper.GetBoolValue(a.Value2);
                        }
                    }
                }
            }
        }

        #endregion Constructor

        public override Dictionary<string, string> GetConnectionParameters(Dictionary<string, string> parameters, ISecurityService securityService)
        {
            // With Encrypt off this is null, and string concatenation turns null into an empty
            // string, so nothing is appended. With Encrypt on, bool.ToString produces e.g.
            // 'Encrypt=True;TrustServerCertificate=False', so TrustServerCertificate is stored
            // only alongside Encrypt.
            var certParameters = Encrypt == false ? null : $"Encrypt={Encrypt};TrustServerCertificate={TrustServerCertificate}";

            // With no username the string uses Integrated Security=True and leaves Password out.
            // For example, ServerName db1, DatabaseName Sales and Encrypt off give 'Data
            // Source=db1;Initial Catalog=Sales;Integrated Security=True;' before
            // SecureSqlConnectionString.
            if (string.IsNullOrEmpty(Username))
            {
                parameters["ConnectionString"] = new SecureSqlConnectionString(securityService, "Data Source=" + ServerName + ";Initial Catalog=" + DatabaseName + ";Integrated Security=True;" + certParameters).SafeConnectionString;
            }
            else
            {
                parameters["ConnectionString"] = new SecureSqlConnectionString(securityService, "Data Source=" + ServerName + ";Initial Catalog=" + DatabaseName + ";User ID=" + Username + ";Password=" + Password + ";" + certParameters).SafeConnectionString;
            }

            return parameters;
        }

        /// <summary>
        /// Adds an error for each missing field rather than stopping at the first. Password is
        /// required only when Username is set, which matches the integrated-security branch above.
        /// </summary>
        public override bool IsValid(ModelStateDictionary state)
        {
            base.IsValid(state);

            if (string.IsNullOrEmpty(ServerName))
                state.AddModelError("ServerName", "ServerName is required.");

            if (string.IsNullOrEmpty(DatabaseName))
                state.AddModelError("DatabaseName", "DatabaseName is required.");

            if (!string.IsNullOrEmpty(Username) && string.IsNullOrEmpty(Password))
                state.AddModelError("Password", "Password is required.");

            return state.IsValid;
        }
    }
}
