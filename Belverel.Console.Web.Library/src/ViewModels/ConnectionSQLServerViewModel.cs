/*
 * Edits an OLE DB connection to SQL Server through separate fields, including the provider and
 * network library, and stores it as one connection string. The constructor first sets defaults,
 * choosing the provider with a registry check, then lets a stored ConnectionString parameter
 * override them. GetConnectionParameters builds an attribute dictionary for either integrated or
 * user/password sign-in and hands it to SecureSqlConnectionString. The static ProviderList and
 * NetworkLibraryItems supply the form's drop-down choices. The encryption keys that
 * GetConnectionParameters writes are among the spellings the constructor reads, so a saved
 * connection loads back into the same fields.
 */
using System.Collections.Generic;
using System.Web.Mvc;
using Belverel.Console.Library;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Interfaces;
using System.Linq;
using System;
using Microsoft.Win32;
using System.Security;

namespace Belverel.Console.Web.Library.ViewModels
{
    public class ConnectionSQLServerViewModel : ConnectionGenericViewModel
    {
        #region Properties

        public string ServerName { get; set; }

        public string DatabaseName { get; set; }

        public string NetworkLibrary { get; set; }

        public string Provider { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }

        public bool TrustServerCertificate { get; set; }

        public bool Encrypt { get; set; }

        #endregion Properties

        #region Constructor

        public ConnectionSQLServerViewModel()
        {
        }

        /// <summary>
        /// Defaults are assigned before parsing, so any Provider or Network Library in the stored
        /// string wins; a string without them keeps DBMSSOCN and the provider chosen from the
        /// registry.
        /// </summary>
        public ConnectionSQLServerViewModel(RegistryItemViewModel model, ConnectionRegistryItem connection)
        {
            RegistryItem = model;
            NetworkLibrary = "DBMSSOCN";
            // MSOLEDBSQL when its registry key exists, otherwise SQLOLEDB; the registry check runs
            // every time the model is built from a stored connection.
            Provider = IsMSOLEDBSQLInstalled() ? "MSOLEDBSQL" : "SQLOLEDB";

            foreach (var item in connection.Parameters)
            {
                // The string is split on ';' with empty segments dropped, and each segment is
                // split on '=' by StringSplit. Keys are compared case-insensitively, and unknown
                // keys such as Integrated Security or Trusted_Connection are ignored.
                if (item.Name == "ConnectionString")
                {
                    var attributes = from x in item.Value.Split(';')
                                     where !string.IsNullOrEmpty(x)
                                     select new StringSplit(x, '=');

                    foreach (var a in attributes)
                    {
                        if (a?.Value1 != null)
                        {
                            // Encrypt and TrustServerCertificate each accept two key spellings, so
                            // this model's own output ('Use Encryption for Data', 'Trust Server
                            // Certificate') loads as well as the compact names.
                            if (a.Value1.Equals("Provider", System.StringComparison.OrdinalIgnoreCase))
                                Provider = StripParameterQuotes(a.Value2);

                            else if (a.Value1.Equals("Data Source", System.StringComparison.OrdinalIgnoreCase))
                                ServerName = StripParameterQuotes(a.Value2);

                            else if (a.Value1.Equals("Initial Catalog", System.StringComparison.OrdinalIgnoreCase))
                                DatabaseName = StripParameterQuotes(a.Value2);

                            else if (a.Value1.Equals("Network Library", System.StringComparison.OrdinalIgnoreCase))
                                NetworkLibrary = StripParameterQuotes(a.Value2);

                            else if (a.Value1.Equals("User ID", System.StringComparison.OrdinalIgnoreCase))
                                Username = StripParameterQuotes(a.Value2);

                            else if (a.Value1.Equals("Password", System.StringComparison.OrdinalIgnoreCase))
                                Password = StripParameterQuotes(a.Value2);

                            else if (a.Value1.Equals("Encrypt", System.StringComparison.OrdinalIgnoreCase) ||
                                     a.Value1.Equals("Use Encryption for Data", System.StringComparison.OrdinalIgnoreCase))
                                Encrypt = BooleanHelper.GetBoolValue(a.Value2);

                            else if (a.Value1.Equals("TrustServerCertificate", StringComparison.OrdinalIgnoreCase) ||
                                     a.Value1.Equals("Trust Server Certificate", StringComparison.OrdinalIgnoreCase))
                                TrustServerCertificate = BooleanHelper.GetBoolValue(a.Value2);
                        }
                    }
                }
            }
        }

        #endregion Constructor


