using System;
using System.Data;
using System.Data.Common;
using System.ComponentModel;
using System.Collections;
using System.Diagnostics;
using System.Text.RegularExpressions;

namespace Belverel.SQLTools.Common
{
public class DynamicDataSet:DataSet
{
	protected string PREFIX="[", POSTFIX="]";
	protected string _sqlText;
	protected bool _readOnly;
	protected string _tableOwner;
	protected int _commandTimeout=30;
	protected ArrayList columns_edit;
	protected DataRow row_edit;
	protected bool dataLoading;
	protected ArrayList _uniqueColumns;
	protected ArrayList _compareColumns;
	protected SqlDatabase _sqlDatabase;

	public event EventHandler RefreshGrid;

	public SqlDatabase Database{get{return _sqlDatabase;}}

	public ArrayList UniqueColumns{
		get{ 
			if(_uniqueColumns==null){
				_uniqueColumns=new ArrayList();
				foreach(DataColumn c in Table.Columns){
					if(c.Unique){
						_uniqueColumns.Add(c);
					}
				}                
			}
			return _uniqueColumns;
		}
	}

    public ArrayList CompareColumns
    {
        get
        {
            if (_compareColumns == null)
            {
                _compareColumns = new ArrayList();
                foreach (DataColumn c in Table.Columns)
                {
                    switch (c.DataType.Name.ToLower())
                    {
                        case "byte[]":
                            {
                                // Do Nothing
                                break;
                            }
                        case "string":
                            {
                                if (c.MaxLength > 0 && c.MaxLength < 1024)
                                {
                                    _compareColumns.Add(c);
                                }
                                break;
                            }
                        default:
                            {
                                if (c.MaxLength < 1024)
                                {
                                    _compareColumns.Add(c);
                                }   
                                break;
                            }
                    }
                }
            }
            return _compareColumns;
        }
    }

	public bool HasUniqueColumns{
		get{
			return(UniqueColumns.Count>0);
		}
	}
	public string SqlText{	
		get{
			return _sqlText;
		}
	}
	public string Owner{ 
		get{
			return _tableOwner;
		}
	}
	public int CommandTimeout{ 
		get{
			return _commandTimeout;
		}
		set{
			_commandTimeout=value;
		}
	}

	public bool ReadOnly{
		get{return _readOnly;}
	}

	public DataTable Table{
		get { if(Tables.Count>0) return Tables[0];return null;}
	}

	public DynamicDataSet()
            : base()
	{
		
	}
	public DynamicDataSet(SqlDatabase database)
            : base()
	{
		_sqlDatabase=database;		
        this.Tables.CollectionChanged += new CollectionChangeEventHandler(Tables_CollectionChanged);
	}

    void Tables_CollectionChanged(object sender, CollectionChangeEventArgs e)
    {
        switch (e.Action)
        {
            case CollectionChangeAction.Add:
            {
                DataTable t = (e.Element as DataTable);
                if (t != null)
                {
                    t.ColumnChanged += new DataColumnChangeEventHandler(MyDataTable_ColumnChanged);
                    t.RowChanged += new DataRowChangeEventHandler(MyDataTable_RowChanged);
                    t.RowDeleted += new DataRowChangeEventHandler(MyDataTable_RowDeleted);
                }
                break;
            }
            case CollectionChangeAction.Remove:
            {
                DataTable t = (e.Element as DataTable);
                if (t != null)
                {
                    t.ColumnChanged -= new DataColumnChangeEventHandler(MyDataTable_ColumnChanged);
                    t.RowChanged -= new DataRowChangeEventHandler(MyDataTable_RowChanged);
                    t.RowDeleted -= new DataRowChangeEventHandler(MyDataTable_RowDeleted);
                }
                break;
            }
        }
    }

	public void Execute(IDbConnection connection, string sqlText)
	{
		string tableName="Table1";
		_readOnly=true;
		try{
			_sqlText=sqlText;
			tableName=ValidateSQL(sqlText);
			_readOnly=false;
		}catch{
		}finally{
			DoFill(connection);
			if(!ReadOnly && Table!=null) Table.TableName=tableName;
		}

	}

	#region SQL Formatting and Helper Functions

