/*
 * Fires a trigger from the result of a SQL command. Pulse reads the stored XML configuration,
 * expands tokens, opens a connection for the chosen provider and turns the scalar result into a
 * long. Both TransformMessage overloads pass the data through UpdateConnectionLibrarySettings. So
 * when a connection library key is set, the provider and connection string come from the library
 * entry instead of the saved values. Database command failures are logged and yield 0.
 */
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Web;
using System.Xml;
using Microsoft.Data.SqlClient;
using Belverel.Console.Library;
using Belverel.Console.Library.Configuration;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Designer;
using Belverel.Console.Library.Handlers;
using Belverel.Console.Library.Interfaces;

namespace Belverel.Console.Triggers
{
    [Designer(DisplayName = "SQL Trigger", Description = "Trigger that runs when a SQL Command returns a different DateTime value.")]
    public class SqlTrigger : TriggerHandler, ITriggerData<SqlTriggerData>
    {
        /// <summary>
        /// Returns the scalar as a number, or 0 when the command yields null, DBNull or no rows, or
        /// throws a DbException. pTrigger and cTrigger are not used by this trigger.
        /// </summary>
        protected override long Pulse(DateTime pTrigger, DateTime cTrigger)
        {
            var tokeniser = new Tokeniser(Settings, SecurityService);

            var r = TransformMessage(Trigger.ConfigurationData);
            
            // The provider is expanded before the connection string because the Odbc flag passed
            // to SecureSqlConnectionString below is computed from the expanded value.
            r.ConnectionProvider = tokeniser.Expand(r.ConnectionProvider, Tokens);
            
            r.ConnectionString = new SecureSqlConnectionString(
                SecurityServiceForDataSync,
                tokeniser.Expand(r.ConnectionString, Tokens),
                r.ConnectionProvider.Equals("Odbc", StringComparison.OrdinalIgnoreCase)
                ).GetConnectionString();
          
            r.CommandTimeOut = tokeniser.Expand(r.CommandTimeOut, Tokens);
            r.Command = tokeniser.Expand(r.Command, Tokens);

            try
            {
                using (var conn = GetConnection(r.ConnectionProvider, r.ConnectionString))
                {
                    if (conn.State != ConnectionState.Open)
                        conn.Open();

                    using (var cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = r.Command;
                        cmd.CommandType = CommandType.Text;
                        // An unset (null) timeout string converts to 0. Text that is not an
                        // integer throws FormatException, which the DbException handler below does
                        // not catch.
                        cmd.CommandTimeout = Convert.ToInt32(r.CommandTimeOut, CultureInfo.InvariantCulture);

                        var scalar = cmd.ExecuteScalar();

                        if (scalar != null && scalar != DBNull.Value)
                        {
                            // An integral result, such as the number 42 or the text "42", is
                            // returned as is. Any other value must convert to DateTime and is
                            // returned as its UTC file time (100-nanosecond ticks since 1601).
                            // Otherwise Convert.ToDateTime throws outside the DbException handler.
                            if (long.TryParse(scalar.ToString(), out var sValue))
                            {
                                return sValue;
                            }

                            return Convert.ToDateTime(scalar).ToFileTimeUtc();
                        }
                    }
                }
            }
            catch (System.Data.Common.DbException sqle)
            {
                LogService.LogEvent(LogSeverity.Error, "SqlTrigger.Pulse", r.Command, sqle.ToString());
            } 
            
            return 0;
        }

        /// <summary>
        /// Matches the provider name exactly and case-sensitively. "OleDb" and "Odbc" get their own
        /// connection classes, and every other value, including "SqlClient" and null, gets a
        /// SqlConnection.
        /// </summary>
        private IDbConnection GetConnection(string connectionProvider, string connectionString)
        {
            switch (connectionProvider)
            {
                case "OleDb":
                    return new System.Data.OleDb.OleDbConnection(connectionString);
                case "Odbc":
                    return new System.Data.Odbc.OdbcConnection(connectionString);
                default:
                    return new SqlConnection(connectionString);
            }
        }

