using System;
using System.Data;
using System.Data.Common;
using System.Text.RegularExpressions;
using System.Xml;

namespace Belverel.SQLTools.Common
{
    /// <summary>
    /// A database reached through an ADO.NET provider (the MS Access and MySQL libraries). Objects and types
    /// load lazily through the provider's server class on first read and are dropped by Refresh; users,
    /// roles, files, user types and synonyms stay empty. SQL runs in GO-separated batches.
    /// </summary>
    public abstract class AdoNetSqlDatabase : SqlDatabase
    {
        protected AdoNetSqlDatabase(SqlServerConnection connection)
            : base(connection)
        {
        }

        protected AdoNetSqlDatabase(SqlServerConnection connection, int id, string name)
            : base(connection, id, name)
        {
        }

        /// <summary>The database's objects, read from the server.</summary>
        protected abstract SqlObjectCollection LoadObjects();

        /// <summary>The database's data types, read from the server.</summary>
        protected abstract SqlObjectCollection LoadTypes();

        /// <summary>The object type the provider gives its user tables.</summary>
        protected abstract SqlObject.SqlObjectType UserTableType { get; }

        /// <summary>The provider's result set that ExecuteSql fills.</summary>
        protected abstract DynamicDataSet CreateDataSet();

        public override SqlObjectCollection Objects
        {
            get
            {
                if (_objects == null)
                {
                    _objects = LoadObjects();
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
                return Objects[UserTableType];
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
                    _types = LoadTypes();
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
                using (DbConnection conn = (DbConnection)Connection.GetConnection(Name))
                {
                    using (DbTransaction trn = conn.BeginTransaction())
                    {
                        foreach (string command in SplitBatches(commandText))
                        {
                            if (command.Trim().Length == 0)
                                continue;
                            try
                            {
                                SendMessage(command.Trim(), 0);
                                DateTime commandStartTime = DateTime.Now;
                                using (DbCommand cmd = conn.CreateCommand())
                                {
                                    cmd.CommandText = command.Trim();
                                    cmd.Transaction = trn;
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
                using (DbConnection conn = (DbConnection)Connection.GetConnection(Name))
                {
                    foreach (string command in SplitBatches(commandText))
                    {
                        if (command.Trim().Length == 0)
                            continue;
                        try
                        {
                            SendMessage(command.Trim(), 0);
                            DateTime commandStartTime = DateTime.Now;

                            DynamicDataSet rdt = CreateDataSet();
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
    }
}