		protected virtual string EscapeObject(string name){
			return string.Format("{0}{1}{2}",PREFIX,name,POSTFIX);
		}
		// ValidateSQL strips Owner from the Table Name, used later when
		// Querying the Owner
		// Return the Table Name
		[DebuggerStepThrough]
		protected virtual string ValidateSQL(string sql){
			string SQL=sql.ToUpper();
			int positionSELECT=SQL.IndexOf("SELECT ");
			int positionFROM=SQL.IndexOf("FROM ");
			int positionJOIN=SQL.IndexOf("JOIN ");	// We do not allow JOINS in the Dynamic data set tool
			if (positionSELECT>-1 && positionFROM>positionSELECT && positionJOIN==-1){
				Regex regex=new Regex("FROM[\\s]+[[]([ \\w]+)[] ][.][[]([ \\w]+)[]]",RegexOptions.IgnoreCase | RegexOptions.Multiline);
				Match m=regex.Match(sql);

				if(m.Success==true){
					_tableOwner=m.Result("$1");
					return m.Result("$2");
				}

				regex=new Regex("\\bFROM[] [\\\"`\\t\\r\\n]+(\\w+)",RegexOptions.IgnoreCase | RegexOptions.Multiline);
				m=regex.Match(sql);
				if(m.Success==true){
					return m.Result("$1");
				}
			}
			// Assume failure
			throw new Exception("Incompatible SQL Statement\n\n" + sql);
		
		}

	#endregion
	protected override void Dispose(bool disposing)
	{
		if(disposing){
			_sqlDatabase=null;
			this.row_edit = null;
			this.Tables.CollectionChanged -= new CollectionChangeEventHandler(Tables_CollectionChanged);
		}
		base.Dispose (disposing);
	}
	#region Update handlers
	#region Handle Column and Row Changes

		private void MyDataTable_ColumnChanged(object sender,System.Data.DataColumnChangeEventArgs e)
		{
			// All Columns are Stored in an Array for Late Binding
			if(ReadOnly) return;
			if(row_edit==null || row_edit!=e.Row){
				columns_edit=new ArrayList();
				row_edit=e.Row;
			}
			bool add=true;
			foreach (string col in columns_edit){
				if(col==e.Column.ColumnName){
					add=false;
					break;
				}
			}
			if (add){
				columns_edit.Add(e.Column.ColumnName);
			}
		}
		private void MyDataTable_RowChanged(object sender,System.Data.DataRowChangeEventArgs e)
		{
			if(ReadOnly) return;
			if (columns_edit==null) return;
			if (this.dataLoading) return;
			try {
				
				switch (e.Action){
					case DataRowAction.Change:
						DoUpdateRow(e.Row);
						break;
					case DataRowAction.Add:
						DoInsertRow(e.Row);
						break;
				}					

			} catch(Exception ex){
				System.Windows.Forms.MessageBox.Show(ex.Message,"Error",System.Windows.Forms.MessageBoxButtons.OK,System.Windows.Forms.MessageBoxIcon.Stop);
				e.Row.RejectChanges();
				if(RefreshGrid!=null){
					RefreshGrid(this,EventArgs.Empty);
				}
			} finally {
				row_edit=null;
			}
		}		
		private void MyDataTable_RowDeleted(object sender,System.Data.DataRowChangeEventArgs e)
		{
			if(ReadOnly) return;
			try { 
				if(e.Action==DataRowAction.Delete){
					DoDeleteRow(e.Row);
				}
			} catch(Exception ex){
				System.Windows.Forms.MessageBox.Show(ex.Message,"Error",System.Windows.Forms.MessageBoxButtons.OK,System.Windows.Forms.MessageBoxIcon.Stop);
				e.Row.RejectChanges();
				if(RefreshGrid!=null){
					RefreshGrid(this,EventArgs.Empty);
				}
			} finally {
				row_edit=null;
			}
		}	
		#endregion
	protected virtual void DoFill(IDbConnection connection){
			// Overload This
		}
		protected virtual void DoInsertRow(DataRow Row){
			// Overload This
		}
		protected virtual void DoDeleteRow(DataRow Row){
			// Overload This
		}

		protected virtual void DoUpdateRow(DataRow Row){
			// Overload This
		}

		protected virtual void DoGetRowCurrentValues(DataRow Row){
			// Overload This
		}


    #endregion

}
}
