namespace Belverel.DataSync
{

	using Interfaces;
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.IO;

	using Engine;
	using Providers;
	using System.ComponentModel;
	using TokenStore;

	/// <summary>
	///  A Base Class for Data Reader providers that return a DataTable from a Data Store.
	/// </summary>
	[DataTransformAssemblyReference(AssemblyReference = "System.Net.Http.dll")]
	public abstract class DataReaderProviderBase : IDataSourceReader, ILicenseValidator
	{
		private readonly Dictionary<String, String> _configurationKeys = new Dictionary<String, String>(StringComparer.OrdinalIgnoreCase);

		protected DataSchemaSide _side;

		protected DataReaderProviderBase()
		{
			// The constructor turns DELETE off, overriding the field default of true, while ADD
			// and UPDATE stay enabled.
			EnableDelete = false;
		}

		/// <summary>
		/// Gets or Sets the Data Source Log
		/// </summary>
		[Browsable(false)]
		public IDataSourceLog Log { get; set; }

		/// <summary>
		///  Returns a DataTable containing the default DataTableMap schema if supported by this Data Reader Provider.
		/// </summary>
		public abstract DataTableStore GetDataTable(DataTableStore dt);

		/// <summary>
		/// Returns a new instance of the <see cref="DataTableStore"/> with the default mapping applied
		/// </summary>
		/// <returns></returns>
		public virtual DataTableStore GetDataTable()
		{
			// The table is created from SchemaMap, so Initialize(map, side) must have set
			// SchemaMap before this is called or this line throws on a null reference.
			var dt = SchemaMap.GetDataTable();
			try
			{
				// The abstract overload fills the supplied empty table and returns the result,
				// which may be the same instance.
				return GetDataTable(dt);
			}
			catch
			{
				// A table this method created is disposed if the provider's overload throws, so
				// the caller never receives it and it is not leaked; the exception is rethrown
				// with its stack trace intact.
				dt.Dispose();
				throw;
			}
		}

		/// <summary>
		/// Returns a new instance of the <see cref="DataTableStore" /> with the default mapping applied using the keyset to filter data
		/// </summary>
		/// <returns></returns>
		public virtual DataTableStore GetDataTable(DataTableStore dt, DataTableKeySet keyset)
		{
			// Set it in each provider that supports it!
			if (keyset.IsCompositeKeySet)
			{
				// The base class supports no keyset filtering at all, so both branches throw; a
				// provider that filters by keyset must override this method entirely.
				throw new NotImplementedException("Provider Doesn't currently support Composite Keysets");
			}
			else
			{
				throw new NotImplementedException("Provider Specific Filtered Keysets not implemented for this provider");
			}
		}

		/// <summary>
		/// Filter Expression that will be applied when GetDataTable is called
		/// </summary>
		[Browsable(false)]
		public string FilterExpression { get; set; } = string.Empty;

		/// <summary>
		/// Returns the default DataTableMap if supported
		/// </summary>
		public virtual DataSchema GetDefaultMap()
		{
			return GetDefaultDataSchema(true);
		}

		/// <summary>
		/// Returns the default DataTableMap if supported
		/// </summary>
		public virtual DataSchema GetDefaultDataSchema(bool fromCache)
		{
			// return a cached copy if we have one
			if (fromCache && SchemaCache != null)
			{
				// A copy is returned so that callers can alter the schema without changing the
				// cached one.
				return SchemaCache.Copy();
			}

			// If we do not have a cached schema then return one from the live datastore
			return GetDefaultDataSchema();
		}

		/// <summary>
		/// Gets a Default Schema from the Data Source
		/// </summary>
		/// <returns></returns>
		public abstract DataSchema GetDefaultDataSchema();


		///<summary>
		/// Stores a Cached Copy of the Data Source Schema - This can be used so we do not need to read the schema from the data source multiple times.
		///</summary>
		protected DataSchema SchemaCache { get; set; }

		/// <summary>
		/// Stores a copy so that later edits to the caller's schema do not reach the cache; schema
		/// must not be null.
		/// </summary>
		public void SetSchemaCache(DataSchema schema)
		{
			SchemaCache = schema.Copy();
		}