        /// <summary>
        /// Refreshes the data from the connection library first, which also changes the caller's
        /// object, then writes the stored XML form. "[NotSet]" becomes an empty RegistryKey,
        /// strings are HTML-encoded, the timeout is written unencoded and the command becomes the
        /// element content.
        /// </summary>
        public string TransformMessage(SqlTriggerData message)
        {
            message = UpdateConnectionLibrarySettings(ConnectionLibrary, message);

            return string.Format("<Trigger RegistryKey=\"{0}\" ConnectionProvider=\"{1}\" ConnectionString=\"{2}\" CommandTimeOut=\"{3}\">{4}</Trigger>",
                message.ConnectionLibrary == "[NotSet]" ? string.Empty : HttpUtility.HtmlEncode(message.ConnectionLibrary),
                HttpUtility.HtmlEncode(message.ConnectionProvider),
                HttpUtility.HtmlEncode(message.ConnectionString),
                message.CommandTimeOut,
                HttpUtility.HtmlEncode(message.Command));
        }

        /// <summary>
        /// Parses only the first element named Trigger, in any letter case; an empty or null
        /// message gives a new SqlTriggerData. The result is then refreshed from the connection
        /// library, so a library key overrides the parsed provider and connection string.
        /// </summary>
        public SqlTriggerData TransformMessage(string message)
        {
            var r = new SqlTriggerData();

            if (!string.IsNullOrEmpty(message))
            {
                using (var sr = new StringReader(message))
                {
                    // A null XmlResolver stops the reader from resolving external resources such
                    // as DTDs.
                    XmlReader reader = new XmlTextReader(sr) { XmlResolver = null };
                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            if (reader.Name.Equals("Trigger", StringComparison.OrdinalIgnoreCase))
                            {
                                r.ConnectionLibrary = HttpUtility.HtmlDecode(XmlHelper.GetAttributeVal<string>(reader, "RegistryKey"));
                                r.ConnectionProvider = HttpUtility.HtmlDecode(XmlHelper.GetAttributeVal<string>(reader, "ConnectionProvider"));
                                r.ConnectionString = HttpUtility.HtmlDecode(XmlHelper.GetAttributeVal<string>(reader, "ConnectionString"));
                                r.CommandTimeOut = XmlHelper.GetAttributeVal<string>(reader, "CommandTimeOut");
                                // ReadInnerXml returns the content as markup with entities still
                                // escaped, so HtmlDecode restores the command text that the writer
                                // encoded.
                                r.Command = HttpUtility.HtmlDecode(reader.ReadInnerXml());
                                break;
                            }
                        }
                    }
                }
            }

            return UpdateConnectionLibrarySettings(ConnectionLibrary, r);
        }

        /// <summary>
        /// Changes and returns the same instance. With no library key it does nothing. With a key
        /// that has no registry entry it logs an error and leaves the values unchanged. Otherwise
        /// it maps the entry's DataType to a provider name, where both the SQL and OleDb readers
        /// map to "OleDb", and keeps the old provider for any other DataType.
        /// </summary>
        private SqlTriggerData UpdateConnectionLibrarySettings(IConnectionLibraryService connectionLibraryService, SqlTriggerData value)
        {
            if (!string.IsNullOrEmpty(value.ConnectionLibrary))
            {
                var r = connectionLibraryService.ConnectionRegistryItemGet(value.ConnectionLibrary);

                if (r == null)
                {
                    LogService.LogEvent(LogSeverity.Error, "SqlTrigger.ConnectionLibraryDoesNotExist", value.ConnectionLibrary, null);
                    return value;
                }

                //SQL Provider
                if (r.DataType == "Belverel.DataSync.Providers.SQL.SqlDataSourceReader, Belverel.DataSync.Providers" ||
                    r.DataType == "Belverel.DataSync.Providers.OleDb.OleDbDataSourceReader, Belverel.DataSync.Providers")
                {
                    value.ConnectionProvider = "OleDb";
                }
                else
                
                //SQLClient mode Provider
                if (r.DataType == "Belverel.DataSync.Providers.SQLClient.SqlDataSourceReader, Belverel.DataSync.Providers")
                {
                    value.ConnectionProvider = "SqlClient";
                }
                else
                
                //Odbc Provider
                if (r.DataType == "Belverel.DataSync.Providers.Odbc.OdbcDataSourceReader, Belverel.DataSync.Providers")
                {
                    value.ConnectionProvider = "Odbc";
                }

                // The connection string is replaced even when the DataType was not recognised. It
                // becomes null if the entry has no ConnectionString parameter.
                value.ConnectionString = r.GetParameter("ConnectionString")?.Value;
            }

            return value;
        }
    }
}
