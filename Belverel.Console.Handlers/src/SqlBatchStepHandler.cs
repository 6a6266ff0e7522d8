/*
 * Runs a block of SQL text, typed in or read from a file, as a series of statements over a SQL
 * Server, OLE DB or ODBC connection. Execute rebuilds the step data from its stored XML and
 * expands tokens. It then splits the batch on the separator line and runs each piece in order,
 * optionally inside one transaction that is rolled back on the first failure. Both
 * TransformMessage overloads pass through UpdateConnectionLibrarySettings, which can replace the
 * provider and connection string from a named library entry.
 */
using Microsoft.Data.SqlClient;
using Belverel.Console.Library;
using Belverel.Console.Library.Designer;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Handlers;
using Belverel.Console.Library.Interfaces;
using System;
using System.Data;
using System.Data.Common;
using System.Data.Odbc;
using System.Data.OleDb;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml;

namespace Belverel.Console.Handlers
{
    [Designer(DisplayName = "SQL Batch", Description = "Executes a SQL Batch against a SQL Database.")]
    public class SqlBatchStepHandler : StepHandler, IStepData<SqlBatchStepData>
    {
        public Type DataType => typeof(SqlBatchStepData);

        public override StepExecuteResult Execute()
        {
            LogService.LogEvent(InstanceID, ProjectID, StepID, LogSeverity.Debug, "SqlBatchStepHandler.Execute", "Start", Name);

            // ConfigurationData is parsed into a fresh data object, so a library entry has already
            // replaced the provider and connection string before tokens are expanded.
            var data = TransformMessage(ConfigurationData);

            data.ConnectionProvider = Tokeniser.Expand(data.ConnectionProvider);
            // The provider is expanded first because the connection string wrapper is told, by a
            // comparison without case, whether it is building an ODBC string.
            data.ConnectionString = new SecureSqlConnectionString(SecurityServiceForDataSync, Tokeniser.Expand(data.ConnectionString, Tokens), data.ConnectionProvider.Equals("Odbc", StringComparison.OrdinalIgnoreCase)).GetConnectionString();
            data.Batch = Tokeniser.Expand(data.Batch, Tokens);
            data.BatchFileName = Tokeniser.Expand(data.BatchFileName, Tokens);
            data.CommandTimeOut = Tokeniser.Expand(data.CommandTimeOut, Tokens);

            // A batch file name wins: the file's text replaces any inline batch.
            if(!string.IsNullOrEmpty(data.BatchFileName))
                data.Batch = File.ReadAllText(data.BatchFileName);

            // Make sure the batch ends in a new line.
            data.Batch = data.Batch + "\n";

            // Split the batch on the batch terminator
            var words = Regex.Split(data.Batch, $"\\n{data.StatementSeperator}\\s*?\\r|\\n{data.StatementSeperator}\\s*?\\n|\\n{data.StatementSeperator}\\s*?\\z", RegexOptions.IgnoreCase | RegexOptions.Multiline);

            using (var connection = GetConnection(data.ConnectionProvider, data.ConnectionString))
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();

                IDbTransaction transaction = null;

                // With transactions on, every statement is enlisted in this one transaction, which
                // is committed only after the last piece succeeds.
                if (BooleanHelper.GetBoolValue(data.UseTransaction))
                    transaction = connection.BeginTransaction();

                // words holds the pieces between separator lines. A separator must follow a line
                // break, may be followed only by whitespace before a line end or the end of text,
                // and is matched without case. Example: "SELECT 1\nGO\nSELECT 2" plus the added
                // newline splits into "SELECT 1" and "SELECT 2\n".
                for (var i = 0; i < words.Length; i++)
                {
                    var statement = words[i];

                    // Check for USE statement
                    var m = Regex.Match(statement.Trim(), @"^USE ([\[\]\w]+)", RegexOptions.IgnoreCase | RegexOptions.Multiline);
                    var startTime = DateTime.UtcNow;

                    if (m.Success)
                    {
                        // Brackets are stripped from the name, and the match index refers to the
                        // trimmed text, so the remainder is cut from that same text. Example: "USE
                        // [Sales]\nSELECT 1" switches to Sales and leaves "\nSELECT 1" to run.
                        var newDatabase = m.Result("$1").Replace("[", "").Replace("]", "");
                        connection.ChangeDatabase(newDatabase);

                        LogService.LogEvent(InstanceID, ProjectID, StepID, LogSeverity.Debug, "SqlBatchStepHandler.Execute", "Database Changed", newDatabase);

                        // Get rid of the USE statement.
                        statement = statement.Trim().Substring(m.Index + m.Length);
                    }

                    // Make sure there is something to do
                    if (statement.Trim().Length > 0)
                    {
                        // Execute the command
                        try
                        {
                            using (var c = connection.CreateCommand())
                            {
                                c.CommandText = statement.Trim();
                                c.CommandType = CommandType.Text;
                                // The timeout text is parsed for each statement inside the try, so
                                // a non-numeric value fails the first statement and is reported
                                // like any SQL error.
                                c.CommandTimeout = Convert.ToInt32(data.CommandTimeOut, CultureInfo.InvariantCulture);
                                
                                if(BooleanHelper.GetBoolValue(data.UseTransaction) && transaction != null)
                                    c.Transaction = transaction;

                                c.ExecuteNonQuery();
                            }

                            // i is the position in words, so pieces skipped as empty, such as a
                            // lone USE, leave gaps in the Statement(i) numbering.
                            if (BooleanHelper.GetBoolValue(data.LogEachStatement))
                                LogService.LogEvent(InstanceID, ProjectID, StepID, LogSeverity.Debug, "SqlBatchStepHandler.Execute", $"Statement({i})", statement.Trim(), startTime, DateTime.UtcNow);
                        }
                        catch (Exception ex)
                        {
                            // On failure, the statement text and the error message are logged as
                            // two separate Error entries with the same timing.
                            LogService.LogEvent(InstanceID, ProjectID, StepID, LogSeverity.Error, "SqlBatchStepHandler.Execute", $"Statement({i})", statement.Trim(), startTime, DateTime.UtcNow);
                            LogService.LogEvent(InstanceID, ProjectID, StepID, LogSeverity.Error, "SqlBatchStepHandler.Execute", "Error Message", ex.Message, startTime, DateTime.UtcNow);

                            // Rolling back undoes every earlier statement in the batch; without a
                            // transaction, those statements stay applied.
                            if(BooleanHelper.GetBoolValue(data.UseTransaction) && transaction != null)
                                transaction.Rollback();

                            throw new StepExecutionException(ex.Message, ex);
                        }
                    }
                }

                if (BooleanHelper.GetBoolValue(data.UseTransaction) && transaction != null)
                    transaction.Commit();
            }