		/// <summary>
		/// This method is called before the Data Reader Provider is initialized with a <see cref="DataSchema"/>
		/// </summary>
		/// <param name="tokenStoreService"></param>
		public virtual void Initialize(ITokenStoreService tokenStoreService)
		{
			// A null argument keeps the service already assigned instead of clearing it, and the
			// same rule holds for the other Initialize overloads.
			TokenStoreService = tokenStoreService ?? TokenStoreService;
		}

		/// <summary>
		///  This method is called before the Data Reader Provider is initialized with a <see cref="DataSchema"/>
		/// </summary>
		/// <param name="securityService"></param>
		public virtual void Initialize(IDataSourceSecurityService securityService)
		{
			SecurityService = securityService ?? SecurityService;
		}

		/// <summary>
		/// Initializes the Value Store from the Provider
		/// </summary>
		/// <param name="valueStoreService"></param>
		public virtual void Initialize(IValueStoreService valueStoreService)
		{
			ValueStoreService = valueStoreService ?? ValueStoreService;
		}

		/// <summary>
		/// Override to update the Project Properties 
		/// </summary>
		/// <param name="projectProperties"></param>
		public virtual void Initialize(List<ProjectProperty> projectProperties)
		{
			ProjectProperties = projectProperties ?? ProjectProperties;
		}
		/// <summary>
		/// The base implementation ignores the parameters; providers that take parameters override
		/// it.
		/// </summary>
		public virtual void Initialize(List<ProviderParameter> parameters)
		{

		}

		/// <summary>
		/// Override to for Inheriting/Cascading Providers to pass the XML back onto the Main DataReader
		/// </summary>
		/// <param name="xmlString"></param>
		public virtual void InitializeXml(string xmlString)
		{

		}

		/// <summary>
		/// Called to Setup the <see cref="DataReaderProviderBase"/>
		/// </summary>
		/// <param name="map"></param>
		/// <param name="side"></param>
		public virtual void Initialize(DataSchema map, DataSchemaSide side)
		{
			SchemaMap = map;
			Side = side;
		}

		/// <summary>
		/// Returns the Schema Mapping for this Data Reader
		/// </summary>
		/// <returns></returns>
		protected DataSchemaMapping GetSchemaMapping()
		{
			// A new mapping object is built on each call, so it reflects the SchemaMap and Side in
			// effect at that moment.
			return new DataSchemaMapping(SchemaMap, Side);
		}

		public string GetMappedSourceColumn(string name)
		{
			return Utility.GetMappedSourceColumn(SchemaMap, Side, name);
		}

		/// <summary>
		/// Null means the provider exposes no initialization parameters, so callers must check for
		/// null before using the list.
		/// </summary>
		public virtual List<ProviderParameter> GetInitializationParameters()
		{
			return null;
		}

		/// <summary>
		/// Returns the initialization parameters of this data source provider as xml
		/// if the provider supports it.
		/// </summary>
		/// <returns></returns>
		public virtual String GetInitializationXml()
		{
			return null;
		}

		/// <summary>
		/// Gets the <see cref="DataSchema"/> for this Data Reader
		/// </summary>
		[Browsable(false)]
		public DataSchema SchemaMap { get; set; }

		/// <summary>
		/// Gets the Side of the data source for this Data Reader
		/// </summary>
		[Browsable(false)]
		public DataSchemaSide Side
		{
			get => _side;
			set => _side = value;
		}

		#region Data Source Provider Properties

		/// <summary>
		/// The Project Properties
		/// </summary>
		protected List<ProjectProperty> ProjectProperties = new List<ProjectProperty>();

		/// <summary>
		/// Gets or sets the <see cref="IValueStoreService"/>
		/// </summary>
		protected IValueStoreService ValueStoreService;

		/// <summary>
		/// Gets or sets the <see cref="IDataSourceSecurityService"/>
		/// </summary>
		protected IDataSourceSecurityService SecurityService;

		/// <summary>
		/// Gets of Sets the <see cref="ITokenStoreService"/>
		/// </summary>
		protected ITokenStoreService TokenStoreService;
		#endregion

		#region Provider Properties

