/*
 * Represents one SQL Server database and runs SQL scripts against it. Object lists such as tables,
 * users, roles, files, types and synonyms are fetched through MsSqlServer helpers on first read
 * and cached until Refresh clears them. Script execution splits the text into batches on GO lines
 * and runs them on a single connection opened on this database. USE lines switch that connection's
 * database, and progress is reported through SendMessage, with the caller's message handler
 * attached to OnMessage only for the call. Static helpers build and run create, attach, detach,
 * backup and restore statements, doubling quotes in literals and closing brackets in identifiers
 * before splicing values into the SQL text.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text.RegularExpressions;
using System.Xml;
using Belverel.SQLTools.Common;

namespace Belverel.SQLTools.MsSql
{
    /// <summary>
    /// Each cached list property loads on its first read while its field is null and keeps the
    /// result; assigning null through a setter forces a fresh query on the next read.
    /// </summary>
    public class MsSqlDatabase : SqlDatabase
    {
        public override SqlObjectCollection Objects
        {
            get
            {
                if (_objects == null)
                {
                    _objects = MsSqlServer.GetSqlObjects(this, Version);
                    // GetSqlDatabaseInfo runs only when the object list is loaded, and any failure
                    // there is swallowed so the list just fetched is still returned.
                    try { MsSqlServer.GetSqlDatabaseInfo(this); } catch { }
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
                // Not cached separately: every read indexes the cached Objects collection by type,
                // so the first read triggers the Objects load.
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

        public override SqlObjectCollection Users
        {
            get
            {
                if (_users == null)
                {
                    _users = MsSqlServer.GetSqlDatabaseUsers(this);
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
                    _roles = MsSqlServer.GetSqlDatabaseRoles(this);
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
                    _files = MsSqlServer.GetSqlDatabaseFiles(this);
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
                    _types = MsSqlServer.GetSqlDatabaseTypes(this);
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
                    _usertypes = MsSqlServer.GetSqlDatabaseUserTypes(this);
                }
                return _usertypes;
            }
            set
            {
                _usertypes = value;
            }
        }

        public override SqlObjectCollection Functions
        {
            get
            {
                return Objects[SqlObject.SqlObjectType.ScalarFunction];
            }
        }

        public override SqlObjectCollection Synonyms
        {
            get
            {
                if (_synonyms == null)
                {
                    // The filtered result is kept in _synonyms, so a later change to Objects
                    // through its setter is not seen here until Refresh or a null assignment
                    // clears this field.
                    _synonyms = Objects[SqlObject.SqlObjectType.Synonym];
                }
                return _synonyms;
            }
            set
            {
                _synonyms = value;
            }
        }


        public MsSqlDatabase(SqlServerConnection connection)
            : base(connection)
        {
        }

        /// <summary>
        /// No query runs here; id and name are only stored, and every list loads later on first
        /// access.
        /// </summary>
        public MsSqlDatabase(SqlServerConnection connection, int id, string name)
            : base(connection)
        {
            Name = name;
            Id = id;
        }

        public override SqlTable CreateNewTable(SqlDatabase database, int id, string owner, string name)
        {
            // The table is attached to the database argument, not necessarily to this instance.
            return new MsSqlTable(database, id, owner, name);
        }

        public override bool Drop()
        {
            try
            {
                using (SqlConnection conn = (SqlConnection) Connection.GetConnection())
                {
                    // The name is wrapped in brackets with each ']' doubled, so a database named
                    // a]b is dropped as [a]]b].
                    using (SqlCommand cmd = new SqlCommand(string.Format("drop database [{0}]", EscapeIdentifier(Name)), conn))
                    {
                        cmd.CommandType = CommandType.Text;
                        cmd.ExecuteNonQuery();
                    }
                    conn.Close();
                    // This is the only return, and the catch rethrows, so failure always surfaces
                    // as an exception and false is never returned.
                    return true;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public override int ExecuteSqlInTransaction(int queryTimeout, string commandText, bool throwOnError, OnDataResultEventHandler resultCallback, OnMessageEventHandler messageCallback)
        {
            int allExecutionRowCount = 0;
            int errorCounter = 0;
            string currentDatabase = Name;

            // The caller's handler is removed again in the finally block, even when a command
            // throws.
            OnMessage += messageCallback;

            commandText += "\n";

            // A separator is a line holding GO in any case plus optional trailing whitespace, and
            // it must follow a newline, so GO on the first line is not a separator. Example:
            // "select 1\nGO\nselect 2" plus the added newline splits into "select 1" and "select
            // 2\n". With \r\n endings the pieces keep a stray \r or \n, which the later Trim calls
            // remove.
            string[] commands = Regex.Split(commandText, "\\nGO\\s*?\\r|\\nGO\\s*?\\n|\\nGO\\s*?\\z", RegexOptions.IgnoreCase | RegexOptions.Multiline);

            try
            {
                // The connection is used for BeginTransaction and commands without any Open call
                // here, so GetConnection(Name) must hand back an open connection.
                using (SqlConnection conn = (SqlConnection) Connection.GetConnection(Name))
                {
                    // Server info messages such as PRINT output and the connection's state changes
                    // are forwarded to SendMessage while these handlers are attached.
                    conn.StateChange += Connection_StateChange;
                    conn.InfoMessage += Connection_InfoMessage;

                    using (SqlTransaction trn = conn.BeginTransaction())
                    {
                        foreach (string command in commands)
                        {
                            // If any line of the batch matches USE plus a run of word characters
                            // and brackets, the batch is not executed; the connection switches to
                            // that name with the brackets removed, so USE [Sales] selects Sales.
                            Match dbUse = Regex.Match(command.Trim(), @"^USE ([\][\w]+)", RegexOptions.IgnoreCase | RegexOptions.Multiline);

                            if (dbUse.Success)
                            {
                                currentDatabase = dbUse.Result("$1").Replace("[", "").Replace("]", "");
                                conn.ChangeDatabase(currentDatabase);
                            }
                            else if (command.Trim().Length > 0)
                            {
                                try
                                {
                                    SendMessage(command.Trim(), 0);

                                    DateTime commandStartTime = DateTime.Now;

                                    // Each command is bound to trn, since SqlClient rejects a
                                    // command on a connection with a pending local transaction
                                    // unless its Transaction is set.
                                    using (SqlCommand coreCmd = new SqlCommand(command.Trim(), conn, trn))
                                    {
                                        coreCmd.CommandType = CommandType.Text;
                                        coreCmd.CommandTimeout = queryTimeout;

                                        int i = coreCmd.ExecuteNonQuery();
                                        // ExecuteNonQuery returns -1 when no affected-row count
                                        // applies, for example for DDL or under SET NOCOUNT ON; it
                                        // is shown as 0 rows.
                                        if (i == -1)
                                            i = 0;

                                        // The elapsed time is the difference of two DateTime.Now
                                        // readings, printed in TimeSpan format.
                                        SendMessage(string.Format("\nCommand Completed Successfully in {0} ({1} rows affected)\n", DateTime.Now - commandStartTime, i), 1);
                                    }

                                    SendMessage("\n", 0);
                                }
                                catch (Exception ex)
                                {
                                    SendMessage(ex.Message, 2);
                                    errorCounter++;
                                    // Without throwOnError the failure is only counted and the
                                    // loop moves to the next batch. With it, the exception leaves
                                    // the using blocks before Commit, and disposing an uncommitted
                                    // SqlTransaction rolls it back.
                                    if (throwOnError)
                                        throw ex;
                                }
                            }
                        }

                        // Commit is reached only after every batch has been attempted without an
                        // exception escaping the loop.
                        trn.Commit();
                    }

                    // The handlers are detached before Close, so the closing state change is not
                    // reported on the normal path.
                    conn.StateChange -= Connection_StateChange;
                    conn.InfoMessage -= Connection_InfoMessage;
                    conn.Close();
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                // The warning is sent from finally, so it also appears when throwOnError aborts
                // the run at the first failure.
                if (errorCounter > 0)
                    SendMessage("\n\n*** Warning Command Batch Completed with Errors ***", 2);

                OnMessage -= messageCallback;
            }

            return allExecutionRowCount;
        }

        /// <summary>
        /// Runs each GO-separated batch without a transaction, filling one data set per batch and
        /// handing each of its tables to resultCallback. A failing batch is reported and the
        /// remaining batches still run. The return value counts result tables handled, not rows,
        /// and it is incremented even when resultCallback is null.
        /// </summary>
        public override int ExecuteSql(int queryTimeout, string commandText, OnDataResultEventHandler resultCallback, OnMessageEventHandler messageCallback)
        {
            int allExecutionRowCount = 0;
            int errorCounter = 0;
            bool messageCutOff = false;
            string currentDatabase = Name;

            OnMessage += messageCallback;

            commandText += "\n";

            string[] commands = Regex.Split(commandText, "\\nGO\\s*?\\r|\\nGO\\s*?\\n|\\nGO\\s*?\\z", RegexOptions.IgnoreCase | RegexOptions.Multiline);

            // Above 50 batches the echo of each command and its success line are suppressed.
            // Failing commands are still printed together with their error, and server info,
            // connection messages and the final summary are unaffected.
            if (commands.Length > 50)
            {
                messageCutOff = true;
                SendMessage("INFO: Command Batch contains too many commands to display all informational messages therefore only Warnings and Errors will be displayed.\n\n", 1);
            }

            using (SqlConnection conn = (SqlConnection) Connection.GetConnection(Name))
            {
                conn.StateChange += Connection_StateChange;
                conn.InfoMessage += Connection_InfoMessage;

                foreach (string command in commands)
                {
                    // isExec is true when exec or execute followed by a word occurs anywhere in
                    // the batch, in any case.
                    bool isExec = Regex.IsMatch(command.Trim(), @"exec [\w]+|execute [\w]+", RegexOptions.IgnoreCase | RegexOptions.Multiline);
                    Match dbUse = Regex.Match(command.Trim(), @"^USE ([\][\w]+)", RegexOptions.IgnoreCase | RegexOptions.Multiline);

                    if (dbUse.Success)
                    {
                        currentDatabase = dbUse.Result("$1").Replace("[", "").Replace("]", "");
                        conn.ChangeDatabase(currentDatabase);
                    }
                    else if (command.Trim().Length > 0)
                    {
                        try
                        {
                            if (!messageCutOff)
                                SendMessage(command.Trim(),0);

                            DateTime commandStartTime = DateTime.Now;

                            // A new data set is created for each batch, so tables from one batch
                            // never reach the callback for another.
                            SqlClientDataSet rdt = new SqlClientDataSet(this);
                            rdt.CommandTimeout = queryTimeout;
                            rdt.Execute(conn, command.Trim());

                            if (!messageCutOff)
                                SendMessage(string.Format("\nCommand Completed Successfully in {0}\n", DateTime.Now - commandStartTime), 1);

                            // The condition reduces to "not exec, or has rows". For example, exec
                            // p returning only empty tables produces no callback, while select *
                            // from t where 1 = 0 still passes its empty table.
                            if ((!isExec) || (isExec && HasRows(rdt)))
                            {
                                for (int i = 0; i < rdt.Tables.Count; i++)
                                {
                                    DataTable dataTable = rdt.Tables[i];

                                    if (resultCallback != null)
                                        resultCallback(command, dataTable, rdt.ReadOnly);
                                    allExecutionRowCount++;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Under the cut-off this command was never echoed, so it is printed
                            // here to show which batch failed.
                            if (messageCutOff)
                                SendMessage(command.Trim(), 0);

                            SendMessage(string.Format("*** ERROR: {0} ***\n", ex.Message), 2);
                            errorCounter++;
                        }
                    }
                }

                conn.StateChange -= Connection_StateChange;
                conn.InfoMessage -= Connection_InfoMessage;
                conn.Close();
            }

            // Only this summary tells the caller about errors here, because exceptions from
            // individual batches are caught above and never propagate.
            if (errorCounter > 0)
                SendMessage(string.Format("\n\n*** Warning Command Batch Completed with Errors ***"), 2);
            else SendMessage("\n\nCommand Batch Completed Successfully", 1);

            OnMessage -= messageCallback;

            return allExecutionRowCount;
        }

        private bool HasRows(SqlClientDataSet rdt)
        {
            // Returns true at the first table holding any row; a null data set or one without
            // tables gives false.
            if (rdt != null)
                foreach (DataTable t in rdt.Tables)
                    if (t.Rows.Count > 0)
                        return true;

            return false;
        }

        private void Connection_InfoMessage(object sender, SqlInfoMessageEventArgs e)
        {
            // Each info message gets a trailing newline so consecutive messages stay on separate
            // lines.
            SendMessage(e.Message + "\n", 1);
        }

        private void Connection_StateChange(object sender, StateChangeEventArgs e)
        {
            SendMessage("Connection " + e.CurrentState.ToString() + "\n", 1);
        }

        public override void Refresh()
        {
            // Each cleared field reloads on the next read of its property. UserTables,
            // SystemTables and Functions read through Objects, so they reload too.
            _objects = null;
            _roles = null;
            _users = null;
            _files = null;
            _types = null;
            _synonyms = null;
        }

        public override void WriteXml(XmlWriter w)
        {
            // Produces a SqlDatabase element with name and id attributes that contains a Types
            // element and an Objects element, each filled by the items' own WriteXml. Reading
            // Types and Objects here triggers their lazy load, so serializing a fresh instance
            // queries the server.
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

        public override DatabaseVersion GetDatabaseVersion()
        {
            // Queries through the connection on every call; the result is returned and not stored
            // in Version.
            return MsSqlServer.GetDatabaseVersion(Connection);
        }

        public override SqlDatabase Copy()
        {
            // The copy shares the same Connection reference and carries over only id, name,
            // compatibility level, version and owner; cached lists are not copied, so the copy
            // fetches its own.
            return new MsSqlDatabase(Connection, Id, Name)
                       {
                           CompatibilityLevel = CompatibilityLevel,
                           Version = Version,
                           Owner = Owner
                       };
        }

        private static string EscapeLiteral(string value)
        {
            // Doubles single quotes for use inside N'...' literals, so O'Brien becomes O''Brien.
            // Null stays null, and string.Format then inserts an empty string.
            return value == null ? null : value.Replace("'", "''");
        }

        private static string EscapeIdentifier(string value)
        {
            // Doubles closing brackets for use inside [...]; an opening bracket needs no escape
            // inside a bracketed identifier.
            return value == null ? null : value.Replace("]", "]]");
        }

        #region Static methods

        public static bool CreateDatabase(SqlServer server, string name)
        {
            try
            {
                // The connection is obtained without a database name. As in Drop, success returns
                // true and any failure rethrows.
                using (SqlConnection conn = (SqlConnection) server.Connection.GetConnection())
                {
                    using (SqlCommand cmd = new SqlCommand(string.Format("create database [{0}]", EscapeIdentifier(name)), conn))
                    {
                        cmd.CommandType = CommandType.Text;
                        cmd.ExecuteNonQuery();
                    }
                    conn.Close();
                    return true;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// On Azure the catalog views are filtered by user name in SQL. Elsewhere sp_helpuser lists
        /// every user and rows are kept when column 0 equals the user name, ignoring case. Roles
        /// get id -1 since no id is read.
        /// </summary>
        public static SqlObjectCollection GetUserRoles(SqlDatabase database, SqlUser user)
        {
            SqlObjectCollection roleCollection = new SqlObjectCollection();

            try
            {
                if (database.Connection.ServerType == SqlServerType.SqlAzure)
                {
                    using (SqlConnection conn = (SqlConnection)database.Connection.GetConnection(database.Name))
                    {
                        // The user name enters the query as a literal with its quotes doubled.
                        using (SqlCommand cmd = new SqlCommand(string.Format("select g.name from sys.sysusers u, sys.sysusers g, sys.database_role_members m where g.uid = m.role_principal_id and g.issqlrole = 1 and u.uid = m.member_principal_id AND u.name = '{0}'", EscapeLiteral(user.Name)), conn))
                        {
                            cmd.CommandType = CommandType.Text;
                            // CloseConnection closes conn when the reader closes, so the later
                            // conn.Close finds it already closed, which is harmless.
                            using (SqlDataReader result = cmd.ExecuteReader(CommandBehavior.CloseConnection))
                            {
                                if (result != null && result.HasRows)
                                    while (result.Read())
                                        roleCollection.Add(new MsSqlRole(database, -1, MsSqlServer.GetVal(result, 0)));
                                result.Close();
                            }
                        }
                        conn.Close();
                    }
                }
                else 
                { 
                    using (SqlConnection conn = (SqlConnection)database.Connection.GetConnection(database.Name))
                    {
                        using (SqlCommand cmd = new SqlCommand("sp_helpuser NULL", conn))
                        {
                            cmd.CommandType = CommandType.Text;
                            using (SqlDataReader result = cmd.ExecuteReader(CommandBehavior.CloseConnection))
                            {
                                if (result != null && result.HasRows)
                                    while (result.Read())
                                    {
                                        // Every row whose column 0 matches adds its column 1
                                        // value, so several matching rows give several roles, with
                                        // duplicates kept.
                                        if (String.Compare(MsSqlServer.GetVal(result, 0), user.Name, true) == 0)
                                            roleCollection.Add(new MsSqlRole(database, -1, MsSqlServer.GetVal(result, 1)));
                                    }
                                result.Close();
                            }
                        }
                        conn.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return roleCollection;
        }

        public static void AttachDatabase(SqlServerConnection connection, string databaseName, params string[] fileNames)
        {
            try
            {
                using (SqlConnection conn = (SqlConnection)connection.GetConnection())
                {
                    string cmdString = string.Empty;

                    // One file uses sp_attach_single_file_db. Any other count uses sp_attach_db
                    // with each file appended as a further argument, for example sp_attach_db
                    // N'Sales', N'a.mdf', N'b.ldf' for two files. With no files only the name is
                    // sent.
                    if (fileNames.Length == 1)
                    {
                        cmdString = string.Format("sp_attach_single_file_db N'{0}', N'{1}'", EscapeLiteral(databaseName), EscapeLiteral(fileNames[0]));
                    }
                    else
                    {
                        cmdString = string.Format("sp_attach_db N'{0}'", EscapeLiteral(databaseName));
                        for (int i = 0; i < fileNames.Length; i++)
                            cmdString += string.Format(", N'{0}'", EscapeLiteral(fileNames[i]));
                    }

                    using (SqlCommand cmd = new SqlCommand(cmdString, conn))
                    {
                        cmd.CommandType = CommandType.Text;
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public static void DetachDatabase(SqlServerConnection connection, string databaseName)
        {
            try
            {
                // ClearAllPools closes idle pooled connections for every pool in the process, not
                // only this database's; an idle one still on this database would keep it in use
                // and block the detach.
                SqlConnection.ClearAllPools();
                // Force release of the server
                GC.Collect();

                using (SqlConnection conn = (SqlConnection)connection.GetConnection())
                {
                    using (SqlCommand cmd = new SqlCommand(string.Format("sp_detach_db N'{0}', NULL", EscapeLiteral(databaseName)), conn))
                    {
                        cmd.CommandType = CommandType.Text;
                        cmd.ExecuteNonQuery();
                    }
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public enum BackupOption
        {
            /// <summary>
            /// Only DIFFERENTIAL changes the statement; FULL_BACKUP adds no option.
            /// </summary>
            FULL_BACKUP,
            DIFFERENTIAL,
        }

        public enum BackupSetOption
        {
            /// <summary>
            /// OVERWRITE adds FORMAT to the options. APPEND adds nothing, so the server's default
            /// of appending to the media applies.
            /// </summary>
            APPEND,
            OVERWRITE
        }

        /// <summary>
        /// Backs up through a named dump device. An existing device whose physical name equals
        /// fileName is reused; otherwise a device with a generated name is created for this call
        /// and dropped again in the finally block.
        /// </summary>
        public static void BackupDatabase(SqlServerConnection connection, string databaseName, string fileName, string name, string description, BackupOption backupOption, BackupSetOption backupSetOption)
        {
            try
            {
                using (SqlConnection conn = (SqlConnection)connection.GetConnection())
                {
                    // The name is D, then the new GUID's hash code as eight uppercase hex digits,
                    // then _1, for example D3F2A09C1_1. It contains only letters, digits and an
                    // underscore, and it is inserted into sp_addumpdevice and sp_dropdevice
                    // without escaping.
                    string backupDeviceName = "D" + Guid.NewGuid().GetHashCode().ToString("X8") + "_1";
                    bool createDevice = true;

                    try
                    {
                        // See if there is already a backup device for this location
                        try
                        {
                            using (SqlCommand cmd = new SqlCommand(string.Format("SELECT name FROM sysdevices WHERE phyname = N'{0}'", EscapeLiteral(fileName)), conn))
                            {
                                cmd.CommandType = CommandType.Text;
                                // ExecuteScalar returns null when no device matches. In that case,
                                // or if the lookup itself fails, createDevice stays true.
                                string existingDevice = (string)cmd.ExecuteScalar();
                                if (existingDevice != null)
                                {
                                    backupDeviceName = existingDevice;
                                    createDevice = false;
                                }
                            }
                        }
                        catch { }

                        if (createDevice)
                        {
                            // A failed device creation is swallowed and createDevice stays true,
                            // so the finally block still attempts the drop, whose errors are also
                            // ignored.
                            try
                            {
                                using (SqlCommand cmd =
                                    new SqlCommand(
                                        string.Format("sp_addumpdevice 'disk', N'{0}', N'{1}'", backupDeviceName,
                                            EscapeLiteral(fileName)), conn))
                                {
                                    cmd.CommandType = CommandType.Text;
                                    cmd.ExecuteNonQuery();
                                }
                            }
                            catch
                            {
                            }
                        }

                        string cmdStr;

                        cmdStr = string.Format("BACKUP DATABASE [{0}] TO [{1}]", EscapeIdentifier(databaseName), EscapeIdentifier(backupDeviceName));

                        // Add Backup Options
                        cmdStr += " WITH ";

                        bool optionPresent = false;

                        if (backupOption == BackupOption.DIFFERENTIAL)
                        {
                            if (optionPresent) cmdStr += ", ";
                            cmdStr += "DIFFERENTIAL ";
                            optionPresent = true;
                        }

                        if ((name != null) && (name.Length > 0))
                        {
                            if (optionPresent) cmdStr += ", ";
                            cmdStr += string.Format("Name = N'{0}' ", EscapeLiteral(name));
                            optionPresent = true;
                        }

                        if ((description != null) && (description.Length > 0))
                        {
                            if (optionPresent) cmdStr += ", ";
                            cmdStr += string.Format("DESCRIPTION = N'{0}' ", EscapeLiteral(description));
                            optionPresent = true;
                        }

                        if (backupSetOption == BackupSetOption.OVERWRITE)
                        {
                            if (optionPresent) cmdStr += ", ";
                            cmdStr += "FORMAT ";
                            optionPresent = true;
                        }


                        using (SqlCommand cmd = new SqlCommand(cmdStr, conn))
                        {
                            cmd.CommandType = CommandType.Text;
                            // A timeout of 0 removes the client-side limit, since a backup can run
                            // far longer than the 30-second default.
                            cmd.CommandTimeout = 0;
                            cmd.ExecuteNonQuery();
                        }
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }
                    finally
                    {
                        // Only a device created by this call is dropped, and a reused device stays
                        // in place. The drop runs on the same connection before it is closed.
                        if (createDevice)
                        {
                            try
                            {
                                using (SqlCommand cmd = new SqlCommand(string.Format("sp_dropdevice N'{0}', NULL", backupDeviceName), conn))
                                {
                                    cmd.CommandType = CommandType.Text;
                                    cmd.ExecuteNonQuery();
                                }
                            }
                            catch
                            {
                            }
                        }
                    }
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Follows the same device lookup, creation, option building and cleanup as BackupDatabase,
        /// but issues BACKUP LOG and offers no differential choice.
        /// </summary>
        public static void BackupDatabaseLog(SqlServerConnection connection, string databaseName, string fileName, string name, string description, BackupSetOption backupSetOption)
        {
            try
            {
                using (SqlConnection conn = (SqlConnection)connection.GetConnection())
                {
                    string backupDeviceName = "D" + Guid.NewGuid().GetHashCode().ToString("X8") + "_1";
                    bool createDevice = true;

                    try
                    {
                        // See if there is already a backup device for this location
                        try
                        {
                            using (SqlCommand cmd = new SqlCommand(string.Format("SELECT name FROM sysdevices WHERE phyname = N'{0}'", EscapeLiteral(fileName)), conn))
                            {
                                cmd.CommandType = CommandType.Text;
                                string existingDevice = (string)cmd.ExecuteScalar();
                                if (existingDevice != null)
                                {
                                    backupDeviceName = existingDevice;
                                    createDevice = false;
                                }
                            }
                        }
                        catch { }

                        if (createDevice)
                        {
                            try
                            {
                                using (SqlCommand cmd =
                                    new SqlCommand(
                                        string.Format("sp_addumpdevice 'disk', N'{0}', N'{1}'", backupDeviceName,
                                            EscapeLiteral(fileName)), conn))
                                {
                                    cmd.CommandType = CommandType.Text;
                                    cmd.ExecuteNonQuery();
                                }
                            }
                            catch
                            {
                            }
                        }

                        string cmdStr;

                        cmdStr = string.Format("BACKUP LOG [{0}] TO [{1}]", EscapeIdentifier(databaseName), EscapeIdentifier(backupDeviceName));

                        // Add Backup Options
                        cmdStr += " WITH ";

                        bool optionPresent = false;

                        if ((name != null) && (name.Length > 0))
                        {
                            if (optionPresent) cmdStr += ", ";
                            cmdStr += string.Format("Name = N'{0}' ", EscapeLiteral(name));
                            optionPresent = true;
                        }

                        if ((description != null) && (description.Length > 0))
                        {
                            if (optionPresent) cmdStr += ", ";
                            cmdStr += string.Format("DESCRIPTION = N'{0}' ", EscapeLiteral(description));
                            optionPresent = true;
                        }

                        if (backupSetOption == BackupSetOption.OVERWRITE)
                        {
                            if (optionPresent) cmdStr += ", ";
                            cmdStr += "FORMAT ";
                            optionPresent = true;
                        }


                        using (SqlCommand cmd = new SqlCommand(cmdStr, conn))
                        {
                            cmd.CommandType = CommandType.Text;
                            cmd.CommandTimeout = 0;
                            cmd.ExecuteNonQuery();
                        }
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }
                    finally
                    {
                        if (createDevice)
                        {
                            try
                            {
                                using (SqlCommand cmd = new SqlCommand(string.Format("sp_dropdevice N'{0}', NULL", backupDeviceName), conn))
                                {
                                    cmd.CommandType = CommandType.Text;
                                    cmd.ExecuteNonQuery();
                                }
                            }
                            catch
                            {
                            }
                        }
                    }

                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public static void RestoreDatabase(SqlServerConnection connection, string databaseName, string fileName, int backupFileNo, bool replace, SqlObjectCollection sqlBackupSetFiles)
        {
            // Pools are cleared as in DetachDatabase, so idle pooled connections do not keep the
            // target database in use during the restore; this runs before the try block.
            SqlConnection.ClearAllPools();
            // Force release of the server
            GC.Collect();

            try
            {
                using (SqlConnection conn = (SqlConnection) connection.GetConnection())
                {
                    string cmdString = string.Format("RESTORE DATABASE [{0}] FROM DISK = N'{1}' WITH", EscapeIdentifier(databaseName), EscapeLiteral(fileName));

                    // Each MOVE ends with a comma, which works because FILE is always appended
                    // last. Example: file Data to c.mdf, replace true and number 2 give WITH MOVE
                    // N'Data' TO N'c.mdf',  REPLACE, FILE=2. The foreach casts each item, so any
                    // item that is not an MsSqlBackupSetFile throws.
                    foreach (MsSqlBackupSetFile file in sqlBackupSetFiles)
                    {
                        cmdString += string.Format(" MOVE N'{0}' TO N'{1}', ", EscapeLiteral(file.Name), EscapeLiteral(file.FileName));
                    }

                    if (replace == true)
                        cmdString += " REPLACE,";

                    // backupFileNo picks the backup set by position within the file and is
                    // inserted as a number, so it needs no escaping.
                    cmdString += string.Format(" FILE={0}", backupFileNo);

                    using (SqlCommand cmd = new SqlCommand(cmdString, conn))
                    {
                        cmd.CommandType = CommandType.Text;
                        cmd.CommandTimeout = 0;
                        cmd.ExecuteNonQuery();
                    }
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #endregion
    }
}