            return StepExecuteResult.Success;
        }

        /// <summary>
        /// Provider names are matched exactly, with case; anything else, including null, gets a
        /// SqlConnection. OleDb throws PlatformNotSupportedException outside Windows.
        /// </summary>
        private IDbConnection GetConnection(string connectionProvider, string connectionString)
        {
            switch (connectionProvider)
            {
                case "OleDb":
                    if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                    {
                        return new OleDbConnection(connectionString);
                    }

                    throw new PlatformNotSupportedException();
                case "Odbc":
                    return new OdbcConnection(connectionString);
                default:
                    return new SqlConnection(connectionString);
            }
        }

        /// <summary>
        /// Writes one Command element. Text fields are HTML-encoded, the timeout and both flags are
        /// written as they are, the batch becomes the content, and a [NotSet] library becomes an
        /// empty RegistryKey. The separator is not written, so a step read back gets the
        /// constructor's GO.
        /// </summary>
        public string TransformMessage(SqlBatchStepData message)
        {
            message = UpdateConnectionLibrarySettings(ConnectionLibrary, message);

            return $"<Command RegistryKey=\"{(message.ConnectionLibrary == "[NotSet]" ? string.Empty : HttpUtility.HtmlEncode(message.ConnectionLibrary))}\" ConnectionProvider=\"{HttpUtility.HtmlEncode(message.ConnectionProvider)}\" ConnectionString=\"{HttpUtility.HtmlEncode(message.ConnectionString)}\" CommandTimeOut=\"{message.CommandTimeOut}\" UseTransaction=\"{message.UseTransaction}\" LogEachStatement=\"{message.LogEachStatement}\" BatchFileName=\"{HttpUtility.HtmlEncode(message.BatchFileName)}\">{HttpUtility.HtmlEncode(message.Batch)}</Command>";
        }

