/*
 * Forms the base for code-generation templates. Each RenderTemplate overload ends in
 * WriteTemplate, which stores the output writer and the database, table, view and procedure in
 * public fields and then calls the parameterless WriteTemplate that a subclass overrides. The
 * helpers give a template table data, fetched through GetTableData and the OnDataResult callback.
 * They also give rows formatted as SQL value lists, field names with prefixes stripped, and SQL
 * type names mapped to C# type names or T-SQL parameter types.
 */
using System;
using System.IO;
using System.Text;
using System.Data;

namespace Belverel.SQLTools.Common.TemplateEngine
{
	/// <summary>
	/// Summary description for StreamWriterTemplateBase
	/// </summary>
	public abstract class StreamWriterTemplateBase
	{
		private string _author = string.Empty;
		private string _email = string.Empty;

		/// <summary>
		/// Set by OnDataResult during GetTableData; it keeps the last result until the next query
		/// replaces it.
		/// </summary>
		private System.Data.DataTable	_dataTable = null;

		/// <summary>
		/// These fields are filled by WriteTemplate before each render and stay set afterwards.
		/// </summary>
		public StreamWriter Response;
		public SqlDatabase Database;
		public SqlTable Table;
		public SqlView View;
		public SqlStoredProcedure Procedure;
		
		public string Author
		{
			get { return this._author; }
			set { this._author = value; }
		}

		public string Email
		{
			get { return this._email; }
			set { this._email = value; }
		}

		protected StreamWriterTemplateBase()
		{
		}

		protected virtual System.Data.DataTable GetTableData(SqlTable Table)
		{
			SqlServer server = Table.Database.Connection.GetServer();
			string tableName = Table.Name == null ? string.Empty : Table.Name;
			// Doubles any closing escape in the name, so table "a]b" is queried as "[a]]b]".
			if(!string.IsNullOrEmpty(server.EscapeClosed))
				tableName = tableName.Replace(server.EscapeClosed, server.EscapeClosed + server.EscapeClosed);

			// The data table is returned only when ExecuteSql reports a result above zero;
			// otherwise the result is null.
			if(Table.Database.ExecuteSql(60, String.Format("SELECT * FROM {0}{1}{2}", server.EscapeOpen, tableName, server.EscapeClosed), new SqlDatabase.OnDataResultEventHandler(OnDataResult), null) > 0)
				return this._dataTable;
            
			return null;
		}

		protected void OnDataResult(string commandText, System.Data.DataTable result, bool readOnly)
		{
			this._dataTable = result;
		}

		/// <summary>
		/// Builds a comma-separated SQL value list for one row. The checks run in order: numeric,
		/// bool, date, byte array, then a quoted fallback. IsNumericType says yes to any type it
		/// does not exclude, so a type such as TimeSpan is written unquoted, while strings and
		/// Guids fall through to the quoted form.
		/// </summary>
		protected virtual string GetTableRowValuesString(DataRow row)
		{
			StringBuilder output = new StringBuilder();

			for(int i=0;i<row.Table.Columns.Count;i++)
			{
				DataColumn column = row.Table.Columns[i];
				
				if(this.IsNumericType(column))
				{
					if(row[i] == DBNull.Value)
					{
						output.Append("NULL, ");
					}
					else
					{
						// Invariant culture keeps the decimal point, so 1.5 is written as "1.5",
						// never "1,5".
						output.Append(Convert.ToString(row[i], System.Globalization.CultureInfo.InvariantCulture));
						output.Append(", ");
					}
					
					continue;

				}

				if(this.IsBoolType(column))
				{
					if(row[i] == DBNull.Value)
					{
						output.Append("NULL, ");
					}
					else
					{
						// A bool becomes 1 or 0.
						output.Append(((bool)row[i]) == true ? "1" : "0");
						output.Append(", ");
					}
					continue;
				}

				if(this.IsDateTimeType(column))
				{
					if(row[i] == DBNull.Value)
					{
						output.Append("NULL, ");
					}
					else
					{
						output.Append("'");
						// Written to whole seconds; any milliseconds are dropped.
						output.Append(((DateTime)row[i]).ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture));
						output.Append("'");
						output.Append(", ");
					}
					continue;
				}

				if(this.IsArrayType(column))
				{
					if(row[i] == DBNull.Value)
					{
						output.Append("NULL, ");
					}
					else
					{
						// The bytes become a hex literal: {0x0A, 0xFF} gives 0x0AFF, and an empty
						// array gives "0x".
						output.Append("0x");
						foreach(byte b in (byte[])row[i])
						{
							output.AppendFormat("{0:X2}",b);
						}
						output.Append(", ");
						
					}
					continue;
				}

				if(row[i] == DBNull.Value)
				{
					output.Append("NULL, ");
				}
				else
				{
					output.Append("'");
					// Quotes are doubled and line breaks become CHAR calls: "it's" gives 'it''s',
					// and "a\r\nb" gives 'a' + CHAR(13) + CHAR(10) + 'b'. CRLF is replaced before
					// LF so that it is not split.
					output.Append(row[i].ToString().Replace("'","''").Replace("\r\n","' + CHAR(13) + CHAR(10) + '").Replace("\n","' + CHAR(10) + '"));
					output.Append("'");
					output.Append(", ");
				}
			}

