/*
 * Wraps a DbProviderFactory chosen by provider name and creates connections, commands, parameters,
 * data adapters and command builders from it. The constructor resolves the name. It instantiates
 * the Oracle managed and Microsoft.Data.SqlClient factories by reflection, asks
 * DbProviderFactories for any other name, and then records which DbDataAdapter and
 * DbCommandBuilder types the provider offers. Those two types are later instantiated by
 * reflection, and a command builder supplies the provider's parameter placeholder format and
 * identifier quotes. A static method lists the registered providers plus the two reflection-loaded
 * ones when their assemblies are in the application directory.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace Belverel.DataSync.Providers.Ado
{
    /// <summary>
    /// AdoDbProviderFactory Handles the Creation of the DataBase Specific ADO.NET provider objects
    /// </summary>
    public class AdoDbProviderFactory
    {
        private readonly DbProviderFactory _provider;
        /// <summary>
        /// Found once in the constructor; null when the provider offers neither an adapter nor an
        /// exported DbDataAdapter subclass, in which case CreateDataAdapter throws.
        /// </summary>
        private readonly Type _dataAdapterType;
        /// <summary>
        /// When null, CreateCommandBuilder, ParameterMarkerFormat, QuotePrefix and QuoteSuffix all
        /// return null.
        /// </summary>
        private readonly Type _commandBuilderType;

        /// <summary>
        /// Provider Name this factory instance uses
        /// </summary>
        public string ProviderName { get; private set; }

        /// <summary>
        /// Provider Invariant Name this factory instance uses
        /// </summary>
        public string ProviderInvariantName { get; private set; }

        /// <summary>
        /// DbProviderFactory that this ADO.NET provider is going to use
        /// </summary>
        public DbProviderFactory Factory => _provider;

        /// <summary>
        /// Connection Factory Constructor
        /// </summary>
        public AdoDbProviderFactory(string providerInvariantName)
        {
            // ProviderName keeps the text as given, which may be a display form such as Name
            // (Invariant); only the parsed invariant name selects the factory.
            ProviderName = providerInvariantName;
            ProviderInvariantName = ParseProviderName(providerInvariantName);

            switch (ProviderInvariantName)
            {
                case "Oracle.ManagedDataAccess.Client":
                    // With throwOnError true, Type.GetType throws rather than returning null when
                    // the type or its assembly cannot be loaded.
                    var odpNetDriver = Type.GetType("Oracle.ManagedDataAccess.Client.OracleClientFactory, Oracle.ManagedDataAccess", true);
                    // Creates the instance through the type's parameterless constructor, public or
                    // not; the as cast leaves null if the result is not a DbProviderFactory.
                    _provider = odpNetDriver.InvokeMember(odpNetDriver.Name,
                        BindingFlags.CreateInstance | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, null, null,
                        CultureInfo.CurrentCulture) as DbProviderFactory;
                    break;
                case "Microsoft.Data.SqlClient":
                    var newSqlClient = Type.GetType("Microsoft.Data.SqlClient.SqlClientFactory, Microsoft.Data.SqlClient", true);
                    _provider = newSqlClient.InvokeMember(newSqlClient.Name,
                        BindingFlags.CreateInstance | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, null, null,
                        CultureInfo.CurrentCulture) as DbProviderFactory;
                    break;
                default:
                    // Any other name must be registered with DbProviderFactories, whose GetFactory
                    // throws for an unknown name.
                    _provider = DbProviderFactories.GetFactory(ProviderInvariantName);
                    break;
            }

            // Both probes run after _provider is set, because they ask it for an adapter and a
            // builder.
            _dataAdapterType = GetDataAdapterTypeFromProvider();
            _commandBuilderType = GetCommandBuilderTypeFromProvider();
        }

        /// <summary>
        /// Connection Factory Constructor
        /// </summary>
        public AdoDbProviderFactory(string providerInvariantName, DbProviderFactory factory)
        {
            ProviderName = providerInvariantName;
            ProviderInvariantName = ParseProviderName(providerInvariantName);
            // The caller supplies the factory directly, so no lookup by name happens; the name is
            // still parsed for ProviderInvariantName.
            _provider = factory ?? throw new ArgumentNullException(nameof(factory));
            _dataAdapterType = GetDataAdapterTypeFromProvider();
            _commandBuilderType = GetCommandBuilderTypeFromProvider();
        }

        public static DataTable GetFactoryClasses()
        {
            var dataTable = DbProviderFactories.GetFactoryClasses();

            // The Oracle row is added only when its assembly file is in the application directory.
            if (File.Exists(Path.Combine(ProductInfo.ApplicationDirectory, "Oracle.ManagedDataAccess.dll")))
            {
                try
                {
                    var odp = dataTable.NewRow();
                    // Column names follow the table from GetFactoryClasses. A ConstraintException
                    // from Rows.Add means the table refused the row, and the existing row is kept.
                    odp["Name"] = "ODP.NET, Managed Driver";
                    odp["Description"] = "Oracle Data Provider for .NET, Managed Driver";
                    odp["InvariantName"] = "Oracle.ManagedDataAccess.Client";
                    odp["AssemblyQualifiedName"] = "Oracle.ManagedDataAccess.Client.OracleClientFactory, Oracle.ManagedDataAccess";
                    dataTable.Rows.Add(odp);
                }
                catch (ConstraintException)
                {
                    /* ignore add failed, already registered */
                }
            }
                        
            // Same handling for the Microsoft.Data.SqlClient provider.
            if (File.Exists(Path.Combine(ProductInfo.ApplicationDirectory, "Microsoft.Data.SqlClient.dll")))
            {
                try
                {
                    var msSqlClient = dataTable.NewRow();
                    msSqlClient["Name"] = "Microsoft SqlClient Data Provider for SQL Server";
                    msSqlClient["Description"] = "Microsoft SqlClient Data Provider for .NET";
                    msSqlClient["InvariantName"] = "Microsoft.Data.SqlClient";
                    msSqlClient["AssemblyQualifiedName"] = "Microsoft.Data.SqlClient.SqlClientFactory, Microsoft.Data.SqlClient";
                    dataTable.Rows.Add(msSqlClient);
                }
                catch(ConstraintException)
                {
                    /* ignore add failed, already registered */
                }
            }

            return dataTable;
        }

        /// <summary>
        /// Connection String Builder
        /// </summary>
        public DbConnectionStringBuilder CreateConnectionStringBuilder(string connectionString)
        {
            var builder = _provider.CreateConnectionStringBuilder();
            // Assigning the string parses it into the builder's key/value pairs; a malformed
            // string throws here.
            builder.ConnectionString = connectionString;

            return builder;
        }

        /// <summary>
        /// Get the Connection
        /// </summary>
        public DbConnection GetConnection(string connectionString)
        {
            // The connection is returned unopened, and the caller opens and disposes it.
            var conn = _provider.CreateConnection();
            conn.ConnectionString = connectionString;

            return conn;
        }

        /// <summary>
        /// Get the Command
        /// </summary>
        public DbCommand CreateCommand()
        {
            return _provider.CreateCommand();
        }

        /// <summary>
        /// Create a new Command
        /// </summary>
        public DbCommand CreateCommand(string cmdText, DbConnection connection)
        {
            return CreateCommand(cmdText, connection, null);
        }

        /// <summary>
        /// Create a new Command
        /// </summary>
        public DbCommand CreateCommand(string cmdText, DbConnection connection, DbTransaction transaction)
        {
            // CommandType is always Text; a null transaction leaves the command outside any
            // transaction.
            var cmd = _provider.CreateCommand();
            cmd.Connection = connection;
            cmd.Transaction = transaction;
            cmd.CommandText = cmdText;
            cmd.CommandType = CommandType.Text;

            return cmd;
        }

        /// <summary>
        /// Create DataAdapter
        /// </summary>
        public DbDataAdapter CreateDataAdapter(string selectCommand, DbConnection connection)
        {
            return CreateDataAdapter(CreateCommand(selectCommand, connection));
        }

        /// <summary>
        /// Create DataAdapter
        /// </summary>
        public DbDataAdapter CreateDataAdapter(DbCommand command)
        {
            if (_dataAdapterType == null)
                throw new ArgumentException("ADO.NET Provider does not implement CreateDataAdapter");

            // Builds a new adapter on every call from the stored type's parameterless constructor,
            // then makes the given command its SelectCommand.
            var adp = _dataAdapterType.InvokeMember(_dataAdapterType.Name,
                BindingFlags.CreateInstance | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                null, null, null, CultureInfo.CurrentCulture) as DbDataAdapter;

            if (adp != null)
                adp.SelectCommand = command;

            return adp;
        }

        /// <summary>
        /// Get a parameter
        /// </summary>
        public DbParameter CreateParameter(string name, DbType dbType)
        {
            var param = _provider.CreateParameter();
            param.ParameterName = name;
            param.DbType = dbType;

            return param;
        }

        /// <summary>
        /// Get a parameter
        /// </summary>
        public DbParameter CreateParameterWithValue(string name, DbType dbType, object value)
        {
            var param = _provider.CreateParameter();
            param.ParameterName = name;
            param.DbType = dbType;
            param.Value = value;

            return param;
        }

        /// <summary>
        /// Create parameter and set value, deduce DbType from provided type
        /// </summary>
        public DbParameter CreateParameterWithValue(string name, object value)
        {
            // No DbType is set, so the provider infers it from the value.
            var param = _provider.CreateParameter();
            param.ParameterName = name;
            param.Value = value;
            return param;
        }

        /// <summary>
        /// Create a Command Builder.
        /// </summary>
        public DbCommandBuilder CreateCommandBuilder()
        {
            if (_commandBuilderType == null)
                return null;

            var cb = _commandBuilderType.InvokeMember(_commandBuilderType.Name,
                BindingFlags.CreateInstance | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                null, null, null, CultureInfo.CurrentCulture);

            return cb as DbCommandBuilder;
        }

        /// <summary>
        /// Returns the Parameter Name Marker, settings are Driver Specific.
        /// </summary>
        public string ParameterMarkerFormat()
        {
            // A fresh builder is created on each call, as it is for QuotePrefix and QuoteSuffix.
            var builder = CreateCommandBuilder();
            if (builder != null)
            {
                // Calls the builder's non-public GetParameterPlaceholder with 1 and turns the
                // returned name into a format string. @p1 becomes @{0}, while a positional ?
                // contains no p1 and is returned unchanged.
                var result = _commandBuilderType.InvokeMember("GetParameterPlaceholder",
                    BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.NonPublic,
                    null, builder, new object[] { 1 });
                return (result as string)?.Replace("p1", "{0}");
            }
            return null;
        }

        /// <summary>
        /// Returns the Quote Prefix setting for driver.
        /// </summary>
        public string QuotePrefix()
        {
            var builder = CreateCommandBuilder();
            return builder?.QuotePrefix;
        }

        /// <summary>
        /// Returns the Quote Suffix setting for driver.
        /// </summary>
        public string QuoteSuffix()
        {
            var builder = CreateCommandBuilder();
            return builder?.QuoteSuffix;
        }

        private Type GetDataAdapterTypeFromProvider()
        {
            // The factory is asked first. Only when it returns null is the provider's assembly
            // scanned, and the first exported DbDataAdapter subclass found is used.
            var test = _provider.CreateDataAdapter();
            if (test != null)
            {
                return test.GetType();
            }
            foreach (var type in _provider.GetType().Assembly.ExportedTypes)
            {
                if (!type.IsSubclassOf(typeof(DbDataAdapter)))
                    continue;

                return type;
            }
            return null;
        }

        private Type GetCommandBuilderTypeFromProvider()
        {
            // Same two-step search, for a DbCommandBuilder subclass.
            var test = _provider.CreateCommandBuilder();
            if (test != null)
            {
                return test.GetType();
            }
            foreach (var type in _provider.GetType().Assembly.ExportedTypes)
            {
                if (!type.IsSubclassOf(typeof(DbCommandBuilder)))
                    continue;

                return type;
            }
            return null;
        }

        /// <summary>
        /// Gets the provider name from Name i.e ODP.NET, Managed Driver (Oracle.ManagedDataAccess.Client)
        /// </summary>
        private static string ParseProviderName(string value)
        {
            if (!string.IsNullOrWhiteSpace(value))
            {
                // Uses the last ( and the last ) in the text.
                var indexOfEndParenteses = value.LastIndexOf(")");
                var indexOfStartParenteses = value.LastIndexOf("(");
                // Extracts only when ( is not the first character, ) comes after it and at least
                // one character lies between. "Some Provider (A.B.Client)" gives A.B.Client, while
                // "A.B.Client", "(X)" and "Name ()" come back unchanged.
                if (indexOfStartParenteses > 0 && indexOfEndParenteses > indexOfStartParenteses && indexOfEndParenteses - indexOfStartParenteses > 1)
                    return value.Substring(indexOfStartParenteses + 1, indexOfEndParenteses - indexOfStartParenteses - 1);
            }
            // Null, blank and unparenthesised names are returned as given.
            return value;
        }

    }
}