		/// <summary>
		/// ReadWrite is independent of the three Enable switches; nothing in this class ties them
		/// together.
		/// </summary>
		private bool readWrite = true;

		/// <seealso cref="ReadWrite"/>
		/// <seealso cref="EnableAdd"/>
		/// <seealso cref="EnableUpdate"/>
		/// <seealso cref="EnableDelete"/>
		[Browsable(false)]
		public virtual Boolean ReadWrite
		{
			get { return readWrite; }
			set { readWrite = value; }
		}

		private Boolean enableAdd = true;
		private Boolean enableUpdate = true;
		private Boolean enableDelete = true;

		/// <seealso cref="ReadWrite"/>
		/// <seealso cref="EnableAdd"/>
		/// <seealso cref="EnableUpdate"/>
		/// <seealso cref="EnableDelete"/>
		[Category("Synchronisation"), Description("Enable ADD operations on Data source.")]
		public Boolean EnableAdd
		{
			get { return enableAdd; }
			set { enableAdd = value; }
		}

		/// <seealso cref="ReadWrite"/>
		/// <seealso cref="EnableAdd"/>
		/// <seealso cref="EnableUpdate"/>
		/// <seealso cref="EnableDelete"/>
		[Category("Synchronisation"), Description("Enable UPDATE operations on Data source.")]
		public Boolean EnableUpdate
		{
			get { return enableUpdate; }
			set { enableUpdate = value; }
		}

		/// <seealso cref="ReadWrite"/>
		/// <seealso cref="EnableAdd"/>
		/// <seealso cref="EnableUpdate"/>
		/// <seealso cref="EnableDelete"/>
		[Category("Synchronisation"), Description("Enable DELETE operations on Data source.")]
		public Boolean EnableDelete
		{
			get { return enableDelete; }
			set { enableDelete = value; }
		}

		private bool supportsIncrementalRecon;

		/// <summary>
		///  Gets wherether the Data Source Reader Supports Incremental Reconciliation
		/// </summary>
		[Browsable(false)]
		public bool SupportsIncrementalReconciliation
		{
			get => supportsIncrementalRecon;
			protected set => supportsIncrementalRecon = value;
		}

		/// <summary>
		/// By default a provider is read-only and returns a writer that shares this reader's
		/// SchemaMap by reference, so both see the same schema object.
		/// </summary>
		public virtual IDataSourceWriter GetWriter()
		{
			return new NullWriterDataSourceProvider
			{
				SchemaMap = SchemaMap
			};
		}

		#endregion

		#region Blob Data

		/// <summary>
		/// Gets any Blob Data for the Current Item
		/// </summary>
		/// <param name="item"></param>
		/// <returns></returns>
		public virtual Int32 GetBlobDataCount(DataCompareItem item)
		{
			// The base provider reports zero blob items; providers that support blob data
			// override this method.
			return 0;
		}

		/// <summary>
		/// Gets any Blob Data for the Current Item
		/// </summary>
		/// <param name="item"></param>
		/// <returns></returns>
		public virtual byte[] GetBlobData(DataCompareItem item, Int32 index)
		{
			throw new NotCompatibleProviderException("This Data Source Provider doesn't have support for Blob Data");
		}


		/// <summary>
		/// Gets the name of the Blob File if the Data Source provider supports it
		/// </summary>
		/// <returns></returns>
		public virtual string GetFilePath(DataCompareItem item, Int32 index)
		{
			throw new NotCompatibleProviderException("This Data Source Provider doesn't have support for Blob Data");
		}

		/// <summary>
		/// Gets the name of the Blob File if the Data Source provider supports it
		/// </summary>
		/// <returns></returns>
		public virtual string GetFileName(DataCompareItem item, Int32 index)
		{
			throw new NotCompatibleProviderException("This Data Source Provider doesn't have support for Blob Data");
		}

		/// <summary>
		/// With the base GetBlobData this throws after the temp file name has already been
		/// obtained, so a file from FileCache may be left behind.
		/// </summary>
		public virtual string GetBlobTempFile(DataCompareItem item, Int32 index)
		{
			var path = FileCache.GetTempFileName();
			File.WriteAllBytes(path, GetBlobData(item, index));
			return path;
		}

