/*
 * Runs one SQL command text against a database chosen by ADO.NET provider invariant name and logs
 * the affected row count. Both the connection string and the command go through the tokeniser
 * first. The nested ProviderFactoryHelper turns the provider name into a DbProviderFactory: for
 * the SQL Server provider name it creates the Microsoft.Data.SqlClient factory by reflection, and
 * for any other name it asks DbProviderFactories. GetConfig and PutConfig store the provider,
 * connection string and timeout as attributes of a configuration element whose text is the
 * command.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Xml.Linq;
using Belverel.DataSync.Run.Interfaces;
using Belverel.DataSync.Run.Models;
using Belverel.DataSync.Run.UI.Controls;

namespace Belverel.DataSync.Run.Handlers
{
    public class ExecuteSQLStepHandler : Handler
    {
        public string DataProviderName { get; set; } = "System.Data.SqlClient";

        /// <summary>
        /// Filled in the constructor with the InvariantName of each row from GetFactoryClassTable.
        /// </summary>
        public IList<string> DataProviderNames { get; set; } = new List<string>();

        /// <summary>
        /// In seconds; copied to DbCommand.CommandTimeout.
        /// </summary>
        public int CommandTimeOut { get; set; } = 90;

        public ExecuteSQLStepHandler()
        {
            foreach (DataRow row in ProviderFactoryHelper.GetFactoryClassTable().Rows)
            {
                DataProviderNames.Add(row["InvariantName"].ToString());
            }
        }

        public string ConnectionString { get; set; }

        public string Command { get; set; }

        public override StepHandlerControl GetConfigurationUI()
        {
            return new ExecuteSqlControl(this);
        }

        public override StepExecuteResult Execute()
        {
            var expandedConnectionString = ExecutionContext.Tokeniser.Expand(ConnectionString);
            var expandedCommandText = ExecutionContext.Tokeniser.Expand(Command);

            var factory = new ProviderFactoryHelper(DataProviderName);

            // The connection and command are disposed when the step ends, even if ExecuteNonQuery
            // throws; exceptions are not caught here.
            using (var connection = factory.CreateConnection(expandedConnectionString))
            {
                if (connection.State != ConnectionState.Open) connection.Open();

                using (var command = factory.CreateCommand(expandedCommandText, connection))
                {
                    command.CommandTimeout = CommandTimeOut;

                    // The whole text is sent as a single CommandType.Text command, and the logged
                    // number is whatever the provider reports for it.
                    var rows = command.ExecuteNonQuery();
                    ExecutionContext.LogEvent(LogSeverity.Information, "ExecuteSQL", String.Format("Rows Affected {0}", rows), null);

                    return StepExecuteResult.Success;
                }
            }
        }

        /// <summary>
        /// The command becomes the element's text and the other settings become attributes, which
        /// is the shape PutConfig reads back.
        /// </summary>
        public override string GetConfig()
        {
            return new XElement("configuration",
                new ConfigAttribute("DataProvider", DataProviderName),
                new ConfigAttribute("ConnectionString", ConnectionString),
                new ConfigAttribute("CommandTimeout", CommandTimeOut.ToString(CultureInfo.InvariantCulture)),
                Command
              ).ToString();
        }

        public override void PutConfig(Solution solution, string data)
        {
            XmlHelpers.ForEachElement(data, (name, reader) =>
            {
                if (name == "configuration")
                {
                    // A missing DataProvider keeps the current name, but a missing
                    // ConnectionString or CommandTimeout takes whatever GetAttributeOrDefault
                    // returns instead of the current value.
                    DataProviderName = XmlHelpers.GetAttributeOrDefault<string>(reader, "DataProvider") ?? DataProviderName;
                    ConnectionString = XmlHelpers.GetAttributeOrDefault<string>(reader, "ConnectionString");
                    CommandTimeOut = XmlHelpers.GetAttributeOrDefault<int>(reader, "CommandTimeout");
                    // ReadElementContentAsString consumes the element, so it must come after the
                    // attribute reads.
                    Command = reader.ReadElementContentAsString();
                }
            });
        }

        /// <summary>
        /// Parses the connection string with the chosen provider's own keyword rules.
        /// </summary>
        public DbConnectionStringBuilder GetDbConnectionStringBuilder(string providerInvariantName, string connectionString)
        {
            var factory = new ProviderFactoryHelper(providerInvariantName);
            return factory.CreateConnectionStringBuilder(connectionString);
        }
        
        /// <summary>
        /// Wraps the DbProviderFactory for an invariant name. At construction it also works out the
        /// provider's data adapter and command builder types, so later calls can create those by
        /// reflection.
        /// </summary>
        private sealed class ProviderFactoryHelper
        {
            private readonly DbProviderFactory _providerFactory;
            private readonly Type _dataAdapterType;
            private readonly Type _commandBuilderType;
            private string _providerName;
            private string _providerInvariantName;

            public ProviderFactoryHelper(string provideInvariantName)
            {
                // The name is kept as given, but the lookup below uses the cleaned form from
                // GetCleanProviderName.
                SetProviderName(provideInvariantName);

                SetProviderInvariantName(GetCleanProviderName(provideInvariantName));

                if (GetProviderInvariantName() == SqlSchemaNavigator.Database.Providers.SqlClient.SqlServerProvider.NAME)
                {
                    // With throwOnError true this throws if Microsoft.Data.SqlClient can't be
                    // loaded; the factory is then created through its constructor by reflection.
                    var providerType = Type.GetType("Microsoft.Data.SqlClient.SqlClientFactory, Microsoft.Data.SqlClient", true);

                    _providerFactory = providerType.InvokeMember(providerType.Name, BindingFlags.Instance | BindingFlags.Public |
                          BindingFlags.CreateInstance | BindingFlags.NonPublic,
                            null, null, null, CultureInfo.CurrentCulture) as DbProviderFactory;
                }
                else
                {
                    // Throws if no factory is registered under this invariant name.
                    _providerFactory = DbProviderFactories.GetFactory(GetProviderInvariantName());
                }

                _dataAdapterType = GetDataAdapterType();
                _commandBuilderType = GetCommandBuilderType();
            }

            public string GetProviderName()
            {
                return _providerName;
            }

            private void SetProviderName(string providerName)
            {
                _providerName = providerName;
            }

            public string GetProviderInvariantName()
            {
                return _providerInvariantName;
            }

            private void SetProviderInvariantName(string providerInvariantName)
            {
                _providerInvariantName = providerInvariantName;
            }

            /// <summary>
            /// Starts from the registered factory classes and adds one extra row when Npgsql.dll is
            /// in the application directory.
            /// </summary>
            public static DataTable GetFactoryClassTable()
            {
                var dbTable = DbProviderFactories.GetFactoryClasses();

                if (File.Exists(Path.Combine(ProductInfo.ApplicationDirectory, @"Npgsql.dll")))
                {
                    var row = dbTable.NewRow();
                    row["name"] = "Npgsql";
                    row["Description"] = ".NET Framework Data Provider for PostgreSQL";
                    row["InvariantName"] = SqlSchemaNavigator.Database.Providers.SqlClient.SqlServerProvider.NAME;
                    row["AssemblyQualifiedName"] = "Microsoft.Data.SqlClient.SqlClientFactory, Microsoft.Data.SqlClient";
                    dbTable.Rows.Add(row);
                }

                return dbTable;
            }

            public DbConnectionStringBuilder CreateConnectionStringBuilder(string connectionString)
            {
                // Assigning ConnectionString parses the text, so malformed text throws here.
                var builder = _providerFactory.CreateConnectionStringBuilder();
                builder.ConnectionString = connectionString;
                return builder;
            }

            public DbConnection CreateConnection(string connectionString)
            {
                DbConnection connection = _providerFactory.CreateConnection();
                connection.ConnectionString = connectionString;
                return connection;
            }

            public DbCommand CreateEmptyCommand()
            {
                return _providerFactory.CreateCommand();
            }

            public DbCommand CreateCommand(string commandText, DbConnection connection)
            {
                return CreateCommand(commandText, connection, null);
            }

            /// <summary>
            /// Always a plain text command; the transaction may be null.
            /// </summary>
            public DbCommand CreateCommand(string commandText, DbConnection connection, DbTransaction transaction)
            {
                var command = _providerFactory.CreateCommand();

                command.Connection = connection;
                command.Transaction = transaction;
                command.CommandText = commandText;
                command.CommandType = CommandType.Text;

                return command;
            }

            public DbDataAdapter CreateDataAdapter(string commandText, DbConnection connection)
            {
                return CreateDataAdapter(CreateCommand(commandText, connection));
            }

            /// <summary>
            /// Creates a new adapter of the resolved type on each call. If the created object isn't
            /// a DbDataAdapter, the method returns null and no select command is set.
            /// </summary>
            public DbDataAdapter CreateDataAdapter(DbCommand command)
            {
                if (_dataAdapterType == null)
                {
                    throw new ArgumentException("Unable to get DataAdapter type.");
                }

                DbDataAdapter adapter;

                if ((adapter = _dataAdapterType.InvokeMember(_dataAdapterType.Name, BindingFlags.Instance | BindingFlags.Public |
                    BindingFlags.CreateInstance | BindingFlags.NonPublic,
                    null, null, null, CultureInfo.CurrentCulture) as DbDataAdapter) != null)
                {
                    adapter.SelectCommand = command;
                }

                return adapter;
            }

            public DbParameter CreateParameter(string parameterName, DbType dbType)
            {
                DbParameter parameter = _providerFactory.CreateParameter();
                parameter.ParameterName = parameterName;
                parameter.DbType = dbType;
                return parameter;
            }

            public DbParameter CreateParameter(string parameterName, DbType dbType, object value)
            {
                DbParameter parameter = _providerFactory.CreateParameter();
                parameter.ParameterName = parameterName;
                parameter.DbType = dbType;
                parameter.Value = value;
                return parameter;
            }

            public DbParameter CreateParameter(string parameterName, object value)
            {
                DbParameter parameter = _providerFactory.CreateParameter();
                parameter.ParameterName = parameterName;
                parameter.Value = value;
                return parameter;
            }

            /// <summary>
            /// Creates a new builder on each call, and returns null when no builder type was found.
            /// </summary>
            public DbCommandBuilder GetCommandBuilder()
            {
                if (_commandBuilderType == null) return null;

                return (_commandBuilderType.InvokeMember(_commandBuilderType.Name, BindingFlags.Instance | BindingFlags.Public |
                    BindingFlags.CreateInstance | BindingFlags.NonPublic,
                    null, null, null, CultureInfo.CurrentCulture) as DbCommandBuilder);
            }

            public string GetEscapedQuoteText()
            {
                var commandBuilder = GetCommandBuilder();

                return commandBuilder != null
                    ? (_commandBuilderType.InvokeMember("UnquoteIdentifier", BindingFlags.Instance
                                                                             | BindingFlags.NonPublic
                                                                             | BindingFlags.InvokeMethod,
                            null, commandBuilder, new object[] { 1 }) as string)
                        ?.Replace("*/", string.Empty)
                     : null;
            }

            public string GetQuotePrefix()
            {
                var commandBuilder = GetCommandBuilder();

                return commandBuilder?.QuotePrefix;
            }

            public string GetQuoteSuffix()
            {
                var commandBuilder = GetCommandBuilder();

                return commandBuilder?.QuoteSuffix;
            }

            /// <summary>
            /// Prefers the factory's own adapter. If the factory returns null, it falls back to the
            /// first exported type in the factory's assembly that derives from DbDataAdapter, and
            /// returns null if there is none.
            /// </summary>
            private Type GetDataAdapterType()
            {
                var factoryDataAdapter = _providerFactory.CreateDataAdapter();

                if (factoryDataAdapter != null)
                {
                    return factoryDataAdapter.GetType();
                }

                foreach (Type type in _providerFactory.GetType().Assembly.ExportedTypes)
                {
                    if (type.IsSubclassOf(typeof(DbDataAdapter)))
                    {
                        return type;
                    }
                }

                return null;
            }

            /// <summary>
            /// Uses the same fallback as GetDataAdapterType, applied to DbCommandBuilder.
            /// </summary>
            private Type GetCommandBuilderType()
            {
                var factoryBuilder = _providerFactory.CreateCommandBuilder();

                if (factoryBuilder != null)
                {
                    return factoryBuilder.GetType();
                }

                foreach (Type type in _providerFactory.GetType().Assembly.ExportedTypes)
                {
                    if (type.IsSubclassOf(typeof(DbCommandBuilder)))
                    {
                        return type;
                    }
                }

                return null;
            }

            /// <summary>
            /// Returns the text between the last '.' and a later last '/', and otherwise the input
            /// unchanged. E.g. "Vendor.Data.Provider/Extra" has its last '.' at 11 and '/' at 20,
            /// giving "Provider". "System.Data.SqlClient" has no '/' and comes back as is, as does
            /// a name whose only '.' is at index 0 or with nothing between the two marks.
            /// </summary>
            private static string GetCleanProviderName(string providerInvariantName)
            {
                if (!string.IsNullOrWhiteSpace(providerInvariantName))
                {
                    var endPos = providerInvariantName.LastIndexOf('/');
                    var startPos = providerInvariantName.LastIndexOf('.');

                    if (startPos > 0)
                    {
                        if (endPos > startPos)
                        {
                            if (endPos - startPos > 1)
                            {
                                return providerInvariantName.Substring(startPos + 1, endPos - startPos - 1);
                            }
                        }
                    }
                }

                return providerInvariantName;
            }
        }
    }
}
