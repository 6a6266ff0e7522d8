using System.Data.Common;
using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace Belverel.SQLTools.Common
{
	public class ResultsDataTable:DataSet
	{
		#region Declarations
		private DbDataAdapter _dataAdapter;
		private Regex _selectStatement;
		#endregion

		public DbDataAdapter DataAdapter{get{return _dataAdapter;}}
		public DataTable this[int index]{
			get{ 
				return this.Tables[index];
			}
		}

		public ResultsDataTable()
		{	
			// Created Compiled Select Statement
			_selectStatement=new Regex("SELECT ",RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled);
		}
        public void CreateSqlClientAdapter(string sqlConnection, string sqlCommandText)
        {
            try
            {
                _dataAdapter = new SqlDataAdapter(new SqlCommand(sqlCommandText, new SqlConnection(sqlConnection)));
                if (this._selectStatement != null)
                {
                    if (this._selectStatement.IsMatch(sqlCommandText))
                    {
                        SqlCommandBuilder builder = new SqlCommandBuilder((SqlDataAdapter)_dataAdapter);
                        builder.QuotePrefix = "[";
                        builder.QuoteSuffix = "]";
                        ((SqlDataAdapter)_dataAdapter).UpdateCommand = builder.GetUpdateCommand();
                        ((SqlDataAdapter)_dataAdapter).DeleteCommand = builder.GetDeleteCommand();
                        ((SqlDataAdapter)_dataAdapter).InsertCommand = builder.GetInsertCommand();
                    }
                }
            }
            catch
            {
            }
        }
        public void CreateSqlClientAdapter(SqlCommand cmd, string sqlConnection)
        {
            try
            {
                _dataAdapter = new SqlDataAdapter(cmd);
                if (this._selectStatement != null)
                {
                    if (this._selectStatement.IsMatch(cmd.CommandText))
                    {
                        SqlCommandBuilder builder = new SqlCommandBuilder((SqlDataAdapter)_dataAdapter);
                        builder.QuotePrefix = "[";
                        builder.QuoteSuffix = "]";
                        ((SqlDataAdapter)_dataAdapter).UpdateCommand = builder.GetUpdateCommand();
                        ((SqlDataAdapter)_dataAdapter).DeleteCommand = builder.GetDeleteCommand();
                        ((SqlDataAdapter)_dataAdapter).InsertCommand = builder.GetInsertCommand();

                        if (((SqlDataAdapter)_dataAdapter).SelectCommand != null)
                        {
                            ((SqlDataAdapter)_dataAdapter).SelectCommand.Connection = new SqlConnection(sqlConnection);
                            ((SqlDataAdapter)_dataAdapter).SelectCommand.CommandTimeout = cmd.CommandTimeout;
                        }

                        if (((SqlDataAdapter)_dataAdapter).UpdateCommand != null)
                        {
                            ((SqlDataAdapter)_dataAdapter).UpdateCommand.Connection = new SqlConnection(sqlConnection);
                            ((SqlDataAdapter)_dataAdapter).UpdateCommand.CommandTimeout = cmd.CommandTimeout;
                        }

                        if (((SqlDataAdapter)_dataAdapter).DeleteCommand != null)
                        {
                            ((SqlDataAdapter)_dataAdapter).DeleteCommand.Connection = new SqlConnection(sqlConnection);
                            ((SqlDataAdapter)_dataAdapter).DeleteCommand.CommandTimeout = cmd.CommandTimeout;
                        }

                        if (((SqlDataAdapter)_dataAdapter).InsertCommand != null)
                        {
                            ((SqlDataAdapter)_dataAdapter).InsertCommand.Connection = new SqlConnection(sqlConnection);
                            ((SqlDataAdapter)_dataAdapter).InsertCommand.CommandTimeout = cmd.CommandTimeout;
                        }
                    }
                }
            }
            catch
            {
            }
        }
        public void CreateOleDbAdapter(string sqlConnection, string sqlCommandText)
        {
            try
            {
                if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                    throw new System.PlatformNotSupportedException();
                _dataAdapter = new OleDbDataAdapter(new OleDbCommand(sqlCommandText, new OleDbConnection(sqlConnection)));
                if (this._selectStatement != null)
                {
                    if (this._selectStatement.IsMatch(sqlCommandText))
                    {
                        OleDbCommandBuilder builder = new OleDbCommandBuilder((OleDbDataAdapter) _dataAdapter);
                        builder.QuotePrefix = "[";
                        builder.QuoteSuffix = "]";
                        ((OleDbDataAdapter)_dataAdapter).UpdateCommand = builder.GetUpdateCommand();
                        ((OleDbDataAdapter)_dataAdapter).DeleteCommand = builder.GetDeleteCommand();
                        ((OleDbDataAdapter)_dataAdapter).InsertCommand = builder.GetInsertCommand();
                    }
                }
            }
            catch
            {
            }
        }
        public void CreateOleDbAdapter(OleDbCommand cmd, string sqlConnection)
        {
            try
            {
                _dataAdapter = new OleDbDataAdapter(cmd);
                if (this._selectStatement != null)
                {
                    if (this._selectStatement.IsMatch(cmd.CommandText))
                    {
                        OleDbCommandBuilder builder = new OleDbCommandBuilder((OleDbDataAdapter) _dataAdapter);
                        builder.QuotePrefix = "[";
                        builder.QuoteSuffix = "]";
                        ((OleDbDataAdapter)_dataAdapter).UpdateCommand = builder.GetUpdateCommand();
                        ((OleDbDataAdapter)_dataAdapter).DeleteCommand = builder.GetDeleteCommand();
                        ((OleDbDataAdapter)_dataAdapter).InsertCommand = builder.GetInsertCommand();

                        if (((OleDbDataAdapter)_dataAdapter).SelectCommand != null)
                        {

                            ((OleDbDataAdapter)_dataAdapter).SelectCommand.Connection = new OleDbConnection(sqlConnection);
                            ((OleDbDataAdapter)_dataAdapter).SelectCommand.CommandTimeout = cmd.CommandTimeout;
                        }

                        if (((OleDbDataAdapter)_dataAdapter).UpdateCommand != null)
                        {

                            ((OleDbDataAdapter)_dataAdapter).UpdateCommand.Connection = new OleDbConnection(sqlConnection);
                            ((OleDbDataAdapter)_dataAdapter).UpdateCommand.CommandTimeout = cmd.CommandTimeout;
                        }

                        if (((OleDbDataAdapter)_dataAdapter).DeleteCommand != null)
                        {

                            ((OleDbDataAdapter)_dataAdapter).DeleteCommand.Connection = new OleDbConnection(sqlConnection);
                            ((OleDbDataAdapter)_dataAdapter).DeleteCommand.CommandTimeout = cmd.CommandTimeout;
                        }

                        if (((OleDbDataAdapter)_dataAdapter).InsertCommand != null)
                        {

                            ((OleDbDataAdapter)_dataAdapter).InsertCommand.Connection = new OleDbConnection(sqlConnection);
                            ((OleDbDataAdapter)_dataAdapter).InsertCommand.CommandTimeout = cmd.CommandTimeout;
                        }

                    }
                }
            }
            catch
            {
            }
        }
        public void CreateOdbcAdapter(string sqlConnection, string sqlCommandText)
        {
            try
            {
                _dataAdapter = new System.Data.Odbc.OdbcDataAdapter(new System.Data.Odbc.OdbcCommand(sqlCommandText, new System.Data.Odbc.OdbcConnection(sqlConnection)));
                if (this._selectStatement != null)
                {
                    if (this._selectStatement.IsMatch(sqlCommandText))
                    {
                        System.Data.Odbc.OdbcCommandBuilder builder = new System.Data.Odbc.OdbcCommandBuilder((System.Data.Odbc.OdbcDataAdapter) _dataAdapter);
                        builder.QuotePrefix = "`";
                        builder.QuoteSuffix = "`";
                        ((System.Data.Odbc.OdbcDataAdapter)_dataAdapter).UpdateCommand = builder.GetUpdateCommand();
                        ((System.Data.Odbc.OdbcDataAdapter)_dataAdapter).DeleteCommand = builder.GetDeleteCommand();
                        ((System.Data.Odbc.OdbcDataAdapter)_dataAdapter).InsertCommand = builder.GetInsertCommand();
                    }
                }
            }
            catch
            {
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this._dataAdapter != null)
                {
                    this._dataAdapter.Dispose();
                }
                base.Dispose(disposing);
            }
        }
	}
}