		#endregion

		#region Logging

		/// <summary>
		/// Logs an Event to the Log EventStore
		/// </summary>
		/// <param name="severity"></param>
		/// <param name="source"></param>
		/// <param name="message"></param>
		/// <param name="stacktrace"></param>
		/// <param name="context"></param>
		protected void LogEvent(LogSeverity severity, string source, string message, string stacktrace, string context)
		{
			// Every logging helper does nothing when no Log is set, so providers may log without
			// checking for null first.
			if (Log != null)
			{
				Log.LogEvent(severity, source, message, stacktrace, context);
			}
		}

		/// <summary>
		/// Logs an Event to the Log EventStore
		/// </summary>
		/// <param name="severity"></param>
		/// <param name="source"></param>
		/// <param name="message"></param>
		/// <param name="stacktrace"></param>
		protected void LogEvent(LogSeverity severity, string source, string message, string stacktrace)
		{
			if (Log != null)
			{
				Log.LogEvent(severity, source, message, stacktrace, null);
			}
		}

		/// <summary>
		/// Logs an Event to the Log Event Store
		/// </summary>
		/// <param name="severity"></param>
		/// <param name="source"></param>
		/// <param name="message"></param>
		protected void LogEvent(LogSeverity severity, string source, string message)
		{
			if (Log != null)
			{
				Log.LogEvent(severity, source, message, null, null);
			}
		}

		/// <summary>
		/// Logs an Event to the Log Event Store
		/// </summary>
		/// <param name="severity"></param>
		/// <param name="message"></param>
		protected void LogEvent(LogSeverity severity, string message)
		{
			if (Log != null)
			{
				// This overload uses the concrete provider type name as the source of the event.
				Log.LogEvent(severity, GetType().Name, message, null, null);
			}
		}

		/// <summary>
		/// Used from within a catch block to log an event from the Log Event Store with a context
		/// </summary>
		/// <param name="e"></param>
		/// <param name="context"></param>
		protected void LogError(System.Exception e, string context)
		{
			if (Log != null)
			{
				Log.LogEvent(LogSeverity.Error, e.Source, e.Message, e.StackTrace, context);
			}
		}

		/// <summary>
		/// Used from within a catch block to log an event from the Log Event Store
		/// </summary>
		/// <param name="e"></param>
		protected void LogError(System.Exception e)
		{
			if (Log != null)
			{
				Log.LogEvent(LogSeverity.Error, e.Source, e.Message, e.StackTrace, null);
			}
		}


		#endregion


		#region Utility

		/// <summary>
		/// Keeps only ASCII letters, digits and underscores, and case is preserved. A leading "Tbl"
		/// prefix in any case is dropped after cleaning, for example "tbl_Order-Lines" becomes
		/// "_OrderLines". Null or empty input returns "Undefined", but input with no allowed
		/// characters returns an empty string.
		/// </summary>
		protected string CleanTableName(string tableName)
		{
			if (String.IsNullOrEmpty(tableName))
			{
				return "Undefined";
			}
			var cleanStr = string.Empty;
			for (var i = 0; i < tableName.Length; i++)
			{
				// Each character is lowercased only to test it against the allowed set, and the
				// original character is the one appended.
				if ("_0123456789abcdefghijklmnopqrstuvwxyz".Contains(tableName.Substring(i, 1).ToLowerInvariant()))
				{
					cleanStr += tableName.Substring(i, 1);
				}
			}
			if (cleanStr.StartsWith("Tbl", StringComparison.OrdinalIgnoreCase))
			{
				return cleanStr.Substring(3);
			}
			return cleanStr;
		}

		/// <summary>
		/// Adds a Configuration Key to the Cache
		/// </summary>
		/// <param name="name"></param>
		/// <param name="configKey"></param>
		protected void AddConfigKey(string name, string configKey)
		{
			// Null or empty names or values are ignored silently, and a repeated name overwrites
			// the earlier value. Names are matched without regard to case.
			if (!String.IsNullOrEmpty(name) && !String.IsNullOrEmpty(configKey))
			{
				_configurationKeys[name] = configKey;
			}
		}

