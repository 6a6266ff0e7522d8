/*
 * Represents an Access view as a SqlView. It can drop the view through a new OleDb connection, but
 * Script returns an empty string and Refresh adds nothing to the base class.
 */
#region Using Directives

using System;
using System.Text;

using Belverel.SQLTools.Common;
using System.Data;
using System.Data.OleDb;

#endregion

namespace Belverel.SQLTools.MsAccess
{
    public class MsAccessSqlView : SqlView
    {
		public override SqlObjectCollection Columns
		{
			// Returns whatever was assigned. Unlike MsAccessTable.Columns, nothing loads the
			// columns on first access, so this may be null.
			get { return _Columns; }
			set { this._Columns = value; }
		}

        public MsAccessSqlView(SqlDatabase database) : base(database) { }
        public MsAccessSqlView(SqlDatabase database, int id, string owner, string name) : base(database, id, owner, name) { }
        public MsAccessSqlView(SqlDatabase database, int id, string owner, string name, SqlObject.SqlObjectType type) : base(database, id, owner, name, type) { }

        public override void Refresh()
        {
            base.Refresh();
        }

        /// <summary>
        /// Drops the view from the database
        /// </summary>
        /// <returns></returns>
        public override bool Drop()
        {
            try
            {
                // Each call opens its own connection from Database.Connection and closes it after
                // the statement runs.
                using (OleDbConnection connection = (OleDbConnection)Database.Connection.GetConnection(Database.Name))
                {
                    // The name goes inside square brackets, e.g. Name "Sales Q1" gives "drop view
                    // [Sales Q1]".
                    using (OleDbCommand cmd = new OleDbCommand(string.Format("drop view [{0}]", Name), connection))
                    {
                        cmd.CommandType = CommandType.Text;
                        cmd.ExecuteNonQuery();
                    }
                    connection.Close();
                }
                // true is returned only after ExecuteNonQuery succeeds; failures are rethrown
                // rather than turned into false.
                return true;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public override string Script()
        {
            StringBuilder queryText = new StringBuilder();

            return queryText.ToString();
        }
    }
}
