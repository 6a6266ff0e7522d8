using System;
using System.Data;
using System.Text.RegularExpressions;
using System.Xml;
using Belverel.SQLTools.Common;
using System.Data.OleDb;

namespace Belverel.SQLTools.MsAccess
{
    /// <summary>
    /// An Access database file. Objects and types load lazily through MsAccessServer on first read and are
    /// dropped by Refresh.
    /// </summary>
    public class MsAccessDatabase : SqlDatabase
    {
        public override SqlObjectCollection Objects
        {
            get
            {
                if (_objects == null)
                {
                    _objects = MsAccessServer.GetSqlObjects(this);
                }
                return _objects;
            }
            set
            {
                _objects = value;
            }
        }

        public override SqlObjectCollection UserTables
        {
            get
            {
                return Objects[SqlObject.SqlObjectType.UserTable];
            }
        }

        public override SqlObjectCollection SystemTables
        {
            get
            {
                return Objects[SqlObject.SqlObjectType.SystemTable];
            }
        }

        public override SqlObjectCollection Functions
        {
            get
            {
                return Objects[SqlObject.SqlObjectType.Function];
            }
        }

        public override SqlObjectCollection Users
        {
            get
            {
                if (_users == null)
                {
                    _users = new SqlObjectCollection();
                }
                return _users;
            }
            set
            {
                _users = value;
            }
        }

        public override SqlObjectCollection Roles
        {
            get
            {
                if (_roles == null)
                {
                    _roles = new SqlObjectCollection();
                }
                return _roles;
            }
            set
            {
                _roles = value;
            }
        }

        public override SqlObjectCollection Files
        {
            get
            {
                if (_files == null)
                {
                    _files = new SqlObjectCollection();
                }
                return _files;
            }
            set
            {
                _files = value;
            }
        }

        public override SqlObjectCollection Types
        {
            get
            {
                if (_types == null)
                {
                    _types = MsAccessServer.GetSqlDatabaseTypes(this);
                }
                return _types;
            }
            set
            {
                _types = value;
            }
        }

        public override SqlObjectCollection UserTypes
        {
            get
            {
                if (_usertypes == null)
                {
                    _usertypes = new SqlObjectCollection();
                }
                return _usertypes;
            }
            set
            {
                _usertypes = value;
            }
        }

        public override SqlObjectCollection Synonyms
        {
            get
            {
                if (_synonyms == null)
                {
                    _synonyms = new SqlObjectCollection();
                }
                return _synonyms;
            }
            set
            {
                _synonyms = value;
            }
        }

        public MsAccessDatabase(SqlServerConnection connection)
            : base(connection)
        {
        }

        public MsAccessDatabase(SqlServerConnection connection, string name)
            : base(connection, -1, name)
        {
        }

        public MsAccessDatabase(SqlServerConnection connection, int id, string name)
            : base(connection, id, name)
        {
        }

        public override SqlTable CreateNewTable(SqlDatabase database, int id, string owner, string name)
        {
            return new MsAccessTable(database, id, owner, name);
        }

        /// <summary>
        /// An Access database is a file; it is not dropped through SQL.
        /// </summary>
        public override bool Drop()
        {
            throw new NotSupportedException("Drop");
        }

        /// <summary>
        /// Splits the text into GO-separated batches, the same way as the other providers.
        /// </summary>
        private static string[] SplitBatches(string commandText)
        {
            return Regex.Split(commandText + "\n", "\\nGO\\s*?\\r|\\nGO\\s*?\\n|\\nGO\\s*?\\z", RegexOptions.IgnoreCase | RegexOptions.Multiline);
        }