			// Drops the final ", "; a row with no columns makes Substring get length -2 and throw.
			return output.ToString().Substring(0,output.ToString().Length-2);
		}

		protected virtual bool IsNumericType(DataColumn column)
		{
			// A type name such as "System.Int32" is compared in lower case.
			string checkType = column.DataType.ToString().ToLower();

			switch(checkType)
			{
				case "system.byte[]":
				case "system.boolean":
				case "system.datetime":
				case "system.guid":
				case "system.string":
					return false;
			}

			return true;
		}

		protected virtual bool IsArrayType(DataColumn column)
		{
			string checkType = column.DataType.ToString().ToLower();

			switch(checkType)
			{
				case "system.byte[]":
					return true;
			}

			return false;
		}

		protected virtual bool IsDateTimeType(DataColumn column)
		{
			string checkType = column.DataType.ToString().ToLower();

			switch(checkType)
			{
				case "system.datetime":
					return true;
			}

			return false;
		}

		protected virtual bool IsBoolType(DataColumn column)
		{
			string checkType = column.DataType.ToString().ToLower();

			switch(checkType)
			{
				case "system.boolean":
					return true;
			}

			return false;
		}



		/// <summary>
		/// Strips leading "_" and "tbl" repeatedly and case-sensitively: "_tblCustomer" gives
		/// "Customer", and "tbl" alone gives "".
		/// </summary>
		protected virtual string CleanField(string FieldName)
		{
			if(FieldName.StartsWith("_"))
				return CleanField(FieldName.Substring(1));

			if(FieldName.StartsWith("tbl"))
				return CleanField(FieldName.Substring(3));
            
			return FieldName;
		}

		/// <summary>
		/// Also strips replaceText unless the name equals it exactly: with "Order", "OrderId" gives
		/// "Id", but "_Order" gives "Order".
		/// </summary>
		protected virtual string CleanField(string FieldName, string replaceText)
		{
			if(FieldName.StartsWith(replaceText) && FieldName.CompareTo(replaceText)!=0)
				return CleanField(FieldName.Substring(replaceText.Length), replaceText);

			if(FieldName.StartsWith("_"))
				return CleanField(FieldName.Substring(1), replaceText);

			if(FieldName.StartsWith("tbl"))
				return CleanField(FieldName.Substring(3), replaceText);
            
			return FieldName;
		}

