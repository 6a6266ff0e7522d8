/*
 * Holds the form state for a SQL Server connection made through Microsoft.Data.SqlClient, mapping
 * one stored ConnectionString parameter onto separate server, database, credential, encryption and
 * authentication fields. The registry constructor reads the string with SqlConnectionStringBuilder
 * and infers SQL password authentication for legacy strings that give a user id without integrated
 * security. GetConnectionParameters rebuilds the string from the fields and stores the
 * SafeConnectionString of a SecureSqlConnectionString built from it. IsValid adds field errors on
 * top of the base checks.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Microsoft.Data.SqlClient;
using Belverel.Console.Library;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Interfaces;
using Belverel.Console.Web.Library.ViewModels;

namespace Belverel.Console.Web.Library.ConnectionViewModels
{
    public class ConnectionSQLClientServerViewModel : ConnectionGenericViewModel
    {
        public ConnectionSQLClientServerViewModel()
        {

        }

        public ConnectionSQLClientServerViewModel(RegistryItemViewModel model, ConnectionRegistryItem connection)
        {
            RegistryItem = model;

            foreach (var parameter in connection.Parameters)
            {
                // Parameters other than ConnectionString are ignored.
                if (parameter.Name == "ConnectionString")
                {
                    var builder = new SqlConnectionStringBuilder(parameter.Value);

                    ServerName = builder.DataSource;
                    DatabaseName = builder.InitialCatalog;
                    Username = builder.UserID;
                    Password = builder.Password;
                    Encrypt = builder.Encrypt;
                    TrustServerCertificate = builder.TrustServerCertificate;
                    AuthenticationType = builder.Authentication;

                    // AuthenticationType.NotSpecified is a special case for legacy connection strings, detect from IntegratedSecurity and UserID
                    if (AuthenticationType == SqlAuthenticationMethod.NotSpecified)
                    {
                        // Integrated security keeps NotSpecified, which GetAuthenticationTypeOptions
                        // offers as Windows Integrated Security.
                        if (!builder.IntegratedSecurity && !string.IsNullOrEmpty(Username))
                        {
                            AuthenticationType = SqlAuthenticationMethod.SqlPassword;
                        }
                    }

                    if (!IsPasswordAuthenticationType())
                    {
                        builder.UserID = "";
                        builder.Password = "";
                    }
                }
            }
        }

        public override Dictionary<string, string> GetConnectionParameters(Dictionary<string, string> parameters, ISecurityService securityService)
        {
            var connString = new SqlConnectionStringBuilder();
            connString.DataSource = ServerName;
            connString.InitialCatalog = DatabaseName;

            // Empty credentials are left out of the string rather than written as empty values.
            if (!string.IsNullOrEmpty(Username))
            {
                connString.UserID = Username;
            }
            if (!string.IsNullOrEmpty(Password))
            {
                connString.Password = Password;
            }

            // The checkbox maps to Mandatory when ticked and Optional when not.
            connString.Encrypt = Encrypt ? SqlConnectionEncryptOption.Mandatory : SqlConnectionEncryptOption.Optional;
            connString.TrustServerCertificate = TrustServerCertificate;
            connString.Authentication = AuthenticationType;
            // NotSpecified is the Windows Integrated Security option, so it turns integrated
            // security on. On reload, this is how the constructor keeps it apart from SQL password
            // authentication.
            if (AuthenticationType == SqlAuthenticationMethod.NotSpecified)
            {
                connString.IntegratedSecurity = true;
            }

            parameters["ConnectionString"] = new SecureSqlConnectionString(securityService, connString.ConnectionString).SafeConnectionString;

            return parameters;
        }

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

        /// <summary>
        /// Values are enum names, so the posted choice binds to AuthenticationType. NotSpecified
        /// stands for Windows integrated security.
        /// </summary>
        public IEnumerable<SelectListItem> GetAuthenticationTypeOptions()
        {
            yield return new SelectListItem { Text = "Windows Integrated Security", Value = SqlAuthenticationMethod.NotSpecified.ToString() };
            yield return new SelectListItem { Text = "SQL Server Authentication", Value = SqlAuthenticationMethod.SqlPassword.ToString() };
            yield return new SelectListItem { Text = "Azure Active Directory - Password", Value = SqlAuthenticationMethod.ActiveDirectoryPassword.ToString() };
            yield return new SelectListItem { Text = "Azure Active Directory - Integrated", Value = SqlAuthenticationMethod.ActiveDirectoryIntegrated.ToString() };
            yield return new SelectListItem { Text = "Azure Active Directory - Service Principal", Value = SqlAuthenticationMethod.ActiveDirectoryServicePrincipal.ToString() };
            yield return new SelectListItem { Text = "Azure Active Directory - Managed Identity", Value = SqlAuthenticationMethod.ActiveDirectoryManagedIdentity.ToString() };
        }

        [Required]
        public string ServerName { get; set; }
        [Required]
        public string DatabaseName { get; set; }
        public string Username { get; set; }
        [AllowHtml]
        public string Password { get; set; }
        /// <summary>
        /// A new model starts with Azure AD integrated authentication, encryption on and the server
        /// certificate trusted.
        /// </summary>
        public SqlAuthenticationMethod AuthenticationType { get; set; } = SqlAuthenticationMethod.ActiveDirectoryIntegrated;
        public bool TrustServerCertificate { get; set; } = true;
        public bool Encrypt { get; set; } = true;

        /// <summary>
        /// True for the three methods that carry credentials in User ID and Password.
        /// </summary>
        public bool IsPasswordAuthenticationType()
        {
            switch (AuthenticationType)
            {
                case SqlAuthenticationMethod.SqlPassword:
                case SqlAuthenticationMethod.ActiveDirectoryPassword:
                case SqlAuthenticationMethod.ActiveDirectoryServicePrincipal:
                    return true;
                default:
                    return false;
            }
        }
    }
}
