/*
 * Holds the form state for a SQL Server connection made through an OLE DB provider, mapping one
 * stored ConnectionString parameter onto separate fields. The registry constructor first sets TCP
 * and a provider chosen from the registry as defaults. It then splits the stored string on
 * semicolons outside quoted values and copies recognized keywords, matched without regard to case,
 * into the fields. GetConnectionParameters writes either an integrated security string or a user
 * id and password string, depending on whether Username is empty, and stores the
 * SafeConnectionString of a SecureSqlConnectionString built from it. The static lists feed the
 * provider and network library choices.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Microsoft.Win32;
using Belverel.Console.Library;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Interfaces;
using Belverel.Console.Web.Library.ViewModels;

namespace Belverel.Console.Web.Library.ConnectionViewModels
{
    public class ConnectionSQLServerViewModel : ConnectionGenericViewModel
    {
        public ConnectionSQLServerViewModel()
        {
            
        }

        public ConnectionSQLServerViewModel(RegistryItemViewModel model, ConnectionRegistryItem connection)
        {
            RegistryItem = model;
            // Defaults are applied before parsing, so a stored string without Network Library or
            // Provider keeps TCP and the detected provider.
            NetworkLibrary = "DBMSSOCN"; //TCP
            // MSOLEDBSQL is chosen only when its registry key can be opened; otherwise the older
            // SQLOLEDB is used.
            Provider = IsMSOLEDBSQLInstalled() ? "MSOLEDBSQL" : "SQLOLEDB";

            foreach (var parameter in connection.Parameters)
            {
                if (parameter.Name == "ConnectionString")
                {
                    // Values are split on each ';' outside a quoted value, and empty items are dropped.
                    var parts = (from x in SplitOnUnquotedSemicolons(parameter.Value)
                                 where !string.IsNullOrEmpty(x) // Ignore empty items
                                 select new StringSplit(x, '=')).ToList();

                    // A repeated keyword overwrites the earlier value. Keywords not matched below,
                    // such as Integrated Security, are skipped, because integrated mode is
                    // inferred on save from an empty Username.
                    foreach (var part in parts)
                    {
                        if (part == null || part.Value1 == null) continue;

                        if (part.Value1.Equals("Provider", StringComparison.OrdinalIgnoreCase))
                        {
                            Provider = StripParameterQuotes(part.Value2);
                            continue;
                        }

                        if (part.Value1.Equals("Data Source", StringComparison.OrdinalIgnoreCase))
                        {
                            ServerName = StripParameterQuotes(part.Value2);
                            continue;
                        }

                        if (part.Value1.Equals("Initial Catalog", StringComparison.OrdinalIgnoreCase))
                        {
                            DatabaseName = StripParameterQuotes(part.Value2);
                            continue;
                        }

                        if (part.Value1.Equals("Network Library", StringComparison.OrdinalIgnoreCase))
                        {
                            NetworkLibrary = StripParameterQuotes(part.Value2);
                            continue;
                        }

                        if (part.Value1.Equals("User ID", StringComparison.OrdinalIgnoreCase))
                        {
                            Username = StripParameterQuotes(part.Value2);
                            continue;
                        }

                        if (part.Value1.Equals("Password", StringComparison.OrdinalIgnoreCase))
                        {
                            Password = StripParameterQuotes(part.Value2);
                            continue;
                        }

                        // Both the SqlClient and the OLE DB spellings of the encryption and trust
                        // keywords are accepted.
                        if (part.Value1.Equals("Encrypt", StringComparison.OrdinalIgnoreCase)
                            || part.Value1.Equals("Use Encryption for Data", StringComparison.OrdinalIgnoreCase))
                        {
                            Encrypt = BooleanHelper.GetBoolValue(part.Value2);
                            continue;
                        }

                        if (part.Value1.Equals("TrustServerCertificate", StringComparison.OrdinalIgnoreCase)
                            || part.Value1.Equals("Trust Server Certificate", StringComparison.OrdinalIgnoreCase))
                        {
                            TrustServerCertificate = BooleanHelper.GetBoolValue(part.Value2);
                            continue;
                        }
                    }
                }
            }
        }

        public override Dictionary<string, string> GetConnectionParameters(Dictionary<string, string> parameters, ISecurityService securityService)
        {
            // An empty Username selects Windows integrated security, and any Password the form
            // holds is then not written.
            if (string.IsNullOrEmpty(Username))
            {
                var connectionString = new Dictionary<string, string>
                {
                    { "Provider", Provider },
                    { "Data Source", ServerName },
                    { "Initial Catalog", DatabaseName },
                    { "Integrated Security", "SSPI" },
                    { "Trusted_Connection", true.ToString() },
                    { "Network Library", NetworkLibrary }
                };

                // When Encrypt is off, neither the encryption nor the trust keyword is saved, so
                // on reload both flags come back false.
                if (Encrypt)
                {
                    connectionString["Use Encryption for Data"] = true.ToString();
                    connectionString["Trust Server Certificate"] = TrustServerCertificate.ToString();
                }

                parameters["ConnectionString"] = new SecureSqlConnectionString(securityService, connectionString).SafeConnectionString;
            } else {
                var connectionString = new Dictionary<string, string>
                {
                    { "Provider", Provider },
                    { "Data Source", ServerName },
                    { "Initial Catalog", DatabaseName },
                    { "User ID", Username },
                    { "Password", Password },
                    { "Network Library", NetworkLibrary }
                };

                if (Encrypt)
                {
                    connectionString["Use Encryption for Data"] = true.ToString();
                    connectionString["Trust Server Certificate"] = TrustServerCertificate.ToString();
                }

                parameters["ConnectionString"] = new SecureSqlConnectionString(securityService, connectionString).SafeConnectionString;
            }

            return parameters;
        }

        /// <summary>
        /// Builds a new SelectList on each access, using the SelectListItem properties Value and
        /// Text as value and display fields.
        /// </summary>
        public static SelectList ProviderList => new SelectList(
            new[]
            {
                new SelectListItem { Text = "SQLOLEDB", Value = "SQLOLEDB" },
                new SelectListItem { Text = "MSOLEDBSQL", Value = "MSOLEDBSQL" },
                new SelectListItem { Text = "MSOLEDBSQL19", Value = "MSOLEDBSQL19" },
                new SelectListItem { Text = "SQLNCLI11", Value = "SQLNCLI11" }
            },
            "Value",
            "Text");

        /// <summary>
        /// Values are the codes written under Network Library, and DBMSSOCN is the TCP default set
        /// in the constructor.
        /// </summary>
        public static SelectList NetworkLibraryItems => new SelectList(new[] {
                new SelectListItem { Text = "Named Pipes [DBNMPNTW]", Value = "DBNMPNTW" },
                new SelectListItem { Text = "Windows Sockets(TCP/ IP) [DBMSSOCN]", Value = "DBMSSOCN" },
                new SelectListItem { Text = "Multi protocol [DBMSRPCN]", Value = "DBMSRPCN" },
                new SelectListItem { Text = "NWLink SPX/IPX [BMSSPXN]", Value = "BMSSPXN" },
                new SelectListItem { Text = "Apple Talk [DBMSADSN]", Value = "DBMSADSN" },
                new SelectListItem { Text = "Banyan Vines [DBMSVINN]", Value = "DBMSVINN" }
            },
            "Value",
            "Text");

        public override bool IsValid(ModelStateDictionary state)
        {
            base.IsValid(state);

            // You must specify a Server Name
            if (string.IsNullOrEmpty(ServerName))
            {
                state.AddModelError(nameof(ServerName), $"{nameof(ServerName)} is required.");
            }

            // You must specify a Database Name
            if (string.IsNullOrEmpty(DatabaseName))
            {
                state.AddModelError(nameof(DatabaseName), $"{nameof(DatabaseName)} is required.");
            }

            // Password Required Checking
            if (!string.IsNullOrEmpty(Username) && string.IsNullOrEmpty(Password))
            {
                state.AddModelError(nameof(Password), $"{nameof(Password)} is required.");
            }

            return state.IsValid;
        }

        public string ServerName { get; set; }
        public string DatabaseName { get; set; }
        public string NetworkLibrary { get; set; }
        public string Provider { get; set; }
        public string Username { get; set; }
        [AllowHtml]
        public string Password { get; set; }
        /// <summary>
        /// Both default to false on a new model.
        /// </summary>
        public bool TrustServerCertificate { get; set; }
        public bool Encrypt { get; set; }

        /// <summary>
        /// Splits a connection string on ';' characters that are not inside a quoted value.
        /// </summary>
        private static List<string> SplitOnUnquotedSemicolons(string value)
        {
            var items = new List<string>();
            var start = 0;
            // quote holds the open quote character, or '\0' outside a quoted value. atValueStart
            // is true from '=' until the first non-space character, which is the only place a
            // quote can open.
            var quote = '\0';
            var atValueStart = false;
            for (var i = 0; i < value.Length; i++)
            {
                var c = value[i];
                if (quote != '\0')
                {
                    if (c == quote)
                    {
                        // A doubled quote inside a quoted value is an escaped quote, so both
                        // characters are skipped and the value stays open; in Password='it''s;x',
                        // the ';' is not a split point.
                        if (i + 1 < value.Length && value[i + 1] == quote) i++;
                        else quote = '\0';
                    }
                    continue;
                }
                // For example, Password="a;b";User ID=x splits into Password="a;b" and User ID=x,
                // because the first ';' falls inside quotes.
                if (c == ';')
                {
                    items.Add(value.Substring(start, i - start));
                    start = i + 1;
                    atValueStart = false;
                }
                else if (c == '=') atValueStart = true;
                else if (atValueStart && (c == '"' || c == '\''))
                {
                    quote = c;
                    atValueStart = false;
                }
                else if (!char.IsWhiteSpace(c)) atValueStart = false;
            }
            // The tail is always added, so a trailing ';' gives an empty last item and an empty
            // string gives one empty item. The caller drops both.
            items.Add(value.Substring(start));
            return items;
        }

        /// <summary>
        /// Reports whether HKLM\SOFTWARE\Microsoft\MSOLEDBSQL can be opened with execute rights. A
        /// missing key returns null and so false, a SecurityException also yields false, and other
        /// exceptions are not caught.
        /// </summary>
        private bool IsMSOLEDBSQLInstalled()
        {
            try
            {
                // Use the appropriate RegistryKey to verify that the provider is installed.      
                using (var regkey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\MSOLEDBSQL", System.Security.AccessControl.RegistryRights.ExecuteKey))
                {
                    return regkey != null;
                }
            }
            catch (System.Security.SecurityException)
            {
                //The user does not have the permissions required to read from the registry key.
            }
            return false;
        }
    }
}