        /// <summary>
        /// Builds a new SelectList on each read, with text equal to value; a stored Provider
        /// outside these four entries has no matching option.
        /// </summary>
        public static SelectList ProviderList
        {
            get
            {
                return new SelectList(new[]
                {
                    new SelectListItem
                    {
                        Text = "SQLOLEDB", Value = "SQLOLEDB"
                    }, 
                    new SelectListItem
                    {
                        Text = "MSOLEDBSQL", Value = "MSOLEDBSQL"
                    }, 
                    new SelectListItem
                    {
                        Text = "MSOLEDBSQL19", Value = "MSOLEDBSQL19"
                    }, 
                    new SelectListItem
                    {
                        Text = "SQLNCLI11", Value = "SQLNCLI11"
                    }, 
                }, "Value", "Text");
            }
        }

        /// <summary>
        /// Choices for NetworkLibrary; each value is the code shown in brackets in its text, and
        /// DBMSSOCN is the one the constructor uses by default.
        /// </summary>
        public static SelectList NetworkLibraryItems
        {
            get
            {
                return new SelectList(new[]
                {
                    new SelectListItem
                    {
                        Text = "Named Pipes [DBNMPNTW]", Value = "DBNMPNTW"
                    }, 
                    new SelectListItem
                    {
                        Text = "Windows Sockets(TCP/ IP) [DBMSSOCN]", Value = "DBMSSOCN"
                    }, 
                    new SelectListItem
                    {
                        Text = "Multi protocol [DBMSRPCN]", Value = "DBMSRPCN"
                    }, 
                    new SelectListItem
                    {
                        Text = "NWLink SPX/IPX [BMSSPXN]", Value = "BMSSPXN"
                    }, 
                    new SelectListItem
                    {
                        Text = "Apple Talk [DBMSADSN]", Value = "DBMSADSN"
                    }, 
                    new SelectListItem
                    {
                        Text = "Banyan Vines [DBMSVINN]", Value = "DBMSVINN"
                    }, 
                }, "Value", "Text");
            }
        }

        /// <summary>
        /// Both branches put Provider, Data Source, Initial Catalog and Network Library in the
        /// dictionary and differ only in the credential entries. Empty fields go in as null values,
        /// and turning the dictionary into the final string is left to SecureSqlConnectionString.
        /// </summary>
        public override Dictionary<string, string> GetConnectionParameters(Dictionary<string, string> parameters, ISecurityService securityService)
        {

            // A blank Username selects Windows sign-in: Integrated Security is set to SSPI and
            // Trusted_Connection to 'True' from bool.ToString, and Password is not included.
            if (string.IsNullOrEmpty(Username))
            {
                var attributes = new Dictionary<string, string>()
                    {
                        {"Provider", Provider },
                        {"Data Source", ServerName },
                        {"Initial Catalog", DatabaseName },
                        {"Integrated Security", "SSPI" },
                        {"Trusted_Connection", true.ToString() },
                        {"Network Library", NetworkLibrary}
                    };

                // With Encrypt on, "Trust Server Certificate" follows the TrustServerCertificate
                // setting.
                if (Encrypt)
                {
                    // Uses the long key spellings. With Encrypt off neither key is added, so
                    // TrustServerCertificate is not kept in the saved string.
                    attributes["Use Encryption for Data"] = true.ToString();
                    attributes["Trust Server Certificate"] = TrustServerCertificate.ToString();
                }

                parameters["ConnectionString"] = new SecureSqlConnectionString(securityService, attributes).SafeConnectionString;
            }
            else
            {
                // User/password sign-in; Password goes in as entered, and IsValid is what makes
                // sure it is present.
                var attributes = new Dictionary<string, string>()
                    {
                        {"Provider", Provider },
                        {"Data Source", ServerName },
                        {"Initial Catalog", DatabaseName },
                        {"User ID", Username },
                        {"Password", Password },
                        {"Network Library", NetworkLibrary}
                    };

                // Same encryption entries as the integrated branch: for example, Encrypt on with
                // TrustServerCertificate off adds 'Use Encryption for Data'='True' and 'Trust
                // Server Certificate'='False'.
                if (Encrypt)
                {
                    attributes["Use Encryption for Data"] = true.ToString();
                    attributes["Trust Server Certificate"] = TrustServerCertificate.ToString();
                }

                parameters["ConnectionString"] = new SecureSqlConnectionString(securityService, attributes).SafeConnectionString;
            }

            return parameters;
        }

        /// <summary>
        /// ServerName and DatabaseName are required, and Password is required only when Username is
        /// set; Provider and NetworkLibrary are not checked.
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

        /// <summary>
        /// Opens the MSOLEDBSQL key under HKEY_LOCAL_MACHINE with ExecuteKey rights and reports
        /// whether it exists; OpenSubKey returns null for a missing key. Only SecurityException is
        /// caught and treated as not installed, so any other exception propagates into the
        /// constructor.
        /// </summary>
        private bool IsMSOLEDBSQLInstalled()
        {
            try
            {
                using (var regKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\MSOLEDBSQL", System.Security.AccessControl.RegistryRights.ExecuteKey))
                {
                    return regKey != null;
                }
            }
            catch (SecurityException) { }

            return false;
        }
    }
}