        public override int ExecuteSqlInTransaction(int queryTimeout, string commandText, bool throwOnError, OnDataResultEventHandler resultCallback, OnMessageEventHandler messageCallback)
        {
            int errorCounter = 0;

            OnMessage += messageCallback;
            try
            {
                using (OleDbConnection conn = (OleDbConnection)Connection.GetConnection(Name))
                {
                    using (OleDbTransaction trn = conn.BeginTransaction())
                    {
                        foreach (string command in SplitBatches(commandText))
                        {
                            if (command.Trim().Length == 0)
                                continue;
                            try
                            {
                                SendMessage(command.Trim(), 0);
                                DateTime commandStartTime = DateTime.Now;
                                using (OleDbCommand cmd = new OleDbCommand(command.Trim(), conn, trn))
                                {
                                    cmd.CommandType = CommandType.Text;
                                    cmd.CommandTimeout = queryTimeout;
                                    int i = cmd.ExecuteNonQuery();
                                    if (i == -1)
                                        i = 0;
                                    SendMessage(string.Format("\nCommand Completed Successfully in {0} ({1} rows affected)\n", DateTime.Now - commandStartTime, i), 1);
                                }
                            }
                            catch (Exception ex)
                            {
                                SendMessage(ex.Message, 2);
                                errorCounter++;
                                if (throwOnError)
                                    throw;
                            }
                        }
                        trn.Commit();
                    }
                    conn.Close();
                }
            }
            finally
            {
                if (errorCounter > 0)
                    SendMessage("\n\n*** Warning Command Batch Completed with Errors ***", 2);
                OnMessage -= messageCallback;
            }
            return errorCounter > 0 ? -1 : 0;
        }

        public override int ExecuteSql(int queryTimeout, string commandText, OnDataResultEventHandler resultCallback, OnMessageEventHandler messageCallback)
        {
            int allExecutionRowCount = 0;
            int errorCounter = 0;

            OnMessage += messageCallback;
            try
            {
                using (OleDbConnection conn = (OleDbConnection)Connection.GetConnection(Name))
                {
                    foreach (string command in SplitBatches(commandText))
                    {
                        if (command.Trim().Length == 0)
                            continue;
                        try
                        {
                            SendMessage(command.Trim(), 0);
                            DateTime commandStartTime = DateTime.Now;

                            OleDbClientDataSet rdt = new OleDbClientDataSet(this);
                            rdt.CommandTimeout = queryTimeout;
                            rdt.Execute(conn, command.Trim());

                            SendMessage(string.Format("\nCommand Completed Successfully in {0}\n", DateTime.Now - commandStartTime), 1);

                            for (int i = 0; i < rdt.Tables.Count; i++)
                            {
                                if (resultCallback != null)
                                    resultCallback(command, rdt.Tables[i], rdt.ReadOnly);
                                allExecutionRowCount++;
                            }
                        }
                        catch (Exception ex)
                        {
                            SendMessage(string.Format("*** ERROR: {0} ***\n", ex.Message), 2);
                            errorCounter++;
                        }
                    }
                    conn.Close();
                }

                if (errorCounter > 0)
                    SendMessage("\n\n*** Warning Command Batch Completed with Errors ***", 2);
                else
                    SendMessage("\n\nCommand Batch Completed Successfully", 1);
            }
            finally
            {
                OnMessage -= messageCallback;
            }
            return allExecutionRowCount;
        }

        public override void Refresh()
        {
            _objects = null;
            _types = null;
            _users = null;
            _roles = null;
            _files = null;
        }

        public override void WriteXml(XmlWriter w)
        {
            w.WriteStartElement("SqlDatabase");
            w.WriteAttributeString("name", Name);
            w.WriteAttributeString("id", Id.ToString());

            w.WriteStartElement("Types");
            foreach (SqlType type in Types)
                type.WriteXml(w);
            w.WriteEndElement();

            w.WriteStartElement("Objects");
            foreach (SqlObject obj in Objects)
                obj.WriteXml(w);
            w.WriteEndElement();

            w.WriteEndElement();
        }

        public override SqlDatabase Copy()
        {
            return new MsAccessDatabase(Connection, Id, Name) { Owner = Owner };
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