		/// <summary>
		/// Gets a Configuration Key from the Cache
		/// </summary>
		/// <param name="key"></param>
		/// <returns></returns>
		protected string GetConfigKey(string key)
		{
			// A missing key yields an empty string rather than null, and a null key throws from
			// the dictionary.
			return _configurationKeys.ContainsKey(key) ? _configurationKeys[key] : String.Empty;
		}

		/// <summary>
		/// Only an entry that already exists is updated: a null provider or an unknown key does
		/// nothing, and no new entry is ever created.
		/// </summary>
		protected static void UpdateRegistry(IDataSourceRegistryProvider provider, string key, List<ProviderParameter> parameters)
		{
			if (provider != null)
			{
				var item = provider.Get(key);
				if (item != null)
				{
					// A new item replaces the parameters while keeping the stored type,
					// description and key.
					provider.Update(key, new ConnectionRegistryItem
					{
						DataType = item.DataType,
						Description = item.Description,
						Key = item.Key,
						Parameters = parameters
					});
				}
			}
		}

		#endregion

		/// <inheritdoc />
		public virtual LicenseValidatorResponse Validate(LicenseValidatorRequest request)
		{
			// The base class accepts every request, and providers that need licensing override
			// this method.
			return new LicenseValidatorResponse(true);
		}

		public virtual IDataSourceSetup GetSetupInterface()
		{
			// Returns null unless the concrete provider also implements IDataSourceSetup.
			return this as IDataSourceSetup;
		}

		public virtual object GetConfigurationInterface()
		{
			return this;
		}
	}

	/// <summary>
	/// Wrapper Class used of the Data Reader Registry item
	/// Allows us to add custom properties to the editor
	/// that do not appear on the Provider.
	/// </summary>
	/// <typeparam name="T"></typeparam>
	public class DataReaderRegistryView<T>
		where T : DataReaderProviderBase
	{

		protected T _reader;

		/// <summary>
		/// The view writes straight through to the reader, so a change made in the editor changes
		/// the provider's own settings.
		/// </summary>
		public DataReaderRegistryView(T reader)
		{
			_reader = reader;
		}

		[Browsable(false)]
		public string FilterExpression
		{
			get => _reader.FilterExpression;
			set => _reader.FilterExpression = value;
		}

		[Category("Synchronisation"), Description("Enable ADD operations on Data source.")]
		public Boolean EnableAdd
		{
			get => _reader.EnableAdd;
			set => _reader.EnableAdd = value;
		}

		[Category("Synchronisation"), Description("Enable UPDATE operations on Data source.")]
		public Boolean EnableUpdate
		{
			get => _reader.EnableUpdate;
			set => _reader.EnableUpdate = value;
		}

		[Category("Synchronisation"), Description("Enable DELETE operations on Data source.")]
		public Boolean EnableDelete
		{
			get => _reader.EnableDelete;
			set => _reader.EnableDelete = value;
		}
	}

	/// <summary>
	/// Wrapper Class used by Data Reader to filter data
	/// </summary>
	/// <typeparam name="T"></typeparam>
	public class DataReaderView<T>
		where T : DataReaderProviderBase
	{

		protected T _reader;

		/// <summary>
		/// This exposes the same settings as DataReaderRegistryView and writes through to the same
		/// reader instance.
		/// </summary>
		public DataReaderView(T reader)
		{
			_reader = reader;
		}

		[Browsable(false)]
		public string FilterExpression
		{
			get => _reader.FilterExpression;
			set => _reader.FilterExpression = value;
		}

		[Category("Synchronisation"), Description("Enable ADD operations on Data source.")]
		public Boolean EnableAdd
		{
			get => _reader.EnableAdd;
			set => _reader.EnableAdd = value;
		}

		[Category("Synchronisation"), Description("Enable UPDATE operations on Data source.")]
		public Boolean EnableUpdate
		{
			get => _reader.EnableUpdate;
			set => _reader.EnableUpdate = value;
		}

		[Category("Synchronisation"), Description("Enable DELETE operations on Data source.")]
		public Boolean EnableDelete
		{
			get => _reader.EnableDelete;
			set => _reader.EnableDelete = value;
		}

	}
}
