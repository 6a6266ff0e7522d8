/*
 * Holds the shared base for a server-management object: it stores the database, login and log
 * collections for subclasses to fill and expose through abstract properties, and asks each
 * subclass through Supports which ClientSupports features it offers. It also keeps the opening and
 * closing identifier escape strings, which default to square brackets. Subclasses can change these
 * through the protected fields, and template code reads them through EscapeOpen and EscapeClosed
 * to quote names.
 */
using System;

namespace Belverel.SQLTools.Common
{
	/// <summary>
	/// Base class for a Sql server management class
	/// </summary>
	public abstract class SqlServer : SqlBaseObject
	{
		#region Entities
		/// <summary>
		/// Database support
		/// </summary>
		public enum ClientSupports
		{
			/// <summary>
			/// Databases is the first member and so has value 0, which makes a default
			/// ClientSupports equal to Databases, not None.
			/// </summary>
			Databases,
			SystemDatabases,
			UserTables,
			SystemTables,
			Tables,
			TableColumns,
			TableIndexes,
			Views,
			UserViews,
			SystemViews,
			UserStoredProcedures,
			SystemStoredProcedures,
			StoredProcedureParameters,
			Triggers,
			Functions,
			UserFunctions,
			SystemFunctions,
			TableNew,
			TableOpen,
			TableOpen10,
			TableOpen100,
			TableOpen1000,
			TableOpen25Percent,
			TableOpen50Percent,
			TableOpen75Percent,
			TableDesign,
			TableDesignIndexes,
			TableDesignConstraints,
			TableDesignForeignKeys,
			TableDrop,
			ViewOpen,
			ViewNew,
			ViewDesign,
			ViewScript,
			ViewDrop,
			ProcedureNew,
			ProcedureDrop,
			ProcedureDesign,
			ProcedureScript,
			FunctionNew,
			FunctionDrop,
			FunctionDesign,
			FunctionScript,
			TriggerNew,
			TriggerDesign,
			TriggerScript,
			TriggerDrop,
			DatabaseNew,
			DatabaseDrop,
			DatabaseBackup,
			DatabaseRestore,
			DatabaseAttach,
			DatabaseDetach,
			DatabaseUsers,
			DatabaseRoles, 
			DatabaseDifference,
			DatabaseImportTables,
			DatabaseScript,
			Logins,
			LoginNew,
			LoginDrop,
			Templates, 
			ImportDataSet,
			CreateSchedule,
			ServerProcesses,
			Synonyms,
			SynonymScript,
			SynonymDesign,
			SynonymDrop,
			ServerLogs,
			ServerLog,
			CompareData,
			AlterCommand,
			AttachDatabase,
			BackupDatabase,
			CreateCommand,
			CreateDatabase,
			CreateDatabaseDiagram,
			CreateStringTable,
			DesignCommand,
			DetachDatabase,
			DropCommand,
			ExecuteFunctionCommand,
			FetchData,
			FindObjects,
			FullCreateDatabase,
			Indexes,
			ListAgentJobs,
			NewQuery,
			None,
			OpenCommand,
			QueryAnalyzerOutput,
			RefreshObjectExplorer,
			RestoreDatabase,
			ScriptCommand,
			ScriptDataCommand,
			SelectCommand,
			ShowHideSystemObjects,
			SqlHelp,
			StartAgentJob,
			StopAgentJob,
			StopObjectExplorerRefresh,
		}
		#endregion

		/// <summary>
		/// These back the abstract Databases, Logins and Logs properties and are only ever assigned
		/// by subclasses.
		/// </summary>
		protected SqlDatabaseCollection		_databases;
		protected SqlObjectCollection		_logins;
		protected SqlObjectCollection		_logs;

		#region PublicProperties

		public abstract SqlObjectCollection Logins { get; set; }
		public abstract SqlDatabaseCollection Databases	{ get; set; }
		public abstract SqlObjectCollection Logs { get; set; }
		/// <summary>
		/// Each subclass decides per feature; callers pass one ClientSupports value at a time and
		/// get a yes or no answer.
		/// </summary>
		public abstract bool Supports(ClientSupports supports);

		/// <summary>
		/// Returns true for every instance; no subclass can change it because the property is not
		/// virtual.
		/// </summary>
		public bool IsLicensed
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Protected so a subclass can replace the bracket pair in its constructor; GetTableData
		/// quotes a table name as EscapeOpen + name + EscapeClosed.
		/// </summary>
		protected string _escapeOpen = "[";
		public string EscapeOpen
		{
			get { return this._escapeOpen; }
		}

		protected string _escapeClosed = "]";
		public string EscapeClosed
		{
			get { return this._escapeClosed; }
		}



		#endregion

		/// <summary>
		/// Creates a new instance of SQLServer
		/// </summary>
		/// <param name="connection">SQLServerConnection Object</param>
		public SqlServer(SqlServerConnection connection) : base(connection)
		{
	

		}

	}

}