        /// <summary>
        /// Reads the first Command element, matched without case; fields it does not set keep the
        /// constructor defaults, and an empty message yields only those defaults.
        /// </summary>
        public SqlBatchStepData TransformMessage(string message)
        {
            SqlBatchStepData data = new SqlBatchStepData();
            if(!string.IsNullOrEmpty(message))
            {
                using (StringReader sreader = new StringReader(message))
                {
                    XmlReader xd = new XmlTextReader(sreader) { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
                    while (xd.Read())
                    {
                        if (xd.NodeType == XmlNodeType.Element && xd.Name.Equals("Command", StringComparison.OrdinalIgnoreCase))
                        {
                            data.ConnectionLibrary = HttpUtility.HtmlDecode(XmlHelper.GetAttributeVal<string>(xd, "RegistryKey"));
                            data.ConnectionProvider = HttpUtility.HtmlDecode(XmlHelper.GetAttributeVal<string>(xd, "ConnectionProvider"));
                            data.ConnectionString = HttpUtility.HtmlDecode(XmlHelper.GetAttributeVal<string>(xd, "ConnectionString"));
                            data.CommandTimeOut = XmlHelper.GetAttributeVal<string>(xd, "CommandTimeOut");
                            data.UseTransaction = XmlHelper.GetAttributeVal<string>(xd, "UseTransaction");
                            data.LogEachStatement = XmlHelper.GetAttributeVal<string>(xd, "LogEachStatement");
                            data.BatchFileName = HttpUtility.HtmlDecode(XmlHelper.GetAttributeVal<string>(xd, "BatchFileName"));
                            // ReadInnerXml returns the content with its entities still escaped, so
                            // HtmlDecode restores the text. Example: a<b is stored as a&lt;b and
                            // read back as a<b.
                            data.Batch = HttpUtility.HtmlDecode(xd.ReadInnerXml());
                            break;
                        }
                    }
                }
            }

            return UpdateConnectionLibrarySettings(ConnectionLibrary, data);
        }

        /// <summary>
        /// Acts only when a library key is set, and a missing entry is logged and left unchanged.
        /// The SQL and OLE DB reader types map to OleDb, the ODBC reader maps to Odbc, and other
        /// types keep the current provider. The connection string becomes the entry's
        /// ConnectionString parameter, or null if that parameter is absent.
        /// </summary>
        private SqlBatchStepData UpdateConnectionLibrarySettings(IConnectionLibraryService connectionLibraryService, SqlBatchStepData value)
        {
            if (!string.IsNullOrEmpty(value.ConnectionLibrary))
            {
                var connectionProfile = connectionLibraryService.ConnectionRegistryItemGet(value.ConnectionLibrary);

                if (connectionProfile == null)
                {
                    LogService.LogEvent(LogSeverity.Error, "SqlBatchStepHandler.ConnectionLibraryDoesNotExist", value.ConnectionLibrary, null);
                    return value;
                }

                if (connectionProfile.DataType == "Belverel.DataSync.Providers.SQL.SqlDataSourceReader, Belverel.DataSync.Providers" || connectionProfile.DataType == "Belverel.DataSync.Providers.OleDb.OleDbDataSourceReader, Belverel.DataSync.Providers")
                {
                    value.ConnectionProvider = "OleDb";
                }

                if (connectionProfile.DataType == "Belverel.DataSync.Providers.Odbc.OdbcDataSourceReader, Belverel.DataSync.Providers")
                {
                    value.ConnectionProvider = "Odbc";
                }

                value.ConnectionString = connectionProfile.GetParameter("ConnectionString")?.Value;
            }

            return value;
        }
    }
}