		/// <summary>
		/// Matches names case-insensitively; numeric maps to double, and any unlisted name such as
		/// "xml" gives "__UNKNOWN__".
		/// </summary>
		protected virtual string GetCSharpVariableType(string DataTypeName)
		{
			switch(DataTypeName.ToLower())
			{
				case "nchar":
				case "char":
				case "varchar":
				case "nvarchar":
				case "ntext":
				case "text":
					return "string";
				case "float":
				case "smallmoney":
				case "real":
				case "numeric":
				case "money":
					return "double";
				case "decimal":
					return "decimal";
				case "bigint":
					return "long";
				case "integer":
				case "int":
					return "int";
				case "smallint":
					return "short";
				case "tinyint":
					return "byte";
				case "bit":
					return "bool";
				case "smalldatetime":
				case "datetime":
					return "DateTime";
				case "uniqueidentifier":
					return "Guid";
				case "timestamp":
				case "binary":
				case "varbinary":
				case "image":
					return "byte []";
			}

			return "__UNKNOWN__";
		}

		protected virtual string GetTSqlParameter(SqlColumn c)
		{
			string name = string.Empty;
							
			// The column's type is looked up by name; a lookup that yields null makes the next
			// line throw.
			SqlType t = (SqlType)c.Database.Types[c.DataTypeName];
			if(t.Variable)
			{
				// Variable types take a length, so varchar with length 50 gives "varchar(50)";
				// precision types give forms like "decimal(18,2)".
				name = String.Format("{0}({1})", c.DataTypeName, c.Length);
			}
			else
			{
				if(t.IsPrecisionScale)
				{
					name = String.Format("{0}({1},{2})", c.DataTypeName, c.Precision, c.Scale);
				}
				else
				{
					name = String.Format("{0}", c.DataTypeName);
				}
			}

			return name;
		}

		/// <summary>
		/// Renders into a memory stream, flushes it, rewinds to the start and reads everything back
		/// as text.
		/// </summary>
		public string RenderTemplate(SqlDatabase Database, SqlTable Table, SqlView View, SqlStoredProcedure Procedure)
		{
            MemoryStream ms = null; StreamWriter sw = null;
            
            using (ms = new MemoryStream())
            {
                using (sw = new StreamWriter(ms, new UTF8Encoding()))
                {
                    try
                    {
                        this.RenderTemplate(sw, Database, Table, View, Procedure);
                        sw.Flush();
                        ms.Position = 0;

                        using (StreamReader rd = new StreamReader(ms, new UTF8Encoding()))
                        {
                            return rd.ReadToEnd();
                        }
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }
                    finally
                    {
                        // Closes the writer and stream here, and the using blocks dispose them
                        // again; disposing these types twice does no harm.
                        if (sw != null)
                            sw.Close();

                        if (ms != null)
                            ms.Close();

                    }
                }
            }
		}

		public void RenderTemplate(string fileName, SqlDatabase Database, SqlTable Table, SqlView View, SqlStoredProcedure Procedure)
		{
			// Creates or overwrites the file as UTF-8 text and closes it after rendering.
			using(StreamWriter sw = File.CreateText(fileName))
			{
				this.RenderTemplate(sw, Database, Table, View, Procedure);
			}			
		}

		public void RenderTemplate(StreamWriter writer, SqlDatabase Database, SqlTable Table, SqlView View, SqlStoredProcedure Procedure)
		{
			this.WriteTemplate(writer, Database, Table, View, Procedure);
		}

		/// <summary>
		/// The context must be stored before the override runs, because the override reads these
		/// fields rather than taking parameters.
		/// </summary>
		protected void WriteTemplate(StreamWriter writer, SqlDatabase Database, SqlTable Table, SqlView View, SqlStoredProcedure Procedure)
		{
			this.Response = writer;
			this.Database = Database;
			this.Table = Table;
			this.View = View;
			this.Procedure = Procedure;
			this.WriteTemplate();
		}

		/// <summary>
		/// The base version writes nothing; each template overrides it and writes to Response.
		/// </summary>
		protected virtual void WriteTemplate() { }
		
		

	}
}
