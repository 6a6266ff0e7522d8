/*
 * Reads and writes the console's SQL Server tables for queue messages, queue failures, logs, step
 * statistics, projects, steps, triggers, run instances, services, users, step handler assemblies,
 * step history, change markers and settings. Each public method builds a fresh DynamicModels model
 * from ConnectionStringService, runs one or more statements, and turns the returned rows into
 * entities through the protected and private To* mappers near the end. Most methods catch
 * DbException, record it through LogService and rethrow it. The schema version from Settings is
 * re-read on every flag check and sends calls either to the full code paths or to the _V2_14 and
 * _V2_15 variants, which use fewer columns or return empty results. Several operations depend on
 * their order of separate statements, such as deleting dependent rows before a project or
 * renumbering indexes after a delete or move. Registry calls bypass the database code and go to
 * the connection library service chosen in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using Newtonsoft.Json;
using Belverel.Console.Library.Configuration;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Interfaces;
using Belverel.Console.Library.Logging;
using Belverel.Console.Library.Massive;
using Belverel.Console.Library.Queue;
using Belverel.Console.Library.Services;

namespace Belverel.Console.Library
{
    /// <summary>
    /// Implements IDataService against the database reached through ConnectionStringService. It
    /// keeps no copies of rows between calls: every method queries or writes the tables again, so
    /// each result reflects the database at the moment of the call. The only state held is the
    /// injected services and the connection library choice made at construction.
    /// </summary>
    public class DbAccess : IDataService
    {
        /// <summary>
        /// Passed to every DynamicModels factory call. Methods do not keep a model between calls;
        /// each one builds the model it needs from this service at the point of use.
        /// </summary>
        private readonly IConnectionStringService ConnectionStringService;
        /// <summary>
        /// Built in the constructor with this instance as an argument, so the log service and this
        /// class refer to each other. The catch blocks throughout the class use it to record a
        /// DbException before rethrowing it.
        /// </summary>
        private readonly ILogService LogService;
        /// <summary>
        /// Supplies the schema version for every feature flag, the LogExpiry value on the
        /// synchronous write paths, the IsConfigured state, and receives the
        /// LastTriggerConfigChange stamp after trigger edits.
        /// </summary>
        private readonly ISettings Settings;
        /// <summary>
        /// Produces generated SQL text for queue pops, queue length, unique pushes, next-message
        /// lookups, trigger last-run updates, trigger project lists, grouped statistics and
        /// dashboard statistics. The positional arguments passed next to each generated statement
        /// must match the placeholders that statement contains.
        /// </summary>
        private readonly ISqlQueryStatement SqlQueryStatementService;
        /// <summary>
        /// Chosen once in the constructor and never replaced, so every registry call for the life
        /// of this object goes to the same file-backed or database-backed library.
        /// </summary>
        private readonly IConnectionLibraryAdminService ConnectionLibraryService;
        
        private const int RETRY_COUNT = 5;

        /// <summary>
        /// Schema feature flags. Each access re-reads the schema version from Settings. A missing
        /// version counts as "0.00", which turns every feature off. System.Version compares
        /// numerically, part by part: "2.9" is lower than "2.14" because 9 &lt; 14, and "2.14"
        /// itself fails the strict "&gt;" test, so these three features need 2.15 or later.
        /// </summary>
        private bool FeatureProjectGroups => new Version(Settings.GetSchemaVersion() ?? "0.00") > new Version("2.14");
        private bool FeatureDashboards => new Version(Settings.GetSchemaVersion() ?? "0.00") > new Version("2.14");
        private bool FeatureProjectEnabled => new Version(Settings.GetSchemaVersion() ?? "0.00") > new Version("2.14");
        /// <summary>
        /// Strictly greater than 2.15, so a 2.15 schema still takes the reduced paths guarded by
        /// this flag.
        /// </summary>
        private bool FeatureParentInstanceIDEnabled => new Version(Settings.GetSchemaVersion() ?? "0.00") > new Version("2.15");
        /// <summary>
        /// Strictly above 2.18, so a schema of exactly 2.18 still writes step statistics without
        /// the Name column; a 2.19 schema is the first to store the name.
        /// </summary>
        private bool FeatureStepStatisticsNameEnabled => new Version(Settings.GetSchemaVersion() ?? "0.00") > new Version("2.18");
        /// <summary>
        /// These two flags use "&gt;=", so a schema of exactly "3.0" already enables them.
        /// </summary>
        private bool FeatureSystemSettingsEnabled => new Version(Settings.GetSchemaVersion() ?? "0.00") >= new Version("3.0");
        private bool FeatureUserFormsEnabled => new Version(Settings.GetSchemaVersion() ?? "0.00") >= new Version("3.0");

        /// <summary>
        /// Construction order matters: the connection library choice below reads the Settings
        /// field, so it has to come after that field is assigned. LogService is built from the
        /// settings parameter, so it does not depend on the field.
        /// </summary>
        public DbAccess(IConnectionStringService connectionStringService, ISettings settings, ISqlQueryStatement sqlQueryStatementService)
        {
            ConnectionStringService = connectionStringService;
            LogService = new LogService(settings, this);
            Settings = settings;
            SqlQueryStatementService = sqlQueryStatementService;

            // The connection library path is only read once Settings is configured. A non-null
            // path selects the file-backed library; otherwise the database-backed service is used.
            var connectionLibraryPath = Settings.IsConfigured ? Settings.GetSetting<string>(SettingKey.ConnectionLibraryPath) : null;

            // The database-backed library is given the same connection string service and the same
            // LogService instance as this class, so its database and logging go to the same
            // places.
            ConnectionLibraryService = connectionLibraryPath != null ? new ConnectionLibraryFileAdminService(connectionLibraryPath) : new ConnectionLibraryAdminService(connectionStringService, LogService);
        }

        /// <summary>
        /// Returns one page of the queue table. The page number and size are passed straight to
        /// DynamicModels Paged, so page numbering follows that method's convention.
        /// </summary>
        public PagedResult<QueueMessage> QueueMessageGetList(int pageSize, int page)
        {
            // Total is the full row count reported by the paged query, not the number of items on
            // this page. For example, 45 messages read with pageSize 20 give Total 45 and at most
            // 20 Items.
            var result = new PagedResult<QueueMessage>();
            try
            {
                // Paged by ID in ascending order with no filter, so both queued and claimed
                // messages are listed.
                var queryResult = DynamicModels.QueueModel(ConnectionStringService).Paged("", "[ID]", "*", pageSize, page);

                result.PageSize = pageSize;
                result.Total = queryResult.TotalRecords;
                result.Items = new List<QueueMessage>();

                foreach (var item in queryResult.Items) 
                    result.Items.Add(ToQueueMessage(item));
            }
            catch (DbException ex)
            {
                // The exception is written through LogService and then rethrown with throw, which
                // keeps the original stack trace, so callers still see the database error. The
                // same log-and-rethrow block appears throughout this class.
                LogService.LogEvent(ex);
                throw;
            }
            return result;
        }

        /// <summary>
        /// Pages through the failure table the same way QueueMessageGetList pages through the
        /// queue, but maps rows with ToFailureQueueMessage, so BranchName stays unset on every
        /// returned item.
        /// </summary>
        public PagedResult<QueueMessage> QueueFailuresGetList(int pageSize, int page)
        {
            // On the early return the new PagedResult comes back as constructed: PageSize, Total
            // and Items are not filled in by this method.
            var result = new PagedResult<QueueMessage>();
            // On schemas up to 2.15 there is no failure table, so an empty page is returned.
            if (!FeatureParentInstanceIDEnabled) return result;

            try
            {
                var queryResult = DynamicModels.QueueFailureModel(ConnectionStringService).Paged("", "[ID]", "*", pageSize, page);

                result.PageSize = pageSize;
                result.Total = queryResult.TotalRecords;
                result.Items = new List<QueueMessage>();

                foreach (var item in queryResult.Items)
                    result.Items.Add(ToFailureQueueMessage(item));
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
            return result;
        }

        /// <summary>
        /// Deletes by the primary key ID alone. QID, Status and QueueName are not checked, so
        /// whichever row has that ID is removed regardless of whether it is queued or claimed.
        /// </summary>
        public async Task QueueDeleteMessageAsync(QueueMessage message)
        {
            try
            {
                await DynamicModels.QueueModel(ConnectionStringService).DeleteAsync(message.ID).ConfigureAwait(false);
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
        }

        /// <summary>
        /// Counts the entries that the generated length statement selects for the given moment,
        /// narrowed to one queue name by an appended condition.
        /// </summary>
        public async Task<int> QueueGetLengthAsync(string queueName)
        {
            try
            {
                // One UtcNow read is used both when building the statement text and as parameter
                // @0, so both sides work with the same instant.
                var currentTime = DateTime.UtcNow;

                // The appended AND only works when the generated statement ends in a WHERE
                // condition. Parameters are positional: @0 is currentTime and @1 the queue name.
                var value = await DynamicModels.QueueModel(ConnectionStringService).ScalarAsync(SqlQueryStatementService.QueueGetLength(currentTime) + " AND [QueueName]=@1", currentTime, queueName).ConfigureAwait(false);

                // Null or DBNull count as an empty queue and give 0.
                if (value != null && value != DBNull.Value)
                    return (int)value;
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
            return 0;
        }

        public async Task<int> QueueGetLengthAsync()
        {
            try
            {
                var currentTime = DateTime.UtcNow;

                var value = await DynamicModels.QueueModel(ConnectionStringService).ScalarAsync(SqlQueryStatementService.QueueGetLength(currentTime), currentTime).ConfigureAwait(false);

                // The scalar is unboxed directly to int, so the generated statement has to return
                // an int-typed count; a null or DBNull result falls through to 0.
                if (value != null && value != DBNull.Value)
                    return (int)value;
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
            return 0;
        }

        /// <summary>
        /// Looks up a queue row by its QID column. The limit argument of 1 means at most one row is
        /// read, and that row is mapped and returned.
        /// </summary>
        public QueueMessage QueueMessageGet(Guid quid)
        {
            // Returns null on schemas up to 2.15 without querying.
            if (!FeatureParentInstanceIDEnabled)
                return null;

            try
            {
                // The first non-null row ends the method. If the query yields no rows, or only
                // null entries, control falls through to the null return.
                foreach (var item in DynamicModels.QueueModel(ConnectionStringService).All("[QID]=@0", "", 1, "*", quid))
                {
                    if (item != null)
                    {
                        return ToQueueMessage(item);
                    }
                }
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
            return null;
        }

        /// <summary>
        /// Reads matching rows without changing them: nothing is updated or claimed, so the
        /// messages stay in the queue. With a limit of 0 and no ORDER BY text, every matching row
        /// is returned in database order.
        /// </summary>
        public List<QueueMessage> QueuePeekMessages(string queueName)
        {
            var result = new List<QueueMessage>();
            if (!FeatureParentInstanceIDEnabled)
                return result;

            try
            {
                foreach (var item in DynamicModels.QueueModel(ConnectionStringService).All("[QueueName]=@0", "", 0, "*", queueName))
                    result.Add(ToQueueMessage(item));
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
            return result;
        }

        /// <summary>
        /// Unlike the synchronous peek by queue name, this overload has no schema-version check, so
        /// it queries on every schema.
        /// </summary>
        public async Task<IList<QueueMessage>> QueuePeekMessagesAsync(string queueName)
        {
            var result = new List<QueueMessage>();
            try
            {
                var queryResult = await DynamicModels.QueueModel(ConnectionStringService).AllAsync("QueueName=@0", "", 0, "*", queueName).ConfigureAwait(false);
                foreach (var item in queryResult) 
                    result.Add(ToQueueMessage(item));
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }

            return result;
        }

        /// <summary>
        /// The overloads differ only by parameter type: a long selects by InstanceID and an int
        /// selects by ProjectID. A caller holding an instance id in an int variable reaches the
        /// ProjectID overload instead.
        /// </summary>
        public List<QueueMessage> QueuePeekMessages(long instanceID)
        {
            var result = new List<QueueMessage>();
            if (!FeatureParentInstanceIDEnabled)
                return result;

            try
            {
                foreach (var item in DynamicModels.QueueModel(ConnectionStringService).All("[InstanceID]=@0", "", 0, "*", instanceID))
                    result.Add(ToQueueMessage(item));
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
            return result;
        }

        /// <summary>
        /// Lists queue rows created under a given parent run by matching ParentInstanceID; on
        /// schemas up to 2.15 the list is empty without a query.
        /// </summary>
        public List<QueueMessage> QueuePeekMessagesByParentInstanceID(long parentInstanceID)
        {
            var result = new List<QueueMessage>();
            if (!FeatureParentInstanceIDEnabled)
                return result;

            try
            {
                foreach (var item in DynamicModels.QueueModel(ConnectionStringService).All("[ParentInstanceID]=@0", "", 0, "*", parentInstanceID))
                    result.Add(ToQueueMessage(item));
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
            return result;
        }

        /// <summary>
        /// Selects every queue row of one project. See the overload note above about int and long
        /// arguments.
        /// </summary>
        public List<QueueMessage> QueuePeekMessages(int projectID)
        {
            var result = new List<QueueMessage>();
            if (!FeatureParentInstanceIDEnabled)
                return result;

            try
            {
                foreach (var item in DynamicModels.QueueModel(ConnectionStringService).All("[ProjectID]=@0", "", 0, "*", projectID))
                    result.Add(ToQueueMessage(item));
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
            return result;
        }

        /// <summary>
        /// Claims and returns at most one message through the generated pop statement. Only the
        /// first returned row is mapped; any further rows the statement might return are ignored.
        /// </summary>
        public async Task<QueueMessage> QueuePopMessageAsync(string dependencyName)
        {
            // currentTime is read once and used both inside the statement builder and as
            // positional parameter @2, so both agree on the instant.
            var currentTime = DateTime.UtcNow;
            // A fresh Guid is made on every pop. It goes both into building the pop statement and
            // in as parameter @0, so each call's statement carries its own QID value.
            var qid = Guid.NewGuid();

            // An empty dependency name is turned into null, so the pop statement receives null
            // rather than "". Whitespace-only names are passed through unchanged here.
            dependencyName = (string.IsNullOrEmpty(dependencyName) ? null : dependencyName);

            try
            {
                // Parameters are positional: @0 is the qid passed through GuidToDbType, @1 the
                // dependency name or null, @2 the time. Their order must match the placeholders in
                // the generated statement.
                var queryResult = await DynamicModels.QueueModel(ConnectionStringService).QueryAsync(SqlQueryStatementService.QueueMessagePop(qid, dependencyName, currentTime), GuidToDbType(qid), dependencyName, currentTime).ConfigureAwait(false);
                foreach (var item in queryResult)
                {
                    // Returning from inside the loop stops the enumeration after the first row, so
                    // a second row is never read.
                    return ToQueueMessage(item);
                }
            }
            catch (SqlException ex)
            {
                // SQL Server error 1205 means this session was chosen as the deadlock victim. The
                // pop is then reported as "no message" (null), the same as an empty queue, so the
                // caller simply polls again. Any other SqlException is rethrown without being
                // logged here. Only SqlException is caught, not the wider DbException used
                // elsewhere.
                if (ex.Number == 1205) // Deadlock
                {
                    LogService.LogEvent(LogSeverity.Error, "DbAccess", ex.Message, ex.ToString());
                    return null;
                }

                throw;
            }

            //We only get here if we have fetched zero rows back.
            return null;
        }

        /// <summary>
        /// Reads one failure row by its primary key through Single, on schemas above 2.15.
        /// </summary>
        public QueueMessage QueueFailureGet(long id)
        {
            if (!FeatureParentInstanceIDEnabled)
                return null;

            try
            {
                var result = DynamicModels.QueueFailureModel(ConnectionStringService).Single(id);
                // Single returns null for an unknown id, which maps to a null result.
                if (result != null) return ToFailureQueueMessage(result);
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
            return null;
        }

        /// <summary>
        /// Unlike the failure reads and inserts, the delete has no schema-version check, so it is
        /// sent to the failure model on every schema.
        /// </summary>
        public void QueueFailureDelete(long queueMessageID)
        {
            try
            {
                DynamicModels.QueueFailureModel(ConnectionStringService).Delete(queueMessageID);
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
        }

        /// <summary>
        /// Status, QID and PopTime are written in a single update keyed by the row ID, so the three
        /// columns change together.
        /// </summary>
        public void QueueUnlockMessage(long queueMessageID)
        {
            try
            {
                // Unlocking clears QID and PopTime and puts the row back to Queued, so the pop
                // statement can claim it again.
                DynamicModels.QueueModel(ConnectionStringService).Update(new
                {
                    Status = (int)QueueMessageStatus.Queued,
                    QID = DBNull.Value,
                    PopTime = DBNull.Value
                }, queueMessageID);
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
        }

        /// <summary>
        /// On schemas up to 2.15 the push returns without writing anything and without raising an
        /// error, so the caller cannot tell that no row was stored.
        /// </summary>
        public void QueuePushMessage(QueueMessage message)
        {
            if (!FeatureParentInstanceIDEnabled) return;
            try
            {
                
                // The message's own Status is not used: every pushed row starts as Queued. Name is
                // passed through DbHelper.OrNull while the other text columns go through
                // OrDBNullAndTrim.
                DynamicModels.QueueModel(ConnectionStringService).Insert(new
                {
                    message.ParentInstanceID,
                    message.InstanceID,
                    message.ProjectID,
                    BranchName = DbHelper.OrDBNullAndTrim(message.BranchName), 
                    message.QueueName,
                    message.QueueTime,
                    DependencyName = DbHelper.OrDBNullAndTrim(message.DependencyName),
                    Name = DbHelper.OrNull(message.Name),
                    Data = DbHelper.OrDBNullAndTrim(message.Message),
                    Context = DbHelper.OrDBNullAndTrim(message.Context),
                    State = DbHelper.OrDBNullAndTrim(message.State),
                    Status = (int)QueueMessageStatus.Queued,
                    message.RetryCount,
                    StatusMessage = DbHelper.OrDBNullAndTrim(message.StatusMessage),
                    message.SleepTime
                });
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
        }

        /// <summary>
        /// Inserts the message through the generated unique-message statement and returns the id
        /// the statement reports. Both branches bind the same thirteen positional values:
        /// ParentInstanceID, InstanceID, ProjectID, QueueName, DependencyName, BranchName, Name,
        /// Message, Context, QueueTime, then ProjectID, QueueName and BranchName again.
        /// </summary>
        public async Task<long> QueuePushUniqueMessageAsync(QueueMessage message)
        {
            try
            {
                if (message.BranchName == null)
                {
                    // A null BranchName uses the statement overload without the trailing branch
                    // argument. The argument list is still identical to the non-null branch, so
                    // the positional parameters line up the same way in both.
                    var result = await DynamicModels.Any(ConnectionStringService).ScalarAsync(SqlQueryStatementService.QueueUniqueMessage(message.ParentInstanceID, message.InstanceID, message.ProjectID, message.QueueName, message.DependencyName, message.BranchName, message.Name, message.Message, message.Context, message.QueueTime, message.ProjectID, message.QueueName),
                                                              message.ParentInstanceID,
                                                              message.InstanceID,
                                                              message.ProjectID,
                                                              DbHelper.OrDBNullAndTrim(message.QueueName),
                                                              DbHelper.OrDBNullAndTrim(message.DependencyName),
                                                              DbHelper.OrDBNullAndTrim(message.BranchName),
                                                              DbHelper.OrDBNullAndTrim(message.Name),
                                                              DbHelper.OrDBNullAndTrim(message.Message),
                                                              DbHelper.OrDBNullAndTrim(message.Context),
                                                              message.QueueTime,
                                                              message.ProjectID,
                                                              DbHelper.OrDBNullAndTrim(message.QueueName),
                                                              DbHelper.OrDBNullAndTrim(message.BranchName)).ConfigureAwait(false);

                    // DBNull means the statement returned no id. The method then falls through and
                    // returns message.ID unchanged. A plain null result is not DBNull, and
                    // Convert.ToInt64(null) yields 0.
                    if (result != DBNull.Value)
                    {
                        message.ID = Convert.ToInt64(result);
                        return message.ID;
                    }
                }
                else
                {
                    var result = await DynamicModels.Any(ConnectionStringService).ScalarAsync(SqlQueryStatementService.QueueUniqueMessage(message.ParentInstanceID, message.InstanceID, message.ProjectID, message.QueueName, message.DependencyName, message.BranchName, message.Name, message.Message, message.Context, message.QueueTime, message.ProjectID, message.QueueName, message.BranchName),
                                                               message.ParentInstanceID,
                                                               message.InstanceID,
                                                               message.ProjectID,
                                                               DbHelper.OrDBNullAndTrim(message.QueueName),
                                                               DbHelper.OrDBNullAndTrim(message.DependencyName),
                                                               DbHelper.OrDBNullAndTrim(message.BranchName),
                                                               DbHelper.OrDBNullAndTrim(message.Name),
                                                               DbHelper.OrDBNullAndTrim(message.Message),
                                                               DbHelper.OrDBNullAndTrim(message.Context),
                                                               message.QueueTime,
                                                               message.ProjectID,
                                                               DbHelper.OrDBNullAndTrim(message.QueueName),
                                                               DbHelper.OrDBNullAndTrim(message.BranchName)).ConfigureAwait(false);

                    if (result != DBNull.Value)
                    {
                        message.ID = Convert.ToInt64(result);
                        return message.ID;
                    }
                }
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
            // Reached when the statement returned DBNull. The message then keeps the ID it had on
            // entry, and that value is returned.
            return message.ID;
        }

        /// <summary>
        /// Builds one unique-insert command per message and sends them all through a single
        /// ExecuteAsync call. Unlike the single-message version, no ids are copied back onto the
        /// messages.
        /// </summary>
        public async Task QueuePushUniqueMessagesAsync(IEnumerable<QueueMessage> messages)
        {
            try
            {
                // Select is lazy. Each command is built only when ExecuteAsync enumerates the
                // sequence, so a message that fails to build a command is hit during execution,
                // not here.
                var commands = messages.Select(message =>
                                    DynamicModels.Any(ConnectionStringService).CreateAnyCommand(
                                        message.BranchName == null ? SqlQueryStatementService.QueueUniqueMessage(message.ParentInstanceID, message.InstanceID, message.ProjectID, message.QueueName, message.DependencyName, message.BranchName, message.Name, message.Message, message.Context, message.QueueTime, message.ProjectID, message.QueueName)
                                                                   : SqlQueryStatementService.QueueUniqueMessage(message.ParentInstanceID, message.InstanceID, message.ProjectID, message.QueueName, message.DependencyName, message.BranchName, message.Name, message.Message, message.Context, message.QueueTime, message.ProjectID, message.QueueName, message.BranchName),
                                        message.ParentInstanceID,
                                        message.InstanceID,
                                        message.ProjectID, 
                                        DbHelper.OrDBNullAndTrim(message.QueueName),
                                        DbHelper.OrDBNullAndTrim(message.DependencyName),
                                        DbHelper.OrDBNullAndTrim(message.BranchName),
                                        DbHelper.OrDBNullAndTrim(message.Name),
                                        DbHelper.OrDBNullAndTrim(message.Message),
                                        DbHelper.OrDBNullAndTrim(message.Context),
                                        message.QueueTime,
                                        message.ProjectID,
                                        DbHelper.OrDBNullAndTrim(message.QueueName),
                                        DbHelper.OrDBNullAndTrim(message.BranchName)));

                // A DbException from any command is logged once and rethrown; the messages are not
                // retried one at a time here.
                await DynamicModels.Any(ConnectionStringService).ExecuteAsync(commands).ConfigureAwait(false);
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
        }

        /// <summary>
        /// Moves a failure row back into the queue in three steps: read the failure row, insert a
        /// new queued copy, then delete the failure row.
        /// </summary>
        public void QueueReQueueMessage(long id)
        {
            if (!FeatureParentInstanceIDEnabled)
                return;

            try
            {
                // QueueFailureGet returns null on an older schema or for an unknown id, in which
                // case nothing is inserted or deleted.
                var message = QueueFailureGet(id);
                if (message != null)
                {
                    // The requeue starts fresh: RetryCount and SleepTime are set to 0, QueueTime
                    // to now. State and StatusMessage are not carried over.
                    DynamicModels.QueueModel(ConnectionStringService).Insert(new
                    {
                        message.ParentInstanceID,
                        message.InstanceID,
                        message.ProjectID,
                        BranchName = DbHelper.OrDBNullAndTrim(message.BranchName), 
                        message.QueueName,
                        DependencyName = DbHelper.OrDBNullAndTrim(message.DependencyName),
                        Name = DbHelper.OrDBNullAndTrim(message.Name),
                        Data = DbHelper.OrDBNullAndTrim(message.Message),
                        Context = DbHelper.OrDBNullAndTrim(message.Context),
                        QueueTime = DateTime.UtcNow,
                        Status = (int)QueueMessageStatus.Queued,
                        RetryCount = 0,
                        SleepTime = 0
                    });

                    // The failure row is removed only after the new queue row was inserted. If the
                    // insert throws, the failure entry stays and the message can be requeued
                    // again.
                    QueueFailureDelete(id);
                }
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
        }

        /// <summary>
        /// Inserts a new queued copy of the given message. The row the message came from is neither
        /// deleted nor updated here, so a caller that wants a move must remove the old row itself.
        /// </summary>
        public async Task QueueReQueueMessageAsync(QueueMessage message)
        {
            try
            {
                // Unlike the failure-table requeue, this keeps State, StatusMessage and SleepTime
                // and counts one more retry. For example, a message with RetryCount 2 is
                // reinserted with 3.
                await DynamicModels.QueueModel(ConnectionStringService).InsertAsync(new
                {
                    message.ParentInstanceID,
                    message.InstanceID,
                    message.ProjectID,
                    BranchName = DbHelper.OrDBNullAndTrim(message.BranchName),
                    message.QueueName,
                    DependencyName = DbHelper.OrDBNullAndTrim(message.DependencyName),
                    Name = DbHelper.OrDBNullAndTrim(message.Name),
                    Data = DbHelper.OrDBNullAndTrim(message.Message),
                    Context = DbHelper.OrDBNullAndTrim(message.Context),
                    State = DbHelper.OrDBNullAndTrim(message.State),
                    QueueTime = DateTime.UtcNow,
                    Status = (int)QueueMessageStatus.Queued,
                    RetryCount = message.RetryCount + 1,
                    StatusMessage = DbHelper.OrDBNullAndTrim(message.StatusMessage),
                    message.SleepTime
                }).ConfigureAwait(false);
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
        }

        /// <summary>
        /// Writes a Failed copy of the message to the failure table with RetryCount raised by one,
        /// so a message at 4 is stored with 5. The queue row itself is left where it is.
        /// </summary>
        public void QueueFailMessage(QueueMessage message)
        {
            if (!FeatureParentInstanceIDEnabled)
                return;

            try
            {
                // The failure row gets no BranchName, and ToFailureQueueMessage does not read one
                // back, so a message requeued from the failure table has no branch.
                DynamicModels.QueueFailureModel(ConnectionStringService).Insert(new
                {
                    message.ParentInstanceID,
                    message.InstanceID,
                    message.ProjectID, 
                    message.QueueName,
                    DependencyName = DbHelper.OrDBNullAndTrim(message.DependencyName),
                    Name = DbHelper.OrDBNullAndTrim(message.Name),
                    message.QueueTime,
                    Data = DbHelper.OrDBNullAndTrim(message.Message),
                    Context = DbHelper.OrDBNullAndTrim(message.Context),
                    State = DbHelper.OrDBNullAndTrim(message.State),
                    Status = (int)QueueMessageStatus.Failed,
                    RetryCount = (message.RetryCount + 1),
                    StatusMessage = DbHelper.OrDBNullAndTrim(message.StatusMessage),
                    message.SleepTime
                });

            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
        }

        public DateTime? QueueNextMessage(string depedencyName)
        {
            // Unlike the pop, whitespace-only names count as "no dependency" here and become null.
            depedencyName = (string.IsNullOrWhiteSpace(depedencyName) ? null : depedencyName);

            // Only the first row is used. Its QueueTime may come back as a DateTime or a string,
            // and ToNullableDateTime handles both.
            foreach (var item in DynamicModels.QueueModel(ConnectionStringService).Query(SqlQueryStatementService.QueueNextMessage(depedencyName), depedencyName))
                return ToNullableDateTime(item["QueueTime"]);

            return null;
        }

        /// <summary>
        /// Instance end times here come from DateTimeHelper.UtcNow, while the rest of this class
        /// reads DateTime.UtcNow directly.
        /// </summary>
        public void QueueReset()
        {
            try
            {
                // The queue is emptied first, then every run still flagged with Result 0 or 4 is
                // closed with Result 3 and an end time. Steps and projects left at status 1 are
                // moved to 4 and 3. These literal codes must match the enum values used elsewhere.
                DynamicModels.Any(ConnectionStringService).Execute("DELETE FROM Queue");

                DynamicModels.Any(ConnectionStringService).Execute("UPDATE Instance SET Endtime = @0, Result = 3 WHERE Result IN (0, 4)", DateTimeHelper.UtcNow);
                DynamicModels.Any(ConnectionStringService).Execute("UPDATE Steps SET Status = 4 WHERE Status = 1");
                DynamicModels.Any(ConnectionStringService).Execute("UPDATE Projects SET Status = 3 WHERE Status = 1");
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
        }

        /// <summary>
        /// Unlike most reads in this class, a DbException is not caught or logged here; it goes
        /// straight to the caller. The entry is mapped without project or step names.
        /// </summary>
        public LogEntry LogGet(long id)
        {
            var result = DynamicModels.LogModel(ConnectionStringService).Single(id);
            if (result != null) return ToLogEntry(result);
            return null;
        }

        /// <summary>
        /// Runs three queries per call: the project name map, the step name map, then the log rows
        /// for the instance.
        /// </summary>
        public ICollection<LogEntry> LoggingGetList(long instanceID)
        {
            var result = new List<LogEntry>();

            // The project and step name maps are loaded once per call and used to label every
            // returned entry. Unknown ids simply leave the name unset.
            var projects = this.ProjectGetNamesList();
            var steps = this.StepGetNamesList();

            // At most 1000 log rows, oldest first by ID.
            foreach (var item in DynamicModels.LogModel(ConnectionStringService).All("[InstanceID]=@0", "[ID]", 1000, "*", instanceID))
                result.Add(ToLogEntry(item, projects, steps));

            return result;
        }

        public PagedResult<LogEntry> LoggingGetList(long instanceID, int pageSize, int page, int severity)
        {
            var result = new PagedResult<LogEntry>();

            var projects = this.ProjectGetNamesList();
            var steps = this.StepGetNamesList();

            // Severity is treated as a bit mask. A row matches when it shares any bit with the
            // requested mask. For example, a mask of 6 returns rows with severity 2 or 4, but not
            // 1.
            var queryResult = DynamicModels.LogModel(ConnectionStringService).Paged("[InstanceID]=@0 AND ([Severity] & @1) <> 0", "[ID] ASC", "*", pageSize, page, instanceID, severity);

            // Total counts only rows that pass both the instance filter and the severity mask, so
            // it can be smaller than the instance's full log.
            result.PageSize = pageSize;
            result.Total = queryResult.TotalRecords;
            result.Items = new List<LogEntry>();

            foreach (var item in queryResult.Items)
                result.Items.Add(ToLogEntry(item, projects, steps));

            return result;
        }

        /// <summary>
        /// Pages through every log row across all instances without a severity filter.
        /// </summary>
        public PagedResult<LogEntry> LoggingGetList(int pageSize, int page)
        {
            var result = new PagedResult<LogEntry>();

            var projects = this.ProjectGetNamesList();
            var steps = this.StepGetNamesList();

            // Newest first. This differs from the per-instance overload, which pages oldest first.
            var queryResult = DynamicModels.LogModel(ConnectionStringService).Paged("", "[ID] DESC", "*", pageSize, page);

            result.PageSize = pageSize;
            result.Total = queryResult.TotalRecords;
            result.Items = new List<LogEntry>();

            foreach (var item in queryResult.Items)
                result.Items.Add(ToLogEntry(item, projects, steps));

            return result;
        }

        /// <summary>
        /// Severity-masked page across all instances, newest first. A mask of 0 matches nothing,
        /// because any severity ANDed with 0 is 0.
        /// </summary>
        public PagedResult<LogEntry> LoggingGetList(int pageSize, int page, int severity)
        {
            var result = new PagedResult<LogEntry>();

            var projects = this.ProjectGetNamesList();
            var steps = this.StepGetNamesList();

            var queryResult = DynamicModels.LogModel(ConnectionStringService).Paged("([Severity] & @0) <> 0", "[ID] DESC", "*", pageSize, page, severity);

            result.PageSize = pageSize;
            result.Total = queryResult.TotalRecords;
            result.Items = new List<LogEntry>();

            foreach (var item in queryResult.Items)
                result.Items.Add(ToLogEntry(item, projects, steps));

            return result;
        }

        /// <summary>
        /// Returns the 1000 newest entries across all instances, each labelled with project and
        /// step names from the maps loaded above.
        /// </summary>
        public ICollection<LogEntry> LoggingGetList()
        {
            var result = new List<LogEntry>();

            Dictionary<int, string> projects = this.ProjectGetNamesList();
            Dictionary<int, string> steps = this.StepGetNamesList();

            foreach (var item in DynamicModels.LogModel(ConnectionStringService).All("", "[ID] DESC", 1000))
                result.Add(ToLogEntry(item, projects, steps));

            return result;
        }

        public void LoggingLogEvent(LogSeverity severity, string category, string message, string trace)
        {
            // Start and end are two separate UtcNow reads, so they may differ by a tick.
            LoggingLogEvent(severity, category, message, trace, DateTime.UtcNow, DateTime.UtcNow);
        }

        /// <summary>
        /// Category and Message are passed to OrDBNullAndTrim with limits of 255 and 1024; Trace is
        /// passed without a limit. This overload writes no instance, project or step id.
        /// </summary>
        public void LoggingLogEvent(LogSeverity severity, string category, string message, string trace, DateTime startTime, DateTime endTime)
        {
            // Expires is LogExpiry days after the moment of the write, with LogExpiry read through
            // Settings on each call. For LogExpiry 14, an entry written at noon expires 14 days
            // later at noon.
            DynamicModels.LogModel(ConnectionStringService).Insert(new
            {
                Severity = (int)severity,
                Category = DbHelper.OrDBNullAndTrim(category, 255),
                StartTime = startTime,
                EndTime = endTime,
                Message = DbHelper.OrDBNullAndTrim(message, 1024),
                Trace = DbHelper.OrDBNullAndTrim(trace),
                Expires = DateTime.UtcNow.AddDays(Settings.GetSetting<int>(SettingKey.LogExpiry))
            });
        }

        public async Task LoggingLogEventAsync(LogSeverity severity, string category, string message, string trace, DateTime startTime, DateTime endTime)
        {
            // The async paths read LogExpiry from the database with a default of 30 days. The sync
            // paths read it through Settings.
            var expiry = await GetSettingAsync(SettingKey.LogExpiry, 30);

            // Like the synchronous overload without ids, this row carries no instance, project or
            // step id.
            await DynamicModels.LogModel(ConnectionStringService).InsertAsync(new
            {
                Severity = (int)severity,
                Category = DbHelper.OrDBNullAndTrim(category, 255),
                StartTime = startTime,
                EndTime = endTime,
                Message = DbHelper.OrDBNullAndTrim(message, 1024),
                Trace = DbHelper.OrDBNullAndTrim(trace),
                Expires = DateTime.UtcNow.AddDays(expiry)
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Writes the same row as the synchronous overload with ids, but LogExpiry comes from the
        /// database with a 30-day default instead of from Settings.
        /// </summary>
        public async Task LoggingLogEventAsync(long instanceID, int projectID, int stepID, LogSeverity severity, string category, string message, string trace, DateTime startTime, DateTime endTime)
        {
            var expiry = await GetSettingAsync(SettingKey.LogExpiry, 30);

            await DynamicModels.LogModel(ConnectionStringService).InsertAsync(new
            {
                InstanceID = instanceID,
                ProjectID = projectID,
                StepID = stepID,
                Severity = (int)severity,
                Category = DbHelper.OrDBNullAndTrim(category, 255),
                StartTime = startTime,
                EndTime = endTime,
                Message = DbHelper.OrDBNullAndTrim(message, 1024),
                Trace = DbHelper.OrDBNullAndTrim(trace),
                Expires = DateTime.UtcNow.AddDays(expiry)
            }).ConfigureAwait(false);
        }

        public async Task LoggingLogEventAsync(IEnumerable<LogEntry> logEntries)
        {
            var expiry = await GetSettingAsync(SettingKey.LogExpiry, 30);

            // The same model instance creates every insert command and then executes them, so the
            // whole batch goes through one DynamicModels object.
            var dm = DynamicModels.LogModel(ConnectionStringService);
            // Every entry in the batch shares the same expiry, taken from one settings read.
            await dm.ExecuteAsync(logEntries.Select(o => dm.CreateInsertCommand(new
            {
                o.InstanceID,
                o.ProjectID,
                o.StepID,
                Severity = (int)o.Severity,
                Category = DbHelper.OrDBNullAndTrim(o.Category, 255),
                StartTime = o.StartTime,
                EndTime = o.EndTime,
                Message = DbHelper.OrDBNullAndTrim(o.Message, 1024),
                Trace = DbHelper.OrDBNullAndTrim(o.Trace),
                Expires = DateTime.UtcNow.AddDays(expiry)
            }))).ConfigureAwait(false);
        }

        /// <summary>
        /// Delegates to the full overload below, with the current time given as both start and end.
        /// </summary>
        public void LoggingLogEvent(long instanceID, int projectID, int stepID, LogSeverity severity, string category, string message, string trace)
        {
            LoggingLogEvent(instanceID, projectID, stepID, severity, category, message, trace, DateTime.UtcNow, DateTime.UtcNow);
        }

        /// <summary>
        /// Logs the specified event item into the Logging Database
        /// </summary>
        /// <param name="instanceID">The InstanceID</param>
        /// <param name="projectID">The ProjectID</param>
        /// <param name="stepID">The StepID</param>
        /// <param name="severity">The severity.</param>
        /// <param name="category">Category.</param>
        /// <param name="message">Message.</param>
        /// <param name="trace">Trace.</param>
        /// <param name="startTime">Start Time</param>
        /// <param name="endTime">End Time</param>
        public void LoggingLogEvent(long instanceID, int projectID, int stepID, LogSeverity severity, string category, string message, string trace, DateTime startTime, DateTime endTime)
        {
            // LogExpiry is read through Settings on every call, and the expiry counts from the
            // moment of the write, not from startTime or endTime.
            DynamicModels.LogModel(ConnectionStringService).Insert(new
            {
                InstanceID = instanceID,
                ProjectID = projectID,
                StepID = stepID,
                Severity = (int)severity,
                Category = DbHelper.OrDBNullAndTrim(category, 255), 
                StartTime = startTime,
                EndTime = endTime,
                Message = DbHelper.OrDBNullAndTrim(message, 1024),
                Trace = DbHelper.OrDBNullAndTrim(trace),
                Expires = DateTime.UtcNow.AddDays(Settings.GetSetting<int>(SettingKey.LogExpiry))
            });
        }

        public void LoggingLogEvent(IEnumerable<LogEntry> logEntries)
        {
            // Computed once, so every entry in the batch expires at the same moment.
            var expires = DateTime.UtcNow.AddDays(Settings.GetSetting<int>(SettingKey.LogExpiry));

            var dm = DynamicModels.LogModel(ConnectionStringService);
            // Select is lazy, so each insert command is created while Execute enumerates the
            // sequence; an empty sequence yields no commands.
            dm.Execute(logEntries.Select(o => dm.CreateInsertCommand(new
            {
                o.InstanceID,
                o.ProjectID,
                o.StepID,
                Severity = (int)o.Severity,
                Category = DbHelper.OrDBNullAndTrim(o.Category, 255),
                StartTime = o.StartTime,
                EndTime = o.EndTime,
                Message = DbHelper.OrDBNullAndTrim(o.Message, 1024),
                Trace = DbHelper.OrDBNullAndTrim(o.Trace),
                Expires = expires
            })));
        }

        /// <summary>
        /// Adds A New Step Statistics Entry
        /// </summary>
        /// <param name="instanceID">Instance ID</param>
        /// <param name="projectID">Project ID</param>
        /// <param name="stepID">Step ID</param>
        /// <param name="startTime">Start Time</param>
        /// <param name="endTime">End Time</param>
        /// <param name="result">Result</param>
        /// <param name="sourceCount">Step Source Count</param>
        /// <param name="targetCount">Step Target Count</param>
        /// <param name="totalAdd">Total Added</param>
        /// <param name="totalUpdate">Total Updated</param>
        /// <param name="totalDelete">Total Deleted</param>
        public void StepStatisticsAdd(long instanceID, int projectID, int stepID, DateTime startTime, DateTime endTime, StepStatus result, int sourceCount, int targetCount, int totalAdd, int totalUpdate, int totalDelete)
        {
            // All three ids must be positive; zero or negative values throw before any database
            // access.
            if (instanceID <= 0) throw new ArgumentException("InstanceID must be set");
            if (projectID <= 0) throw new ArgumentException("ProjectID must be set");
            if (stepID <= 0) throw new ArgumentException("StepID must be set");

            try
            {
                // Expires counts LogExpiry days from the time of the write, not from endTime, so a
                // long-running step's statistics live the same span as a short one's.
                DynamicModels.StepStatisticsModel(ConnectionStringService).Insert(new
                {
                    InstanceID = instanceID,
                    ProjectID = projectID,
                    StepID = stepID,
                    StartTime = startTime,
                    EndTime = endTime,
                    Result = (int)result,
                    SourceCount = sourceCount,
                    TargetCount = targetCount,
                    TotalAddCount = totalAdd,
                    TotalUpdateCount = totalUpdate,
                    TotalDeleteCount = totalDelete,
                    Expires = DateTime.UtcNow.AddDays(Settings.GetSetting<int>(SettingKey.LogExpiry))
                });
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
        }

        /// <summary>
        /// Adds A New Step Statistics Entry
        /// </summary>
        /// <param name="instanceID">Instance ID</param>
        /// <param name="projectID">Project ID</param>
        /// <param name="stepID">Step ID</param>
        /// <param name="name">Step Statistic Name</param>
        /// <param name="startTime">Start Time</param>
        /// <param name="endTime">End Time</param>
        /// <param name="result">Result</param>
        /// <param name="sourceCount">Step Source Count</param>
        /// <param name="targetCount">Step Target Count</param>
        /// <param name="totalAdd">Total Added</param>
        /// <param name="totalUpdate">Total Updated</param>
        /// <param name="totalDelete">Total Deleted</param>
        public void StepStatisticsAdd(long instanceID, int projectID, int stepID, string name, DateTime startTime, DateTime endTime, StepStatus result, int sourceCount, int targetCount, int totalAdd, int totalUpdate, int totalDelete)
        {
            // On schemas up to 2.18 the Name column does not exist, so the name is dropped and the
            // row is written without it.
            if (!FeatureStepStatisticsNameEnabled)
            {
                StepStatisticsAdd(instanceID, projectID, stepID, startTime, endTime, result, sourceCount, targetCount, totalAdd, totalUpdate, totalDelete);
                return;
            }

            if (instanceID <= 0) throw new ArgumentException("InstanceID must be set");
            if (projectID <= 0) throw new ArgumentException("ProjectID must be set");
            if (stepID <= 0) throw new ArgumentException("StepID must be set");

            try
            {
                DynamicModels.StepStatisticsModel(ConnectionStringService).Insert(new
                {
                    InstanceID = instanceID,
                    ProjectID = projectID,
                    StepID = stepID,
                    Name = DbHelper.OrNullAndTrim(name),
                    StartTime = startTime,
                    EndTime = endTime,
                    Result = (int)result,
                    SourceCount = sourceCount,
                    TargetCount = targetCount,
                    TotalAddCount = totalAdd,
                    TotalUpdateCount = totalUpdate,
                    TotalDeleteCount = totalDelete,
                    Expires = DateTime.UtcNow.AddDays(Settings.GetSetting<int>(SettingKey.LogExpiry))
                });
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
        }

        public void StepStatisticsDelete()
        {
            try
            {
                // Deletes at most 100 expired rows per call, keeping each delete statement short.
                // Callers must call repeatedly to clear a larger backlog.
                DynamicModels.StepStatisticsModel(ConnectionStringService).Delete(null, "[ID] IN (SELECT TOP 100 [ID] FROM [StepStatistics] WHERE [Expires]<@0)", DateTime.UtcNow);
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
        }

        /// <summary>
        /// Returns add, update and delete totals per instance from the statistics table, keyed by
        /// instance id, with the totals of direct child instances added to their parent. A
        /// DbException here is not caught or logged.
        /// </summary>
        public IDictionary<long, LogInstanceSummary> StepStatisticsGetInstanceSummary(long[] instance_ids)
        {
            var result = new Dictionary<long, LogInstanceSummary>();
            // An empty id array returns an empty dictionary without touching the database.
            if (instance_ids.Any())
            {
                // Builds one placeholder per id. For example, three ids give "@0,@1,@2". Both
                // queries reuse the same args array. SQL Server caps a command at 2100 parameters.
                string indexParameters = string.Empty;
                for (int i = 0; i < instance_ids.Length; i++)
                {
                    if (i > 0) indexParameters += ",";
                    indexParameters += $"@{i}";
                }

                // Boxing the ids into an object array binds them as positional parameters @0 to
                // @n-1, matching the placeholders built above.
                object[] args = instance_ids.Cast<object>().ToArray();

                /* Get Instance Summary based on a list of Instance IDs */
                var sqlInstanceSummary =
                    "SELECT [InstanceID], RowsAdded = SUM([TotalAddCount]), RowsUpdated = SUM([TotalUpdateCount]), RowsDeleted = SUM([TotalDeleteCount])" +
                    Environment.NewLine +
                    "FROM [StepStatistics]" +
                    Environment.NewLine +
                    $"WHERE [InstanceID] IN ({indexParameters}) GROUP BY [InstanceID]";

                // Ids with no statistics rows get no dictionary entry, so callers have to handle
                // missing keys rather than expect zero totals.
                foreach (var item in DynamicModels.Any(ConnectionStringService).Query(sqlInstanceSummary, args))
                {
                    var summary = ToLogInstanceSummary(item);
                    // Indexing by InstanceID would overwrite a duplicate, but the GROUP BY returns
                    // one row per instance, so every instance appears once.
                    result[summary.InstanceID] = summary;
                }

                /* Also update Instance Summary totals for Nested Project Instances */
                var sqlInstanceSummaryNestedProject =
                    "SELECT [ParentInstanceID], RowsAdded = SUM([TotalAddCount]), RowsUpdated = SUM([TotalUpdateCount]), RowsDeleted = SUM([TotalDeleteCount])" +
                    Environment.NewLine +
                    "FROM [StepStatistics] INNER JOIN [Instance] ON [Instance].[ID] = [StepStatistics].[InstanceID]" +
                    Environment.NewLine +
                    $"WHERE [ParentInstanceID] IN ({indexParameters}) GROUP BY [ParentInstanceID]";

                // Totals of child instances are added to their parent, but only when the parent
                // already has its own summary from the first query. A parent without its own
                // statistics rows gets nothing from its children.
                foreach (var item in DynamicModels.Any(ConnectionStringService).Query(sqlInstanceSummaryNestedProject, args))
                {
                    // ParentInstanceID is unboxed as long, so the joined column has to come back
                    // as bigint for this cast to succeed.
                    var instanceID = (long)item["ParentInstanceID"];
                    if (result.TryGetValue(instanceID, out LogInstanceSummary summary))
                    {
                        // The sums are read as int. A SUM over int columns stays int in SQL
                        // Server, so values past int range make the query fail rather than wrap.
                        summary.TotalAdded += (int)item["RowsAdded"];
                        summary.TotalUpdated += (int)item["RowsUpdated"];
                        summary.TotalDeleted += (int)item["RowsDeleted"];
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns every statistics row of one run in ID order, with project and step names
        /// attached; rows that carry a Name show as Step.Name through the labelling mapper.
        /// </summary>
        public ICollection<StepStatistic> StepStatisticsGetList(long instanceID)
        {
            var result = new List<StepStatistic>();
            try
            {
                var projects = this.ProjectGetNamesList();
                var steps = this.StepGetNamesList();

                foreach (var item in DynamicModels.StepStatisticsModel(ConnectionStringService).All("[InstanceID]=@0", "[ID]", 0, "*", instanceID))
                    result.Add(ToStepStatistic(item, projects, steps));
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
            return result;
        }

        /// <summary>
        /// Selects rows of one project that started at or after startTime. No ORDER BY text is
        /// given, so rows come back in database order.
        /// </summary>
        public ICollection<StepStatistic> StepStatisticsGetList(DateTime startTime, int projectID)
        {
            var result = new List<StepStatistic>();
            try
            {
                var projects = this.ProjectGetNamesList();
                var steps = this.StepGetNamesList();

                foreach (var item in DynamicModels.StepStatisticsModel(ConnectionStringService).All("[ProjectID]=@0 AND [StartTime]>=@1", "", 0, "*", projectID, startTime))
                    result.Add(ToStepStatistic(item, projects, steps));
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }

            return result;
        }
        
        /// <summary>
        /// Produces one item per instance from the grouped statement, limited to rows starting at
        /// or after startTime.
        /// </summary>
        public ICollection<ProjectStatisticStatItem> StepStatisticsGetStatList(DateTime startTime)
        {
            var result = new Dictionary<long, ProjectStatisticStatItem>();
            try
            {
                // The WHERE text is handed to StepStatisticsGrouped, which places it inside its
                // statement; @0 is bound to startTime.
                var sql = SqlQueryStatementService.StepStatisticsGrouped("WHERE [StartTime]>=@0");
                foreach (var item in DynamicModels.StepStatisticsModel(ConnectionStringService).Query(sql, startTime))
                {
                    var instance = ToProjectStatisticStatItem(item);
                    // The first row per instance wins and later rows for the same instance are
                    // ignored. The overloads below instead let later rows overwrite EndTime and
                    // Result.
                    if (!result.ContainsKey(instance.InstanceID))
                        result.Add(instance.InstanceID, instance);
                }
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
            // The result is ordered by StartTime, whatever order the grouped statement returned.
            return result.Values.OrderBy(s => s.StartTime).ToList();
        }

        public ICollection<ProjectStatisticStatItem> StepStatisticsGetStatList(DateTime startTime, DateTime endTime)
        {
            var result = new Dictionary<long, ProjectStatisticStatItem>();
            try
            {
                // EndTime is passed twice, as @1 and @2. Rows still running (EndTime NULL) are
                // kept when they started inside the window.
                var sql = SqlQueryStatementService.StepStatisticsGrouped("WHERE [StartTime]>=@0 AND [StartTime]<@1 AND ([EndTime] IS NULL OR [EndTime]<=@2)");
                foreach (var item in DynamicModels.StepStatisticsModel(ConnectionStringService).Query(sql, startTime, endTime, endTime))
                {
                    var instance = ToProjectStatisticStatItem(item);
                    // Later rows for the same instance replace EndTime and Result, so the last row
                    // returned for an instance decides them.
                    if (result.ContainsKey(instance.InstanceID))
                    {
                        result[instance.InstanceID].EndTime = instance.EndTime;
                        result[instance.InstanceID].Result = instance.Result;
                    }
                    else
                        result.Add(instance.InstanceID, instance);
                }
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
            return result.Values.OrderBy(s => s.StartTime).ToList();
        }
        
        /// <summary>
        /// Uses the same merge rule as the windowed overload: later rows for an instance overwrite
        /// EndTime and Result, while StartTime keeps the first row's value.
        /// </summary>
        public ICollection<ProjectStatisticStatItem> StepStatisticsGetStatList(DateTime startTime, int projectID)
        {
            var result = new Dictionary<long, ProjectStatisticStatItem>();
            try
            {
                // Parameters are positional: @0 is projectID and @1 is startTime, matching the
                // order in the Query call below.
                const string sqlFormat = "WHERE [ProjectID]=@0 AND [StartTime] >=@1";

                var sql = SqlQueryStatementService.StepStatisticsGrouped(sqlFormat);
                foreach (var item in DynamicModels.StepStatisticsModel(ConnectionStringService).Query(sql, projectID, startTime))
                {
                    var instance = ToProjectStatisticStatItem(item);
                    if (result.ContainsKey(instance.InstanceID))
                    {
                        result[instance.InstanceID].EndTime = instance.EndTime;
                        result[instance.InstanceID].Result = instance.Result;
                    }
                    else
                    {
                        result.Add(instance.InstanceID, instance);
                    }
                }
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }

            return result.Values.OrderBy(s => s.StartTime).ToList();
        }

        /// <summary>
        /// Builds one summary from the grouped statement's rows. With no rows it returns an item
        /// with only InstanceID and ProjectID set. The rows are read with ToStepStatistic, so the
        /// grouped statement must supply every column that mapper reads.
        /// </summary>
        public ProjectStatisticStatItem StepStatisticsStatGet(long instanceID, int projectID)
        {
            try
            {
                var result = new ProjectStatisticStatItem() { InstanceID = instanceID, ProjectID = projectID };

                var sql = SqlQueryStatementService.StepStatisticsGrouped("WHERE [ID]=@0");
                foreach (var item in DynamicModels.StepStatisticsModel(ConnectionStringService).Query(sql, instanceID))
                {
                    var step = ToStepStatistic(item);
                    // StartTime ends up as the last row's value. EndTime keeps the latest one
                    // seen, where a lifted comparison against null is false, so a null step
                    // EndTime never replaces a set one. Once Failure is recorded, Result stays
                    // Failure.
                    result.StartTime = step.StartTime.Value;

                    if (result.EndTime != null)
                    {
                        result.EndTime = result.EndTime < step.EndTime ? step.EndTime : result.EndTime;
                    }
                    else
                    {
                        result.EndTime = step.EndTime;
                    }
                    // The StepStatus is cast by number into LogInstanceResult. For rows whose
                    // results map to Success, Failure, Success in that order, Result ends as
                    // Failure.
                    result.Result = (result.Result != LogInstanceResult.Failure) ? (LogInstanceResult)step.Result : result.Result;
                }
                
                return result;
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
        }

        public DateTime StepStatisticsGetLastSuccessfulRun(int stepID)
        {
            // Returned when the step has no successful run: midnight 1970-01-01, parsed with the
            // current culture.
            var result = DateTime.Parse("1970-01-01");

            try
            {
                // Result 0 is the value this query treats as a successful step run.
                var lastRun = DynamicModels.StepStatisticsModel(ConnectionStringService).Scalar("SELECT TOP 1 [StartTime] FROM [StepStatistics] WHERE [StepID]=@0 AND [Result]=0 ORDER BY [StartTime] DESC", stepID);
                // Null and DBNull both fall through to the 1970 default; any other value goes
                // through Convert.ToDateTime.
                if (lastRun != null && lastRun != DBNull.Value)
                    return Convert.ToDateTime(lastRun);
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
            return result;
        }

        /// <summary>
        /// Only the step row is deleted here; its statistics, history and log rows are kept.
        /// </summary>
        public void StepDelete(ProjectStep step)
        {
            // An ID of 0 or below throws before any database work, so nothing is deleted or
            // renumbered.
            if (step.ID <= 0) throw new ArgumentException("ID must be set");

            try
            {
                DynamicModels.StepModel(ConnectionStringService).Delete(step.ID);
                // Renumbers the remaining steps so there is no gap. For example, indexes 1,2,3
                // with step 2 deleted become 1,2.
                this.StepsReindex(step.ProjectID);
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
        }

        /// <summary>
        /// Requires ID 0 or below, a positive ProjectID and a non-empty CreatedBy. Any Index
        /// already set on the step is overwritten with the append position.
        /// </summary>
        public void StepAdd(ProjectStep projectStep)
        {
            if (projectStep.ID > 0) throw new ArgumentException("ID cannot be set");
            if (projectStep.ProjectID <= 0) throw new ArgumentException("ProjectID must be set");
            if (string.IsNullOrEmpty(projectStep.CreatedBy)) throw new ArgumentException("CreatedBy must be set");

            try
            {
                // A new step is appended: with 4 existing steps it gets index 5. The count and the
                // insert are separate calls.
                projectStep.Index = StepGetList(projectStep.ProjectID).Count + 1;

                // Status and RunCondition are stored as their enum numbers. Content1, Content2 and
                // DependencyName go through OrDBNullAndTrim, while Name, Type and
                // ConfigurationData are passed as they are.
                var result = DynamicModels.StepModel(ConnectionStringService).Insert(new
                {
                    ProjectID = projectStep.ProjectID,
                    Index = projectStep.Index,
                    Name = projectStep.Name,
                    Content1 = DbHelper.OrDBNullAndTrim(projectStep.Content1),
                    Content2 = DbHelper.OrDBNullAndTrim(projectStep.Content2),
                    Type = projectStep.Type, 
                    Status = (int)projectStep.Status,
                    RunCondition = (int)projectStep.RunCondition,
                    ConfigurationData = projectStep.ConfigurationData,
                    DependencyName = DbHelper.OrDBNullAndTrim(projectStep.DependencyName),
                    RetryCount = projectStep.RetryCount,
                    SaveQueueFailure = projectStep.SaveQueueFailure, 
                    Enabled = projectStep.Enabled,
                    Created = projectStep.Created,
                    CreatedBy = projectStep.CreatedBy
                });

                // Insert returns the new key. Only a real value is copied back to the step.
                if (result != null && result != DBNull.Value)
                    projectStep.ID = Convert.ToInt32(result, CultureInfo.InvariantCulture);
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
        }

        /// <summary>
        /// Writes one step's Index without renumbering the others, so two steps can share an index
        /// until StepsReindex or StepMoveTo rewrites the project.
        /// </summary>
        public void StepUpdateIndex(int stepId, int index)
        {
            try
            {
                DynamicModels.StepModel(ConnectionStringService).Update(new
                {
                    Index = index
                }, stepId);
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
        }

        /// <summary>
        /// Writes the editable fields by step ID, including ProjectID and Index, which is how
        /// StepMoveToProject moves a step. Status, Type and the LastRun markers are not written.
        /// </summary>
        public void StepUpdateMetaData(ProjectStep projectStep)
        {
            try
            {
                DynamicModels.StepModel(ConnectionStringService).Update(new
                {
                    Name = projectStep.Name,
                    ProjectID = projectStep.ProjectID,
                    Index = projectStep.Index,
                    Content1 = DbHelper.OrDBNullAndTrim(projectStep.Content1),
                    Content2 = DbHelper.OrDBNullAndTrim(projectStep.Content2),
                    RunCondition = (int)projectStep.RunCondition,
                    ConfigurationData = projectStep.ConfigurationData,
                    DependencyName = DbHelper.OrDBNullAndTrim(projectStep.DependencyName),
                    RetryCount = projectStep.RetryCount,
                    SaveQueueFailure = projectStep.SaveQueueFailure,
                    Enabled = projectStep.Enabled,
                    Updated = projectStep.Updated,
                    UpdatedBy = projectStep.UpdatedBy
                }, projectStep.ID);
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
        }

        /// <summary>
        /// Renumbers the Step indexes of a Project
        /// </summary>
        /// <param name="projectID">The Id of the Project</param>
        public void StepsReindex(int projectID)
        {
            try
            {
                // Reindex the steps
                var steps = StepGetList(projectID).ToList();
                // StepGetList orders by Index, so the current order is kept and rewritten as 1..n.
                for (var i = 0; i < steps.Count; i++)
                    DynamicModels.StepModel(ConnectionStringService).Update(new { Index = i + 1 }, steps[i].ID);
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
        }

        /// <summary>
        /// Moves a step to the end of another project; when the destination project is not found,
        /// nothing is changed. No DbException is caught here; the inner calls log their own errors.
        /// </summary>
        public void StepMoveToProject(ProjectStep projectStep, int newProjectID)
        {
            // Both projects are loaded before any change, so the source project's id is still
            // known after projectStep.ProjectID is overwritten below.
            var oldProject = this.ProjectGet(projectStep.ProjectID);
            var destination = this.ProjectGet(newProjectID);

            if (destination != null)
            {
                var steps = this.StepGetList(newProjectID);

                projectStep.ProjectID = destination.ID;
                // The moved step goes to the end of the destination. For example, a destination
                // with 3 steps puts it at index 4.
                projectStep.Index = steps.Count + 1;

                // This single update performs the move, because StepUpdateMetaData writes
                // ProjectID and Index together.
                this.StepUpdateMetaData(projectStep);
                // Relies on the source project existing: oldProject.ID is read without a null
                // check. The old project is renumbered after the step moved out.
                this.StepsReindex(oldProject.ID);
            }
        }

        /// <summary>
        /// Repositions one step inside its project and then renumbers every step of that project
        /// from 1.
        /// </summary>
        public void StepMoveTo(ProjectStep projectStep, int index)
        {
            try
            {
                var result = new List<ValuePair<int, int>>();
                // Only ID and Index are read, in Index order, so the list mirrors the current
                // sequence of the project's steps.
                foreach (var item in DynamicModels.StepModel(ConnectionStringService).All("[ProjectID]=@0", "[Index]", 0, "[ID], [Index]", projectStep.ProjectID))
                {
                    // The new numbering comes from each pair's position in the list, not from the
                    // stored Value.
                    result.Add(new ValuePair<int, int> { Key = (int)item["ID"], Value = (int)item["Index"] });
                }

                // The step is taken out and reinserted at a zero-based position in the shortened
                // list. For example, steps A,B,C with C moved to 0 become C,A,B, stored as 1,2,3.
                // An index larger than the remaining count throws ArgumentOutOfRangeException. An
                // unknown step id leaves the order as is, but it is still renumbered.
                for (var i = 0; i < result.Count; i++)
                {
                    if (result[i].Key == projectStep.ID)
                    {
                        var item = result[i];
                        result.Remove(item);

                        result.Insert(index, item);
                        break;
                    }
                }

                // Every step is rewritten, one update per step, so gaps or duplicate indexes are
                // removed too.
                for (var i = 0; i < result.Count; i++)
                    DynamicModels.StepModel(ConnectionStringService).Update(new { Index = i + 1 }, result[i].Key);
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
        }

        /// <summary>
        /// Sets Status to Running together with LastInstanceID and LastRun in one update keyed by
        /// stepID; LastSuccessfulRun is left for StepEnd.
        /// </summary>
        public void StepStart(int projectID, int stepID, long instanceID)
        {
            try
            {
                DynamicModels.StepModel(ConnectionStringService).Update(new
                {
                    Status = (int)StepStatus.Running,
                    LastInstanceID = instanceID,
                    LastRun = DateTime.UtcNow
                }, stepID);
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
        }

        public void StepEnd(int stepID, long instanceID, StepStatus status)
        {
            try
            {
                // Only a successful end also stamps LastSuccessfulRun. Both timestamps use
                // separate UtcNow reads.
                if (status == StepStatus.Success)
                {
                    DynamicModels.StepModel(ConnectionStringService).Update(new
                    {
                        Status = (int)status,
                        LastInstanceID = instanceID,
                        LastSuccessfulRun = DateTime.UtcNow,
                        LastRun = DateTime.UtcNow
                    }, stepID);
                }
                else
                {
                    DynamicModels.StepModel(ConnectionStringService).Update(new
                    {
                        Status = (int)status,
                        LastInstanceID = instanceID,
                        LastRun = DateTime.UtcNow
                    }, stepID);
                }
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
        }

        public ProjectStep StepGetNext(int projectID, int index)
        {
            try
            {
                // Disabled steps are skipped. The result is the enabled step with the smallest
                // index above the given one, or null when none follows.
                foreach (var item in DynamicModels.StepModel(ConnectionStringService).All("[ProjectID]=@0 AND [Enabled] <> 0 AND [Index] > @1", "[Index]", 1, "*", projectID, index))
                    return ToProjectStep(item);
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
            return null;
        }

        /// <summary>
        /// Single reads by primary key; an unknown id maps to null.
        /// </summary>
        public ProjectStep StepGet(int stepID)
        {
            try
            {
                var result = DynamicModels.StepModel(ConnectionStringService).Single(stepID);
                if (result != null)
                    return ToProjectStep(result);
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }

            return null;
        }

        /// <summary>
        /// Get List of StepNames
        /// </summary>
        public Dictionary<int, string> StepGetNamesList()
        {
            var result = new Dictionary<int, string>();

            try
            {
                // Later duplicates of an ID would overwrite earlier ones. The cast to string
                // throws if Name comes back as DBNull.
                foreach (var item in DynamicModels.StepModel(ConnectionStringService).All("", "", 0, "ID, Name"))
                    result[(int)item["ID"]] = (string)item["Name"];
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }

            return result;
        }

        /// <summary>
        /// Returns the project's steps ordered by Index. StepAdd, StepsReindex and
        /// StepMoveToProject depend on both this order and this count.
        /// </summary>
        public ICollection<ProjectStep> StepGetList(int projectID)
        {
            var result = new List<ProjectStep>();

            try
            {
                foreach (var item in DynamicModels.StepModel(ConnectionStringService).All("[ProjectID]=@0", "[Index]", 0, "*", projectID))
                    result.Add(ToProjectStep(item));
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }

            return result;
        }

        public void ProjectAdd(Project project)
        {
            // Schemas up to 2.14 lack Enabled and Dashboard, so the reduced insert is used.
            if (!FeatureProjectEnabled)
            {
                ProjectAdd_V2_14(project);
                return;
            }

            // The schema check runs before these argument checks; the reduced path applies the
            // same two checks itself.
            if (project.ID > 0) throw new ArgumentException("ID cannot be set");
            if (string.IsNullOrEmpty(project.CreatedBy)) throw new ArgumentException("CreatedBy must be set");

            try
            {
                // Appended after the existing projects, as with steps.
                project.Index = ProjectGetList().Count + 1;

                // StartMode goes through Convert.ToInt32 here, while ProjectUpdateMetaData casts
                // it with (int); both store the enum's number.
                var result = DynamicModels.ProjectModel(ConnectionStringService).Insert(new
                {
                    Group = DbHelper.OrDBNullAndTrim(project.Group),
                    Name = project.Name,
                    Index = project.Index,
                    StartMode = Convert.ToInt32(project.StartMode),
                    Content1 = DbHelper.OrDBNullAndTrim(project.Content1),
                    Content2 = DbHelper.OrDBNullAndTrim(project.Content2),
                    Credentials = DbHelper.OrDBNullAndTrim(project.Credentials),
                    Created = project.Created,
                    CreatedBy = project.CreatedBy,
                    Enabled = project.Enabled,
                    Dashboard = project.Dashboard
                });

                // The new key is copied back only when the insert returns a value; otherwise
                // project.ID keeps the value it came in with.
                if (result != null && result != DBNull.Value)
                    project.ID = Convert.ToInt32(result, CultureInfo.InvariantCulture);
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
        }

        /// <summary>
        /// Rewrites every project's Index as its 1-based position in ProjectGetList order, which is
        /// Index order. For example, indexes 2, 5 and 9 become 1, 2 and 3.
        /// </summary>
        public void ProjectsReindex()
        {
            try
            {
                var projects = ProjectGetList().ToList();
                for (var i = 0; i < projects.Count; i++)
                    DynamicModels.ProjectModel(ConnectionStringService).Update(new { Index = i + 1 }, projects[i].ID);
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }

        }

        /// <summary>
        /// Moves a project to a zero-based position among all projects and renumbers every project,
        /// one update per project.
        /// </summary>
        public void ProjectMoveTo(Project project, int index)
        {
            try
            {
                var result = new List<ValuePair<int, int>>();

                // No filter is applied because projects share one global order, unlike steps,
                // which are ordered within a project.
                foreach (var item in DynamicModels.ProjectModel(ConnectionStringService).All("", "[Index]", 0, "ID, [Index]"))
                {
                    result.Add(new ValuePair<int, int> { Key = (int)item["ID"], Value = (int)item["Index"] });
                }

                // Same zero-based move-and-renumber rule as StepMoveTo.
                for (var i = 0; i < result.Count; i++)
                {
                    if (result[i].Key == project.ID)
                    {
                        var item = result[i];
                        result.Remove(item);

                        result.Insert(index, item);
                        break;
                    }
                }

                for (var i = 0; i < result.Count; i++)
                    DynamicModels.ProjectModel(ConnectionStringService).Update(new { Index = i + 1 }, result[i].Key);
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
        }

        /// <summary>
        /// Writes the editable fields by project ID. Status and the last-run markers are not
        /// written here.
        /// </summary>
        public void ProjectUpdateMetaData(Project project)
        {
            if (!FeatureProjectEnabled)
            {
                ProjectUpdateMetaData_V2_14(project);
                return;
            }

            try
            {
                DynamicModels.ProjectModel(ConnectionStringService).Update(new
                {
                    Index = project.Index,
                    Group = DbHelper.OrDBNullAndTrim(project.Group),
                    Name = project.Name,
                    StartMode = (int)project.StartMode,
                    Content1 = DbHelper.OrDBNullAndTrim(project.Content1),
                    Content2 = DbHelper.OrDBNullAndTrim(project.Content2),
                    Credentials = DbHelper.OrDBNullAndTrim(project.Credentials),
                    Updated = project.Updated,
                    UpdatedBy = project.UpdatedBy, 
                    Enabled = project.Enabled,
                    Dashboard = project.Dashboard
                }, project.ID);
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
        }

        /// <summary>
        /// Sets Status to Running with LastInstanceID and LastRun in one update; LastSuccessfulRun
        /// is left for ProjectEnd.
        /// </summary>
        public void ProjectStart(int projectID, long instanceID)
        {
            try
            {
                DynamicModels.ProjectModel(ConnectionStringService).Update(new
                {
                    Status = (int)ProjectStatus.Running,
                    LastInstanceID = instanceID,
                    LastRun = DateTime.UtcNow
                }, projectID);
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
        }

        /// <summary>
        /// Mirrors StepEnd: a Success result also stamps LastSuccessfulRun, while other results
        /// update only Status, LastInstanceID and LastRun.
        /// </summary>
        public void ProjectEnd(int projectID, long instanceID, ProjectStatus result)
        {
            try
            {
                if (result == ProjectStatus.Success)
                {
                    DynamicModels.ProjectModel(ConnectionStringService).Update(new
                    {
                        Status = (int)result,
                        LastInstanceID = instanceID,
                        LastSuccessfulRun = DateTime.UtcNow,
                        LastRun = DateTime.UtcNow
                    }, projectID);
                }
                else
                {
                    DynamicModels.ProjectModel(ConnectionStringService).Update(new
                    {
                        Status = (int)result,
                        LastInstanceID = instanceID,
                        LastRun = DateTime.UtcNow
                    }, projectID);
                }
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
        }

        /// <summary>
        /// Returns the group names as stored on the projects themselves, distinct and sorted,
        /// independent of the groups table.
        /// </summary>
        public ICollection<string> ProjectGroupNamesList()
        {
            var result = new List<string>();

            try
            {
                // NULL and empty group names are left out of the result.
                foreach (var item in DynamicModels.Any(ConnectionStringService).Query("SELECT DISTINCT [Group] FROM [Projects] ORDER BY [Group]"))
                {
                    var group = (string)item["Group"];
                    if (!string.IsNullOrEmpty(group))
                        result.Add(group);
                }
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }

            return result;
        }

        /// <summary>
        /// Builds the id-to-name map used to label log entries and statistics; only the ID and Name
        /// columns are read.
        /// </summary>
        public Dictionary<int, string> ProjectGetNamesList()
        {
            var result = new Dictionary<int, string>();

            try
            {
                foreach (var item in DynamicModels.ProjectModel(ConnectionStringService).All("", "", 0, "ID, Name"))
                    result[(int)item["ID"]] = (string)item["Name"];
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }

            return result;
        }

        public ICollection<Project> ProjectGetList()
        {
            if (!FeatureProjectEnabled)
                return ProjectGetList_V2_14();

            var result = new List<Project>();
            try
            {
                // The explicit column list leaves out Content1 and Content2, so list entries have
                // them unset. ProjectGet selects "*" and fills them.
                foreach (var item in DynamicModels.ProjectModel(ConnectionStringService).All("", "[Index]", 0, "[ID], [Index], [Group], [Name], [Status], [StartMode], [Credentials], [Created], [Updated], [CreatedBy], [UpdatedBy], [LastInstanceID], [LastSuccessfulRun], [LastRun], [Enabled], [Dashboard]"))
                    result.Add(ToProject(item));
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
            return result;
        }

        public ICollection<Project> ProjectGetDashboardList(int dashboard)
        {
            // On older schemas the dashboard filter cannot be applied, so every project is
            // returned.
            if (!FeatureProjectEnabled)
                return ProjectGetList_V2_14();

            var result = new List<Project>();
            try
            {
                foreach (var item in DynamicModels.ProjectModel(ConnectionStringService).All("[Dashboard]=@0", "[Index]", 0, "[ID], [Index], [Group], [Name], [Status], [StartMode], [Credentials], [Created], [Updated], [CreatedBy], [UpdatedBy], [LastInstanceID], [LastSuccessfulRun], [LastRun], [Enabled], [Dashboard]", dashboard))
                    result.Add(ToProject(item));
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
            return result;
        }

        public Project ProjectGet(int projectID)
        {
            if (!FeatureProjectEnabled)
                return ProjectGet_V2_14(projectID);

            try
            {
                // The loop returns the first matching row; no match falls through to null.
                foreach (var item in DynamicModels.ProjectModel(ConnectionStringService).All("[ID]=@0", "", 0, "*", projectID))
                    return ToProject(item);
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
            return null;
        }

        /// <summary>
        /// Name matching follows the column collation. With duplicate names, the first row the
        /// database returns wins.
        /// </summary>
        public Project ProjectGet(string projectName)
        {
            if (!FeatureProjectEnabled)
                return ProjectGet_V2_14(projectName);

            try
            {
                foreach (var item in DynamicModels.ProjectModel(ConnectionStringService).All("[Name]=@0", "", 0, "*", projectName))
                    return ToProject(item);
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
            return null;
        }

        /// <summary>
        /// Removes the link between one project and one trigger; both ids must be positive. The
        /// trigger row itself and the LastTriggerConfigChange stamp are not touched.
        /// </summary>
        public void ProjectTriggerDelete(int projectID, int triggerID)
        {
            if (projectID <= 0) throw new ArgumentException("Project ID must be set");
            if (triggerID <= 0) throw new ArgumentException("Trigger ID must be set");

            try
            {
                DynamicModels.ProjectTriggersModel(ConnectionStringService).Delete(null, "[ProjectID]=@0 AND [TriggerID]=@1", projectID, triggerID);
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
        }

        public void ProjectTriggerAdd(int projectID, int triggerID, string createdBy, DateTime created)
        {
            try
            {
                // Adding an existing project/trigger link is a no-op, so repeated calls do not
                // create duplicates.
                if (DynamicModels.ProjectTriggersModel(ConnectionStringService).All("[ProjectID]=@0 AND [TriggerID]=@1", "", 0, "*", projectID, triggerID).FirstOrDefault() == null)
                    DynamicModels.ProjectTriggersModel(ConnectionStringService).Insert(new { ProjectID = projectID, TriggerID = triggerID, Created = created, CreatedBy = createdBy });
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }

        }

        /// <summary>
        /// Log and statistics rows for the project are not removed here; only trigger links, step
        /// history, steps and the project row are deleted.
        /// </summary>
        public void ProjectDelete(int projectID)
        {
            try
            {
                // Rows that refer to the project (trigger links, step history, steps) are removed
                // before the project row. The remaining projects are then renumbered.
                DynamicModels.ProjectTriggersModel(ConnectionStringService).Delete(null, "[ProjectID]=@0", projectID);
                DynamicModels.StepHistoryModel(ConnectionStringService).Delete(null, "[ProjectID]=@0", projectID);
                DynamicModels.StepModel(ConnectionStringService).Delete(null, "[ProjectID]=@0", projectID);
                DynamicModels.ProjectModel(ConnectionStringService).Delete(projectID);

                this.ProjectsReindex();
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
        }

        /// <summary>
        /// On schemas up to 2.14 the add does nothing and group.ID stays as it was.
        /// </summary>
        public void ProjectGroupsAdd(ProjectGroup group)
        {
            if (!FeatureProjectGroups)
            {
                ProjectGroupsAdd_V2_14(group);
                return;
            }

            if (group.ID > 0) throw new ArgumentException("ID cannot be set");

            try
            {
                var result = DynamicModels.GroupModel(ConnectionStringService).Insert(new
                {
                    Name = group.Name,
                    Description = DbHelper.OrDBNullAndTrim(group.Description)
                });

                if (result != null && result != DBNull.Value)
                    group.ID = Convert.ToInt32(result, CultureInfo.InvariantCulture);

            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
        }

        /// <summary>
        /// Returns the groups sorted by Name; older schemas give an empty list.
        /// </summary>
        public ICollection<ProjectGroup> ProjectGroupsListGet()
        {
            if (!FeatureProjectGroups)
                return ProjectGroupsListGet_V2_14();
                
            var result = new List<ProjectGroup>();

            if (FeatureProjectGroups)
            {
                try
                {
                    foreach (var item in DynamicModels.GroupModel(ConnectionStringService).All("", "Name"))
                        result.Add(ToProjectGroup(item));
                }
                catch (DbException ex)
                {
                    LogService.LogEvent(ex);
                    throw;
                }

            }

            return result;
        }

        /// <summary>
        /// Maps the first row with the id; an unknown id or an older schema gives null.
        /// </summary>
        public ProjectGroup ProjectGroupsGet(int id)
        {
            if (!FeatureProjectGroups)
                return ProjectGroupsGet_V2_14(id);

            try
            {
                foreach (var item in DynamicModels.GroupModel(ConnectionStringService).All("[ID]=@0", "", 0, "*", id))
                    return ToProjectGroup(item);
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
            return null;
        }

        public void ProjectGroupsUpdate(ProjectGroup group)
        {
            if (!FeatureProjectGroups)
            {
                ProjectGroupsUpdate_V2_14(group);
                return;
            }

            // Only an ID of 0 is rejected here; a negative id is passed on to the database.
            if (group.ID == 0) throw new ArgumentException("ID must be set");
            if (string.IsNullOrEmpty(group.Name)) throw new ArgumentException("Name must have a value");

            try
            {
                // The stored name is read before anything is written, so the rename below can
                // still find projects filed under the old name.
                var current = ProjectGroupsGet(group.ID);
                // Projects store their group by name. A rename is therefore pushed to the projects
                // first, and then the group row is updated. The comparison is case-sensitive, so a
                // change in case alone also triggers it.
                if (current != null && !current.Name.Equals(group.Name))
                {
                    DynamicModels.Any(ConnectionStringService).Execute("UPDATE [Projects] SET [Group]=@0 WHERE [Group]=@1", group.Name, current.Name);
                }

                DynamicModels.GroupModel(ConnectionStringService).Update(new
                {
                    Name = group.Name,
                    Description = DbHelper.OrDBNullAndTrim(group.Description)
                }, group.ID);
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
        }

        public void ProjectGroupsDelete(ProjectGroup group)
        {
            if (!FeatureProjectGroups)
            {
                ProjectGroupsDelete_V2_14(group);
                return;
            }

            // Both ID and Name are required, because Name is what detaches the projects and ID is
            // what deletes the group row.
            if (group.ID == 0) throw new ArgumentException("ID must be set");
            if (string.IsNullOrEmpty(group.Name)) throw new ArgumentException("Name must have a value");

            try
            {
                // Projects are detached from the group by name before the group row is deleted.
                DynamicModels.Any(ConnectionStringService).Execute("UPDATE [Projects] SET [Group]=NULL WHERE [Group]=@0", group.Name);
                DynamicModels.GroupModel(ConnectionStringService).Delete(group.ID);
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
        }

        /// <summary>
        /// Deletes the trigger row only; ProjectTriggers rows that point at it are left in place.
        /// </summary>
        public void TriggerDelete(int triggerID)
        {
            try
            {
                DynamicModels.TriggersModel(ConnectionStringService).Delete(triggerID);
                // LastTriggerConfigChange is stamped only after the database change succeeded, so
                // readers of that setting see every trigger edit.
                Settings.SetSetting(SettingType.Internal, SettingKey.LastTriggerConfigChange, null, DateTime.UtcNow);
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
        }

        /// <summary>
        /// ID must be 0 or below and CreatedBy must be set. Status is stored as its enum number.
        /// </summary>
        public void TriggerAdd(Trigger trigger)
        {
            if (trigger.ID > 0) throw new ArgumentException("ID cannot be set");
            if (string.IsNullOrEmpty(trigger.CreatedBy)) throw new ArgumentException("CreatedBy must be set");

            try
            {
                var result = DynamicModels.TriggersModel(ConnectionStringService).Insert(new
                {
                    Name = trigger.Name,
                    Content1 = DbHelper.OrDBNullAndTrim(trigger.Content1),
                    Type = trigger.Type,
                    Status = (int)trigger.Status,
                    ConfigurationData = DbHelper.OrDBNullAndTrim(trigger.ConfigurationData),
                    DependencyName = DbHelper.OrDBNullAndTrim(trigger.DependencyName),
                    Created = trigger.Created,
                    CreatedBy = trigger.CreatedBy
                });

                Settings.SetSetting(SettingType.Internal, SettingKey.LastTriggerConfigChange, null, DateTime.UtcNow);

                // The change stamp is already written before the new id is copied back.
                if (result != null && result != DBNull.Value)
                    trigger.ID = Convert.ToInt32(result, CultureInfo.InvariantCulture);
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
        }

        /// <summary>
        /// LastRun, CurrentValue, PreviousValue and QID are not written here; they are changed by
        /// TriggerUpdateLastRun, TriggerSetCurrentValueAsync and TriggerReset.
        /// </summary>
        public void TriggerUpdateMetaData(Trigger trigger)
        {
            try
            {
                DynamicModels.TriggersModel(ConnectionStringService).Update(new
                {
                    Name = trigger.Name,
                    Content1 = DbHelper.OrDBNullAndTrim(trigger.Content1),
                    Type = trigger.Type,
                    Status = (int)trigger.Status,
                    ConfigurationData = DbHelper.OrDBNullAndTrim(trigger.ConfigurationData),
                    DependencyName = DbHelper.OrDBNullAndTrim(trigger.DependencyName),
                    Updated = trigger.Updated,
                    UpdatedBy = trigger.UpdatedBy
                }, trigger.ID);

                Settings.SetSetting(SettingType.Internal, SettingKey.LastTriggerConfigChange, null, DateTime.UtcNow);

            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
        }

        public bool TriggerUpdateLastRun(int triggerID, DateTime lastRun)
        {
            try
            {
                // The scalar is cast straight to int and read as a row count; any count above zero
                // means the last run was recorded. lastRun is passed twice, as @0 and @2.
                var rowsAffected = (int)DynamicModels.TriggersModel(ConnectionStringService).Scalar(SqlQueryStatementService.TriggerUpdateLastRun(triggerID, lastRun), lastRun, triggerID, lastRun);
                return rowsAffected > 0;
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
        }

        public bool TriggerUpdateLastRun(int triggerID, DateTime lastRun, TimeSpan window)
        {
            try
            {
                // The window goes in as whole and fractional seconds (TotalSeconds) as @2. For
                // example, a 90-second TimeSpan is passed as 90.0.
                var rowsAffected = (int)DynamicModels.TriggersModel(ConnectionStringService).Scalar(SqlQueryStatementService.TriggerUpdateLastRun(triggerID, lastRun, window), lastRun, triggerID, window.TotalSeconds, lastRun);
                return rowsAffected > 0;
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
        }

        /// <summary>
        /// Returns every project linked to the trigger through ProjectTriggers, with all columns,
        /// in database order.
        /// </summary>
        public ICollection<Project> TriggerGetProjectList(int triggerID)
        {
            var result = new List<Project>();
            try
            {
                const string sql = "SELECT [Projects].* FROM [Projects] INNER JOIN [ProjectTriggers] ON [ProjectTriggers].[ProjectID] = [Projects].[ID] WHERE [ProjectTriggers].[TriggerID] = @0";
                foreach (var item in DynamicModels.ProjectModel(ConnectionStringService).Query(sql, triggerID))
                    result.Add(ToProject(item));
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
            return result;
        }

        /// <summary>
        /// Returns every trigger linked to one project through ProjectTriggers, with all trigger
        /// columns.
        /// </summary>
        public ICollection<Trigger> TriggersGetListByProject(int projectID)
        {
            var result = new List<Trigger>();
            try
            {
                const string sql = "SELECT [Triggers].* FROM [Triggers] INNER JOIN [ProjectTriggers] ON [ProjectTriggers].[TriggerID] = [Triggers].[ID] WHERE [ProjectTriggers].[ProjectID] = @0";
                foreach (var item in DynamicModels.TriggersModel(ConnectionStringService).Query(sql, projectID))
                    result.Add(ToTrigger(item));
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
            return result;
        }

        public IDictionary<int, List<string>> TriggersGetListByDashboard(int dashboardID)
        {
            var result = new Dictionary<int, List<string>>();
            try
            {
                const string sql = "SELECT [Triggers].[Name], [Projects].[ID] FROM [Triggers] INNER JOIN [ProjectTriggers] ON [ProjectTriggers].[TriggerID] = [Triggers].[ID] INNER JOIN [Projects] ON [Projects].[ID] = [ProjectTriggers].[ProjectID] WHERE [Projects].[Dashboard] = @0";
                foreach (var item in DynamicModels.TriggersModel(ConnectionStringService).Query(sql, dashboardID))
                {
                    // Convert.ToInt32 accepts whichever integer type the ID column comes back as.
                    var projectID = Convert.ToInt32(item["ID"]);
                    var triggerName = (string)item["Name"];
                    // Groups trigger names by project id. A project with several triggers collects
                    // all their names in one list.
                    if (result.TryGetValue(projectID, out List<string> triggers))
                    {
                        triggers.Add(triggerName);
                    }
                    else
                    {
                        result[projectID] = new List<string>(new string[] { triggerName });
                    }
                }
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
            return result;
        }
        
        /// <summary>
        /// Single reads the trigger by key; an unknown id maps to null.
        /// </summary>
        public Trigger TriggerGet(int triggerID)
        {
            try
            {
                var result = DynamicModels.TriggersModel(ConnectionStringService).Single(triggerID);
                if (result != null) return ToTrigger(result);
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
            return null;
        }

        /// <summary>
        /// Async form of TriggerGetList: every trigger, sorted by Name.
        /// </summary>
        public async Task<ICollection<Trigger>> TriggerGetListAsync()
        {
            var result = new List<Trigger>();
            try
            {
                var queryResult = await DynamicModels.TriggersModel(ConnectionStringService).AllAsync("", "Name").ConfigureAwait(false);
                foreach (var item in queryResult)
                    result.Add(ToTrigger(item));
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
            return result;
        }

        /// <summary>
        /// Returns every trigger sorted by Name.
        /// </summary>
        public ICollection<Trigger> TriggerGetList()
        {
            var result = new List<Trigger>();
            try
            {
                foreach (var item in DynamicModels.TriggersModel(ConnectionStringService).All("", "Name"))
                    result.Add(ToTrigger(item));
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
            return result;
        }

        public ICollection<Trigger> TriggerGetRecentList()
        {
            var result = new List<Trigger>();
            try
            {
                // The LEFT JOIN yields one row per project link, so a trigger can appear several
                // times. The first occurrence is kept, which is its most recent link. SQL Server
                // sorts NULL lowest, so unlinked triggers come last under DESC.
                const string sql = "SELECT [Triggers].* FROM [Triggers] LEFT JOIN [ProjectTriggers] ON [Triggers].[ID] = [ProjectTriggers].[TriggerID] ORDER BY [ProjectTriggers].[Created] DESC";
                foreach (var trigger in DynamicModels.TriggersModel(ConnectionStringService).Query(sql))
                {
                    /* Skip any duplicate triggers */
                    if (result.Exists(t => t.ID == (int)trigger["ID"]))
                    {
                        continue;
                    }

                    result.Add(ToTrigger(trigger));
                }
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
            return result;
        }

        public Task TriggerSetCurrentValueAsync(Trigger trigger, DateTime value)
        {
            // The value is stored as a Windows file time: 100-nanosecond ticks since 1601-01-01
            // UTC.
            return TriggerSetCurrentValueAsync(trigger, value.ToFileTimeUtc());
        }

        public async Task TriggerSetCurrentValueAsync(Trigger trigger, long value)
        {
            try
            {
                // CurrentValue only moves when the new value is above PreviousValue. The value is
                // passed twice, as @0 and @2.
                await DynamicModels.TriggersModel(ConnectionStringService).ExecuteAsync("UPDATE [Triggers] SET [CurrentValue]=@0 WHERE [ID]=@1 AND @2 > [PreviousValue]", value, trigger.ID, value).ConfigureAwait(false);
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
        }

        public ICollection<Project> TriggerPopProjectStartList(Guid qid, DateTime currentTime)
        {
            var result = new List<Project>();
            try
            {
                foreach (var row in DynamicModels.TriggersModel(ConnectionStringService).Query(SqlQueryStatementService.TriggerGetProjectList(qid, currentTime), qid, currentTime))
                {
                    // Each returned row costs one more project lookup. Rows whose project no
                    // longer exists are skipped.
                    var project = this.ProjectGet((int)row["ProjectID"]);
                    if (project != null)
                        result.Add(project);
                }
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
            return result;
        }

        public void TriggerReset()
        {
            try
            {
                // Clears every trigger's counters, last run and claim in one statement.
                DynamicModels.Any(ConnectionStringService).Execute("UPDATE [Triggers] SET [CurrentValue]=0, [PreviousValue]=0, [LastRun]=NULL, [QID]=NULL");
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
        }

        /// <summary>
        /// Both schema paths read the row by key; ToLogInstance fills ParentInstanceID only when
        /// the column is present.
        /// </summary>
        public LogInstance InstanceGet(long instanceID)
        {
            if (!FeatureParentInstanceIDEnabled)
                return InstanceGet_V2_15(instanceID);

            try
            {
                var result = DynamicModels.InstanceModel(ConnectionStringService).Single(instanceID);
                if (result != null)
                    return ToLogInstance(result);
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
            return null;
        }
        
        /// <summary>
        /// Starts the run with the current time as its start time.
        /// </summary>
        public long InstanceStart(long parentInstanceID, int projectID)
        {
            return InstanceStart(parentInstanceID, projectID, DateTime.UtcNow);
        }

        public long InstanceStart(long parentInstanceID, int projectID, DateTime startTime)
        {
            // Schemas up to 2.15 have no ParentInstanceID column, so the parent is not stored.
            if (!FeatureParentInstanceIDEnabled)
                return InstanceStart_V2_15(parentInstanceID, projectID, startTime);

            try
            {
                // Expiry counts LogExpiry days from now. InstanceEnd later moves it to LogExpiry
                // days after the end time.
                var expires = DateTime.UtcNow.AddDays(Settings.GetSetting<int>(SettingKey.LogExpiry));

                var result = DynamicModels.InstanceModel(ConnectionStringService).Insert(new
                {
                    ParentInstanceID = parentInstanceID,
                    ProjectID = projectID,
                    StartTime = startTime,
                    Result = (int)LogInstanceResult.Pending,
                    Expires = expires
                });

                if (result != null && result != DBNull.Value)
                    return Convert.ToInt64(result, CultureInfo.InvariantCulture);
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
            // 0 is returned when the insert yields no key.
            return 0;
        }
        
        /// <summary>
        /// Changes only Result; EndTime and Expires keep their values, which is what sets this
        /// apart from InstanceEnd.
        /// </summary>
        public void InstanceUpdate(long instanceID, LogInstanceResult result)
        {
            try
            {
                DynamicModels.InstanceModel(ConnectionStringService).Update(new
                {
                    Result = (int)result
                }, instanceID);
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
        }

        public void InstanceEnd(long instanceID, LogInstanceResult result)
        {
            try
            {
                // Ending a run pushes its expiry out by LogExpiry days from the end time, not from
                // the start.
                DynamicModels.InstanceModel(ConnectionStringService).Update(new
                {
                    EndTime = DateTime.UtcNow,
                    Result = (int)result,
                    Expires = DateTime.UtcNow.AddDays(Settings.GetSetting<int>(SettingKey.LogExpiry))
                }, instanceID);
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
        }

        /// <summary>
        /// Returns the child runs of a parent, newest first by StartTime.
        /// </summary>
        public ICollection<LogInstance> InstanceGetByParentInstance(long parentInstanceID)
        {
            if (!FeatureParentInstanceIDEnabled)
                return InstanceGetByParentInstance_V2_15(parentInstanceID);

            var result = new List<LogInstance>();
            try
            {
                foreach (var item in DynamicModels.InstanceModel(ConnectionStringService).All("[ParentInstanceID]=@0", "[StartTime] DESC", 0, "*", parentInstanceID))
                    result.Add(ToLogInstance(item));
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
            return result;
        }
        
        /// <summary>
        /// skip and take go to SkipAndTake with StartTime descending. For skip 20 and take 10 this
        /// returns the 21st to 30th most recent runs of the project.
        /// </summary>
        public ICollection<LogInstance> InstanceGetLogByProject(int projectID, int skip, int take)
        {
            if (!FeatureParentInstanceIDEnabled)
                return InstanceGetLogByProject_V2_15(projectID, skip, take);

            var result = new List<LogInstance>();
            try
            {
                foreach (var item in DynamicModels.InstanceModel(ConnectionStringService).SkipAndTake("[ProjectID]=@0", "[StartTime] DESC", "*", skip, take, projectID))
                    result.Add(ToLogInstance(item));
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
            return result;
        }

        public ICollection<LogInstance> InstanceDailyGetLog(DateTime date)
        {
            // Covers one day from the given date. Because the period query needs EndTime <= end,
            // runs still open (EndTime NULL) are not listed.
            return InstancePeriodGetLog(date, date.AddDays(1));
        }

        /// <summary>
        /// Both bounds are inclusive: StartTime &gt;= startDate and EndTime &lt;= endDate.
        /// </summary>
        public ICollection<LogInstance> InstancePeriodGetLog(DateTime startDate, DateTime endDate)
        {
            if (!FeatureParentInstanceIDEnabled)
                return InstancePeriodGetLog_V2_15(startDate, endDate);

            var result = new List<LogInstance>();
            try
            {
                // At most 1000 runs, newest first.
                foreach (var item in DynamicModels.InstanceModel(ConnectionStringService).All("[StartTime] >= @0 AND [EndTime] <= @1", "[StartTime] DESC", 1000, "*", startDate, endDate))
                    result.Add(ToLogInstance(item));
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
            return result;
        }

        /// <summary>
        /// Returns up to 1000 runs that started at or after startTime, newest first. Runs still
        /// open are included, because only StartTime is filtered.
        /// </summary>
        public ICollection<LogInstance> InstanceGetLog(DateTime startTime)
        {
            if (!FeatureParentInstanceIDEnabled)
                return InstanceGetLog_V2_15(startTime);

            var result = new List<LogInstance>();
            try
            {
                foreach (var item in DynamicModels.InstanceModel(ConnectionStringService).All("[StartTime] >= @0", "[StartTime] DESC", 1000, "*", startTime))
                    result.Add(ToLogInstance(item));
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
            return result;
        }
        
        public LogInstance InstanceGetLatestFailure()
        {
            if (!FeatureParentInstanceIDEnabled)
                return InstanceGetLatestFailure_V2_15();

            try
            {
                // Result 2 is the literal this query uses for a failed run. The latest failure is
                // the one by EndTime.
                foreach (var item in DynamicModels.InstanceModel(ConnectionStringService).All("[Result]=2", "[EndTime] DESC", 1, "*"))
                    return ToLogInstance(item);
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
            return null;
        }

        /// <summary>
        /// StartedAt and CheckPointAt are separate UtcNow reads; RunningAs is taken from the
        /// service object passed in.
        /// </summary>
        public void ServiceStart(Belverel.Console.Library.Entities.Service service)
        {
            try
            {
                DynamicModels.ServiceModel(ConnectionStringService).Update(new
                {
                    Status = (int)ServiceStatus.Running,
                    StartedAt = DateTime.UtcNow,
                    CheckPointAt = DateTime.UtcNow,
                    RunningAs = service.RunningAs
                }, service.ID);
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
        }

        /// <summary>
        /// Clearing CheckPointAt takes the service out of ServicesGetRunningServers and
        /// ServiceGetRunningDependencyList. RunningAs is set to the current process's domain and
        /// user, not to the value on the service object.
        /// </summary>
        public void ServiceStop(Belverel.Console.Library.Entities.Service service)
        {
            try
            {
                DynamicModels.ServiceModel(ConnectionStringService).Update(new
                {
                    Status = (int)ServiceStatus.Stopped,
                    StartedAt = (DateTime?)null,
                    CheckPointAt = (DateTime?)null,
                    RunningAs = string.Format(CultureInfo.InvariantCulture, "{0}\\{1}", Environment.UserDomainName, Environment.UserName)
                }, service.ID);
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
        }

        /// <summary>
        /// Always throws NotSupportedException.
        /// </summary>
        public void ServiceStopRequest(Belverel.Console.Library.Entities.Service service)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Stamps one checkpoint time on several services in a single UPDATE.
        /// </summary>
        public async Task ServiceCheckPointAsync(int[] serviceIds)
        {
            // An empty id array does nothing.
            if (serviceIds.Any())
            {
                try
                {
                    string paramIds = string.Empty;
                    // Slot 0 holds the timestamp, so the ids start at @1. For example, two ids
                    // give "IN (@1,@2)".
                    object[] args = new object[serviceIds.Length + 1];
                    args[0] = DateTime.UtcNow;
                    for (int i = 0; i < serviceIds.Length; i++)
                    {
                        args[i + 1] = serviceIds[i];
                        if (i > 0)
                        {
                            paramIds += $",@{i + 1}";
                        }
                        else
                        {
                            paramIds += $"@{i + 1}";
                        }
                    }

                    await DynamicModels.ServiceModel(ConnectionStringService).ExecuteAsync($"UPDATE Services SET CheckPointAt = @0 WHERE ID IN ({paramIds})", args);
                }
                catch (DbException ex)
                {
                    LogService.LogEvent(ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Sets CheckPointAt to now for one service by its ID.
        /// </summary>
        public void ServiceCheckPoint(Belverel.Console.Library.Entities.Service service)
        {
            try
            {
                DynamicModels.ServiceModel(ConnectionStringService).Update(new
                {
                    CheckPointAt = DateTime.UtcNow
                }, service.ID);
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
        }

        /// <summary>
        /// Reads the service row by key; an unknown id maps to null.
        /// </summary>
        public Belverel.Console.Library.Entities.Service ServiceGet(int id)
        {
            try
            {
                var result = DynamicModels.ServiceModel(ConnectionStringService).Single(id);
                if (result != null)
                    return ToService(result, (string)result["AgentName"]);
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
            return null;
        }

        /// <summary>
        /// Updates only the agent, name, type and dependency columns; StartMode, Status and the
        /// timestamps are left as they are.
        /// </summary>
        public void ServiceUpdateMetadata(Belverel.Console.Library.Entities.Service service)
        {
            try
            {
                DynamicModels.ServiceModel(ConnectionStringService).Update(new
                {
                    AgentName = service.AgentName,
                    ServiceName = service.Name,
                    Type = service.Type,
                    DependencyName = DbHelper.OrDBNullAndTrim(service.DependencyName)
                }, service.ID);
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
        }

        /// <summary>
        /// ID must be 0 or below; the new key is copied back when the insert returns one.
        /// </summary>
        public void ServiceAdd(Belverel.Console.Library.Entities.Service service)
        {
            if (service.ID > 0) throw new ArgumentException("ID cannot be set");

            try
            {
                var result = DynamicModels.ServiceModel(ConnectionStringService).Insert(new
                {
                    AgentName = service.AgentName,
                    ServiceName = service.Name,
                    StartMode = (int)service.StartMode,
                    Type = service.Type,
                    Status = (int)service.Status,
                    DependencyName = DbHelper.OrDBNullAndTrim(service.DependencyName)
                });

                if (result != null && result != DBNull.Value)
                    service.ID = Convert.ToInt32(result, CultureInfo.InvariantCulture);
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
        }

        /// <summary>
        /// Only an ID of 0 is rejected before the delete.
        /// </summary>
        public void ServiceDelete(Belverel.Console.Library.Entities.Service service)
        {
            if (service.ID == 0) throw new ArgumentException("ID must be set");
            try
            {
                DynamicModels.ServiceModel(ConnectionStringService).Delete(service.ID);
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }

        }

        public ICollection<Belverel.Console.Library.Entities.Service> ServicesGetList()
        {
            var result = new List<Belverel.Console.Library.Entities.Service>();
            try
            {
                foreach (var item in DynamicModels.ServiceModel(ConnectionStringService).All())
                {
                    var machineName = (string)item["AgentName"];

                    // An agent name of "." means the local machine and is shown as
                    // Environment.MachineName. ServiceGet does not do this replacement.
                    if (machineName.Equals(".", StringComparison.Ordinal))
                        machineName = Environment.MachineName;

                    result.Add(ToService(item, machineName));
                }
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
            // Sorted by the resolved agent name, after the "." replacement.
            return result.OrderBy(o => o.AgentName).ToList();
        }

        public ICollection<string> ServiceGetDependencyList()
        {
            var result = new List<string>();
            try
            {
                // "[Any]" is always the first entry, even when no service has a dependency name.
                result.Add("[Any]");

                foreach (var item in DynamicModels.ServiceModel(ConnectionStringService).Query("SELECT DISTINCT [DependencyName] FROM [Services] ORDER BY [DependencyName]"))
                {
                    var group = (string)item["DependencyName"];
                    if (!string.IsNullOrEmpty(group))
                        result.Add(group);
                }
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }

            return result;
        }

        /// <summary>
        /// Names are not de-duplicated, so two running services with the same dependency name give
        /// two entries.
        /// </summary>
        public ICollection<string> ServiceGetRunningDependencyList()
        {
            var result = new List<string>();

            try
            {
                // A service counts as running when it checked in within the last 90 seconds.
                // ServicesGetRunningServers uses a 5-minute window instead.
                foreach (var item in DynamicModels.ServiceModel(ConnectionStringService).Query("SELECT [DependencyName] FROM [Services] WHERE [CheckPointAt] > @0 ORDER BY [DependencyName]", DateTime.UtcNow.AddSeconds(-90)))
                {
                    var group = (string)item["DependencyName"];
                    if (!string.IsNullOrEmpty(group))
                        result.Add(group);
                }
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }

            return result;
        }

        /// <summary>
        /// Filters the full list in memory, ignoring case. The list has already replaced "." with
        /// the machine name, so passing "." matches no service.
        /// </summary>
        public ICollection<Belverel.Console.Library.Entities.Service> ServicesGetList(string agentName)
        {
            return this.ServicesGetList().Where(p => p.AgentName.Equals(agentName, StringComparison.OrdinalIgnoreCase)).ToList();
        }

        /// <summary>
        /// Everything In Running Services not null and not local machine
        /// </summary>
        /// <param name="machineName">Machine Name</param>
        /// <returns></returns>
        public ICollection<string> ServicesGetRunningServers(string machineName)
        {
            // Removes the given machine name from the running list, ignoring case.
            return this.ServicesGetRunningServers().Where(server => !server.Equals(machineName, StringComparison.OrdinalIgnoreCase)).ToList();
        }

        public ICollection<string> ServicesGetRunningServers()
        {
            // Case-insensitive keys, so agents differing only in case count once.
            var servers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var service in ServicesGetList())
            {
                // A null CheckPointAt compares false, so stopped services are never counted.
                if (service.CheckPointAt > DateTime.UtcNow.AddMinutes(-5))
                {
                    // Key and value are the same string. When later agents differ only in case,
                    // the indexer keeps the first spelling as the key.
                    servers[service.AgentName] = service.AgentName;
                }
            }
            return servers.Keys.ToList();
        }

        public async Task<int> UsersGetRoleMaskAsync(string logonName)
        {
            // From schema 3.0 the name may also match a sign-in token. The limit of 1 means the
            // first enabled match decides the mask.
            if (FeatureUserFormsEnabled)
            {
                try
                {
                    // Logon names and sign-in tokens are compared lowercased on both sides.
                    // Database errors are logged and swallowed here, so a failure yields a mask of
                    // 0 (no roles) instead of an exception.
                    var queryResult = await DynamicModels.UserModel(ConnectionStringService).AllAsync("Enabled=1 AND (LOWER(LogonName)=@0 OR (SignInToken IS NOT NULL AND LOWER(SignInToken)=@1))", "", 1, "*", logonName?.ToLower(), logonName?.ToLower()).ConfigureAwait(false);
                    foreach (var item in queryResult)
                    {
                        return (int)ToUser(item).Roles;
                    }
                }
                catch (DbException ex)
                {
                    LogService.LogEvent(ex);
                }
            }
            else
            {
                try
                {
                    var queryResult = await DynamicModels.UserModel(ConnectionStringService).AllAsync("Enabled=1 AND LOWER(LogonName)=@0", "", 1, "*", logonName?.ToLower()).ConfigureAwait(false);
                    foreach (var item in queryResult)
                    {
                        return (int)ToUser(item).Roles;
                    }
                }
                catch (DbException ex)
                {
                    LogService.LogEvent(ex);
                }
            }
            return 0;
        }

        public async Task<UserIdentityInfo> UsersGetUserRolesAsync(string identity)
        {
            // The locale falls back to the current UI culture. Roles are only looked up when
            // Settings is configured; otherwise the list stays empty.
            var result = new UserIdentityInfo { Roles = new List<string>(), Locale = await GetSettingAsync(SettingKey.Locale, CultureInfo.CurrentUICulture.Name) };

            if (Settings.IsConfigured)
            {
                // The identity is looked up as a logon name or sign-in token. A mask carrying the
                // User and Admin bits gives the roles User and Admin.
                var mask = await UsersGetRoleMaskAsync(identity);
                // Each role is tested as a full bit mask, so a combined flag only counts when all
                // of its bits are set.
                if ((mask & (int)UserRole.User) == (int)UserRole.User)
                {
                    result.Roles.Add("User");
                }
                if ((mask & (int)UserRole.Admin) == (int)UserRole.Admin)
                {
                    result.Roles.Add("Admin");
                }
                if ((mask & (int)UserRole.Agent) == (int)UserRole.Agent)
                {
                    result.Roles.Add("Agent");
                }
            }

            return result;
        }

        /// <summary>
        /// Returns every user sorted by Name.
        /// </summary>
        public ICollection<User> UsersListGet()
        {
            var result = new List<User>();

            try
            {
                foreach (var item in DynamicModels.UserModel(ConnectionStringService).All("", "[Name]"))
                    result.Add(ToUser(item));
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }

            return result;
        }

        public int UsersCount()
        {
            // Loads every user just to count them.
            return UsersListGet().Count;
        }

        /// <summary>
        /// Single reads the user by key; an unknown id maps to null.
        /// </summary>
        public User UsersGet(int userID)
        {
            try
            {
                var result = DynamicModels.UserModel(ConnectionStringService).Single(userID);
                if (result != null)
                    return ToUser(result);
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }

            return null;
        }

        /// <summary>
        /// Both the argument and the column are lowercased, so "Admin" finds "admin". A null name
        /// is bound as null, and LOWER(x)=NULL matches no row, so the result is null.
        /// </summary>
        public User UsersGet(string logonName)
        {
            try
            {
                var result = DynamicModels.UserModel(ConnectionStringService).All("LOWER(LogonName)=@0", "", 1, "*", logonName?.ToLower()).FirstOrDefault();
                if (result != null) return ToUser(result);
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }

            return null;
        }

        /// <summary>
        /// Async form of the lookup by logon name, with the same lowercasing rule.
        /// </summary>
        public async Task<User> UsersGetAsync(string logonName)
        {
            try
            {
                var result = (await DynamicModels.UserModel(ConnectionStringService).AllAsync("LOWER(LogonName)=@0", "", 1, "*", logonName?.ToLower()).ConfigureAwait(false)).FirstOrDefault();
                if (result != null) return ToUser(result);
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }

            return null;
        }

        /// <summary>
        /// Sign-in and lock fields are not written here; UserUpdatePassword and the sign-in updates
        /// set them. Enabled is stored as 0 or 1.
        /// </summary>
        public void UserAdd(User user)
        {
            if (user.ID > 0) throw new ArgumentException("ID cannot be set");

            try
            {
                var result = DynamicModels.UserModel(ConnectionStringService).Insert(new
                {
                    Name = user.Name,
                    LogonName = user.LogonName,
                    EmailAddress = user.EmailAddress,
                    Role = (int)user.Roles,
                    Enabled = Convert.ToInt32(user.Enabled),
                    Options = (int)user.Options,
                    Type = (int)user.Type
                });

                if (result != null && result != DBNull.Value)
                    user.ID = Convert.ToInt32(result, CultureInfo.InvariantCulture);
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
        }

        /// <summary>
        /// Sign-in fields and lock state are not touched by this update.
        /// </summary>
        public void UserUpdate(User user)
        {
            try
            {
                DynamicModels.UserModel(ConnectionStringService).Update(new
                {

                    Name = user.Name,
                    LogonName = user.LogonName,
                    EmailAddress = user.EmailAddress,
                    Role = (int)user.Roles,
                    Type = (int)user.Type,
                    Enabled = Convert.ToInt32(user.Enabled),
                    Options = (int)user.Options
                }, user.ID);
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
        }

        /// <summary>
        /// SignInUpdated is stamped with the current time on every password write.
        /// </summary>
        public void UserUpdatePassword(User user)
        {
            try
            {
                DynamicModels.UserModel(ConnectionStringService).Update(new
                {
                    SignInToken = user.SignInToken,
                    SignInHash = user.SignInHash,
                    SignInChangePassword = user.SignInChangePassword,
                    SignInUpdated = DateTime.UtcNow
                }, user.ID);
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
        }

        /// <summary>
        /// Writes only SignInToken for the user with this ID.
        /// </summary>
        public async Task UsersUpdateSignInTokenAsync(User user)
        {
            try
            {
                await DynamicModels.UserModel(ConnectionStringService).UpdateAsync(new
                {
                    SignInToken = user.SignInToken
                }, user.ID).ConfigureAwait(false);
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
        }

        /// <summary>
        /// Writes the token, last sign-in time and lock state together in one update.
        /// </summary>
        public async Task UsersUpdateSignInAsync(User user)
        {
            try
            {
                await DynamicModels.UserModel(ConnectionStringService).UpdateAsync(new
                {
                    SignInToken = user.SignInToken,
                    LastLoggedIn = user.LastLoggedIn,
                    LockCount = user.LockCount,
                    LockUntil = user.LockUntil,
                }, user.ID).ConfigureAwait(false);
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
        }

        public void UserDelete(int userID)
        {
            try
            {
                DynamicModels.UserModel(ConnectionStringService).Delete(userID);
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;

            }
        }

        private string UserFormatLogonName(string name)
        {
            if (!string.IsNullOrEmpty(name))
            {
                var parts = name.Split('\\');
                if (parts.Length > 1 && parts[0].Equals(Environment.MachineName, StringComparison.OrdinalIgnoreCase))
                    return $".\\{parts[1]}";
            }

            return name;
        }

        private string UserFormatLogonNameForUI(string name)
        {
            // The reverse of UserFormatLogonName. A null name throws here.
            var parts = name.Split('\\');
            if (parts.Length > 1 && parts[0].Equals(".", StringComparison.OrdinalIgnoreCase))
                return $"{Environment.MachineName}\\{parts[1]}";

            return name;
        }

        public ICollection<StepHandlerAssembly> StepHandlerAssemblyGetList()
        {
            var result = new List<StepHandlerAssembly>();

            try
            {
                // AssemblyData is left out of the list and single-item reads. The binary is only
                // fetched by StepHandlerAssemblyGetAssembly.
                foreach (var item in DynamicModels.AssemblyModel(ConnectionStringService).All("", "", 0, "[ID], [Name], [FileName], [Load]"))
                    result.Add(ToStepHandlerAssembly(item));

            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }

            return result;
        }

        /// <summary>
        /// Single's column argument limits the read to the metadata columns, leaving out the
        /// binary.
        /// </summary>
        public StepHandlerAssembly StepHandlerAssemblyGet(int assemblyID)
        {
            try
            {
                var result = DynamicModels.AssemblyModel(ConnectionStringService).Single(assemblyID, "[ID], [Name], [FileName], [Load]");
                if (result != null) return ToStepHandlerAssembly(result);
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
            return null;
        }

        /// <summary>
        /// Returns the stored bytes, or null when the id is unknown or AssemblyData is NULL.
        /// </summary>
        public byte[] StepHandlerAssemblyGetAssembly(int assemblyID)
        {
            try
            {
                var result = DynamicModels.AssemblyModel(ConnectionStringService).Scalar("SELECT [AssemblyData] FROM [Assemblies] WHERE [ID]=@0", assemblyID);
                if (result != null && result != DBNull.Value)
                    return (byte[])result;
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
            return null;
        }

        /// <summary>
        /// Returns the first assembly with the given name, without its binary.
        /// </summary>
        public StepHandlerAssembly StepHandlerAssemblyGet(string name)
        {
            try
            {
                foreach (var item in DynamicModels.AssemblyModel(ConnectionStringService).All("[Name]=@0", "", 0, "[ID], [Name], [FileName], [Load]", name))
                    return ToStepHandlerAssembly(item);
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
            return null;
        }

        /// <summary>
        /// The binary is stored in the same insert as its metadata; ID must be 0 or below.
        /// </summary>
        public void StepHandlerAssemblyAdd(StepHandlerAssembly assembly, byte[] data)
        {
            if (assembly.ID > 0) throw new ArgumentException("ID cannot be set");

            try
            {
                var result = DynamicModels.AssemblyModel(ConnectionStringService).Insert(new
                {
                    Name = assembly.Name,
                    FileName = assembly.FileName,
                    Load = assembly.Load,
                    AssemblyData = data
                });

                if (result != null && result != DBNull.Value)
                    assembly.ID = Convert.ToInt32(result, CultureInfo.InvariantCulture);
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
        }

        /// <summary>
        /// Every update rewrites AssemblyData as well, so the binary has to be passed even for a
        /// metadata-only change; a null data value is written as given.
        /// </summary>
        public void StepHandlerAssemblyUpdate(StepHandlerAssembly assembly, byte[] data)
        {
            try
            {
                DynamicModels.AssemblyModel(ConnectionStringService).Update(new
                {
                    Name = assembly.Name,
                    FileName = assembly.FileName,
                    Load = assembly.Load,
                    AssemblyData = data
                }, assembly.ID);
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
        }

        public ICollection<string> StepHandlerGetFavoriteList()
        {
            var result = new List<string>();

            try
            {
                // Step types are ordered by how many steps use them, most used first.
                foreach (var item in DynamicModels.Any(ConnectionStringService).Query("SELECT [Type], COUNT([ID]) CountOfHandler FROM [Steps] GROUP BY [Type] ORDER BY COUNT([ID]) DESC"))
                    result.Add((string)item["Type"]);
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }

            return result;
        }

        public void ProjectInstanceAbortInsert(long instanceID)
        {
            try
            {
                // An abort signal lives for one day from the insert, after which
                // ProjectInstanceAbortDelete can remove it.
                DynamicModels.ProjectAbortModel(ConnectionStringService).Insert(new {InstanceID = instanceID, Expires = DateTime.UtcNow.AddDays(1)});
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
        }

        /// <summary>
        /// Returns the Instance ID if the abort signal was found or -1 if it isn't found.
        /// </summary>
        /// <param name="instanceID">The Instance to find</param>
        /// <returns>The Instance ID if the abort signal was found or -1 if it isn't found.</returns>
        public long ProjectInstanceAbortGet(long instanceID)
        {
            try
            {
                foreach (var item in DynamicModels.ProjectAbortModel(ConnectionStringService).All("[InstanceID]=@0","",0,"*",instanceID))
                {
                    // The query already filters by InstanceID; this compare checks it again on the
                    // value unboxed as long.
                    if ((long)item["InstanceID"] == instanceID)
                        return instanceID;
                }
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }

            return -1;
        }

        /// <summary>
        /// Call to clean up and remove stale abort signals
        /// </summary>
        public void ProjectInstanceAbortDelete(DateTime expires)
        {
            try
            {
                // Deletes at most 100 signals per call.
                DynamicModels.ProjectAbortModel(ConnectionStringService).Delete(null, "[ID] IN (SELECT TOP 100 [ID] FROM [ProjectAbort] WHERE [Expires]<@0)", expires);
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
        }

        /// <summary>
        /// ID, ProjectID, StepID and CreatedBy are checked before any database work.
        /// </summary>
        public void StepHistoryAdd(ProjectStepHistory history)
        {
            if (history.ID > 0) throw new ArgumentException("ID cannot be set");
            if (history.ProjectID <= 0) throw new ArgumentException("ProjectID must be set");
            if (history.StepID <= 0) throw new ArgumentException("StepID must be set");
            if (string.IsNullOrEmpty(history.CreatedBy)) throw new ArgumentException("CreatedBy must be set");

            try
            {
                var version = 1;

                // The new version is one above the current maximum. With no history yet, MAX
                // returns NULL and the first stored version is 2. With a maximum of 3, the new row
                // is 4. The read and the insert are separate calls.
                var maxVersion = DynamicModels.StepHistoryModel(ConnectionStringService).Scalar("SELECT MAX([Version]) FROM [StepHistory] WHERE [StepID] = @0", history.StepID);
                if (maxVersion != null && maxVersion != DBNull.Value)
                    version = Convert.ToInt32(maxVersion);

                // RunCondition, ConfigurationData and DependencyName are passed as they are, while
                // StepAdd stores RunCondition as an int and passes DependencyName through
                // OrDBNullAndTrim.
                var result = DynamicModels.StepHistoryModel(ConnectionStringService).Insert(new
                {
                    ProjectID = history.ProjectID,
                    StepID = history.StepID,
                    Index = history.Index,
                    Version = version + 1,
                    Name = history.Name,
                    Content1 = DbHelper.OrDBNullAndTrim(history.Content1),
                    Content2 = DbHelper.OrDBNullAndTrim(history.Content2),
                    Type = history.Type,
                    RunCondition = history.RunCondition,
                    ConfigurationData = history.ConfigurationData,
                    DependencyName = history.DependencyName,
                    RetryCount = history.RetryCount,
                    SaveQueueFailure = history.SaveQueueFailure,
                    Enabled = history.Enabled,
                    Created = history.Created,
                    Updated = history.Updated,
                    CreatedBy = history.CreatedBy,
                    UpdatedBy = history.UpdatedBy
                });

                if (result != null && result != DBNull.Value)
                    history.ID = Convert.ToInt32(result, CultureInfo.InvariantCulture);
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
        }

        public ICollection<ProjectStepHistory> StepHistoryGetList(int stepID)
        {
            var result = new List<ProjectStepHistory>();

            try
            {
                // Newest edits first.
                foreach (var item in DynamicModels.StepHistoryModel(ConnectionStringService).All("[StepID]=@0", "[Updated] DESC", 0, "*", stepID))
                    result.Add(ToProjectStepHistory(item));
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }

            return result;
        }

        /// <summary>
        /// Single reads the history row by key; an unknown id maps to null.
        /// </summary>
        public ProjectStepHistory StepHistoryGet(int id)
        {
            try
            {
                var result = DynamicModels.StepHistoryModel(ConnectionStringService).Single(id);
                if (result != null)
                    return ToProjectStepHistory(result);
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }

            return null;
        }

        public IEnumerable<RegistryItem> RegistryListGet()
        {
            // Registry calls go to the connection library chosen in the constructor: file-based or
            // database-based.
            return ConnectionLibraryService.RegistryListGet();
        }

        /// <summary>
        /// Each registry method passes its argument unchanged to the connection library service.
        /// </summary>
        public RegistryItem RegistryGet(string registryItemName)
        {
            return ConnectionLibraryService.RegistryGet(registryItemName);
        }

        public void RegistryAdd(RegistryItem registryItem)
        {
            ConnectionLibraryService.RegistryAdd(registryItem);
        }

        public void RegistryUpdate(RegistryItem registryItem)
        {
            ConnectionLibraryService.RegistryUpdate(registryItem);
        }

        public void RegistryDelete(string registryKey)
        {
            ConnectionLibraryService.RegistryDelete(registryKey);
        }

        public ConnectionRegistryItem ConnectionRegistryItemGet(string registryItemName)
        {
            return ConnectionLibraryService.ConnectionRegistryItemGet(registryItemName);
        }

        public DateTime? ChangeGet(Guid changeId)
        {
            try
            {
                var result = DynamicModels.ChangeModel(ConnectionStringService).Single(changeId);
                // A row whose LastChange is NULL yields null here, the same as a missing row.
                if (result != null)
                    return (DateTime?)result["LastChange"];
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
            return null;
        }

        /// <summary>
        /// Only inserts a new marker; ChangeUpdate changes an existing one, and this class does not
        /// choose between them.
        /// </summary>
        public void ChangeAdd(Guid changeId, DateTime value)
        {
            try
            {
                DynamicModels.ChangeModel(ConnectionStringService).Insert(new
                {
                    ChangeID = changeId,
                    LastChange = value
                });
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
        }

        /// <summary>
        /// Updates LastChange for the marker with this Guid id.
        /// </summary>
        public void ChangeUpdate(Guid changeId, DateTime value)
        {
            try
            {
                DynamicModels.ChangeModel(ConnectionStringService).Update(new
                {
                    LastChange = value
                }, changeId);
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
        }

        /// <summary>
        /// Always throws NotSupportedException, like SolutionImport, StatusReport and
        /// ProjectStatusReport below.
        /// </summary>
        public long BackupDatabase(string fileName, int timeout)
        {
            throw new NotSupportedException();
        }

        public SolutionImportResult SolutionImport(byte[] data)
        {
            throw new NotSupportedException();
        }

        public string StatusReport(StatusReportOptions options)
        {
            throw new NotSupportedException();
        }

        public string ProjectStatusReport(ProjectStatusReportOptions options)
        {
            throw new NotSupportedException();
        }
        /// <summary>
        /// On schemas up to 2.14 nothing is stored and dashboard.ID stays as it was.
        /// </summary>
        public void DashboardAdd(Dashboard dashboard)
        {
            if (!FeatureDashboards)
            {
                DashboardAdd_V2_14(dashboard);
                return;
            }

            if (dashboard.ID > 0) throw new ArgumentException("ID cannot be set");

            try
            {
                var result = DynamicModels.DashboardModel(ConnectionStringService).Insert(new
                {
                    Name = dashboard.Name,
                    Description = DbHelper.OrDBNullAndTrim(dashboard.Description),
                    DefaultView = (int)dashboard.DefaultView
                });

                if (result != null && result != DBNull.Value)
                    dashboard.ID = Convert.ToInt32(result, CultureInfo.InvariantCulture);

            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
        }

        /// <summary>
        /// Returns dashboards sorted by Name; older schemas give an empty list.
        /// </summary>
        public ICollection<Dashboard> DashboardListGet()
        {
            if (!FeatureDashboards)
                return DashboardListGet_V2_14();

            var result = new List<Dashboard>();

            try
            {
                foreach (var item in DynamicModels.DashboardModel(ConnectionStringService).All("", "Name"))
                    result.Add(ToDashboard(item));
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }

            return result;
        }

        /// <summary>
        /// Maps the first row with the id; an unknown id or an older schema gives null.
        /// </summary>
        public Dashboard DashboardGet(int id)
        {
            if (!FeatureDashboards)
                return DashboardGet_V2_14(id);

            try
            {
                foreach (var item in DynamicModels.DashboardModel(ConnectionStringService).All("[ID]=@0", "", 0, "*", id))
                    return ToDashboard(item);
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
            return null;
        }

        public void DashboardUpdate(Dashboard dashboard)
        {
            if (!FeatureDashboards)
            {
                DashboardUpdate_V2_14(dashboard);
                return;
            }

            // Only an ID of 0 is rejected; Name must be non-empty.
            if (dashboard.ID == 0) throw new ArgumentException("ID must be set");
            if (string.IsNullOrEmpty(dashboard.Name)) throw new ArgumentException("Name must have a value");

            try
            {
                DynamicModels.DashboardModel(ConnectionStringService).Update(new
                {
                    Name = dashboard.Name,
                    Description = DbHelper.OrDBNullAndTrim(dashboard.Description),
                    DefaultView = (int)dashboard.DefaultView
                }, dashboard.ID);
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
        }

        public void DashboardDelete(Dashboard dashboard)
        {
            if (!FeatureDashboards)
            {
                DashboardDelete_V2_14(dashboard);
                return;
            }

            if (dashboard.ID == 0) throw new ArgumentException("ID must be set");
            if (string.IsNullOrEmpty(dashboard.Name)) throw new ArgumentException("Name must have a value");
            try
            {
                // Projects that reference the dashboard have Dashboard set to NULL before the
                // dashboard row is deleted.
                DynamicModels.Any(ConnectionStringService).Execute("UPDATE [Projects] SET [Dashboard]=NULL WHERE [Dashboard]=@0", dashboard.ID);
                DynamicModels.DashboardModel(ConnectionStringService).Delete(dashboard.ID);
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
        }

        public ICollection<ProjectStatisticsItem> DashboardProjectStatisticsGetList(int dashboardID, DateTime since)
        {
            if (!FeatureDashboards)
                return DashboardProjectStatisticsGetList_V2_14(dashboardID, since);

            var result = new List<ProjectStatisticsItem>();
            try
            {
                foreach (var item in DynamicModels.Any(ConnectionStringService).Query(SqlQueryStatementService.ProjectStatisticsForDashboard(dashboardID, since), dashboardID, since))
                    result.Add(ToProjectStatisticsItem(item));
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
            return result;
        }

        /// <summary>
        /// Blank or whitespace text returns an empty result without any query. Otherwise four
        /// queries run, each returning every match with no limit. DbException is not caught here.
        /// </summary>
        public SearchResult Search(SearchTerm search)
        {
            var result = new SearchResult();

            if (!string.IsNullOrWhiteSpace(search.Text))
            {
                // The text is wrapped as %text%, so it matches anywhere. % and _ typed by the user
                // keep their LIKE meaning.
                var searchTerm = $"%{search.Text}%";

                // Search All Projects
                foreach (var item in DynamicModels.ProjectModel(ConnectionStringService).All("[Name] LIKE @0 OR [Content1] LIKE @0", "", 0, "*", searchTerm))
                    result.Projects.Add(ToProject(item));
                // Search all Step Configuration
                foreach (var item in DynamicModels.StepModel(ConnectionStringService).All("[Name] LIKE @0 OR [Content1] LIKE @0 OR [ConfigurationData] LIKE @0", "", 0, "*", searchTerm))
                    result.Steps.Add(ToProjectStep(item));
                // Search all Trigger Configurations
                foreach (var item in DynamicModels.TriggersModel(ConnectionStringService).All("[Name] LIKE @0 OR [Content1] LIKE @0", "", 0, "*", searchTerm))
                    result.Triggers.Add(ToTrigger(item));

                // DISTINCT stops a table matching through several columns from being listed more
                // than once.
                foreach (var item in DynamicModels.Any(ConnectionStringService).Query("SELECT DISTINCT [StoreTables].* FROM [StoreTables] INNER JOIN [StoreTableColumns] ON[StoreTables].[ID] = [StoreTableColumns].[StoreTableID] WHERE [StoreTables].[Name] LIKE @0 OR [StoreTables].[Content1] LIKE @0 OR [StoreTableColumns].[Name] LIKE @0", searchTerm))
                    result.StoreTables.Add(ToStoreTable(item));
            }
            return result;
        }

        public T GetSetting<T>(SettingKey key, T defaultValue)
        {
            try
            {
                // The key is looked up lowercased. Whether it matches names stored in other case
                // depends on the column collation. A missing row gives the default through
                // ConfigurationCollection.GetValue.
                return ConfigurationCollection.GetValue(DynamicModels.Any(ConnectionStringService).Scalar($"SELECT TOP 1 Value FROM Configuration WHERE Name=@0", key.ToString().ToLower()), defaultValue);
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
        }

        /// <summary>
        /// Async form of GetSetting, with the same lowercased key lookup and default.
        /// </summary>
        public async Task<T> GetSettingAsync<T>(SettingKey key, T defaultValue)
        {
            try
            {
                return ConfigurationCollection.GetValue(await DynamicModels.Any(ConnectionStringService).ScalarAsync($"SELECT TOP 1 Value FROM Configuration WHERE Name=@0", key.ToString().ToLower()).ConfigureAwait(false), defaultValue);
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
        }

        public async Task<ConfigurationCollection> GetSettingsAsync(IEnumerable<SettingKey> keys)
        {
            // Unlike GetSetting, names are not lowercased here. An empty key list yields "Name IN
            // ()".
            var names = keys.Select(k => k.ToString()).ToArray();
            var ndx = string.Empty;

            for (int i = 0; i < names.Length; i++)
            {
                if (i > 0) ndx += ",";
                ndx += $"@{i}";
            }

            var result = new Dictionary<string, string>();
            try
            {
                var setting = await DynamicModels.ConfigurationModel(ConnectionStringService).AllAsync("Name IN (" + ndx + ")", "", 0, "Name, Value", names).ConfigureAwait(false);
                foreach (var item in setting)
                {
                    // A repeated name would overwrite the earlier value, so the last row returned
                    // wins.
                    result[(string)item["Name"]] = (string)item["Value"];
                }

                return new ConfigurationCollection(result);
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
        }

        public async Task SetSettingAsync(SettingKey key, string value)
        {
            try
            {
                // Only existing rows are updated. An unknown key changes nothing and raises no
                // error.
                await DynamicModels.Any(ConnectionStringService).ExecuteAsync("UPDATE Configuration SET Value=@0 WHERE Name=@1", value, key.ToString()).ConfigureAwait(false);
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
        }

        /// <summary>
        /// Same update-only behaviour as SetSettingAsync: an unknown key changes nothing, and the
        /// key is not lowercased.
        /// </summary>
        public void SetSetting(SettingKey key, string value)
        {
            try
            {
                DynamicModels.Any(ConnectionStringService).Execute("UPDATE Configuration SET Value=@0 WHERE Name=@1", value, key.ToString());
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
        }

        /// <summary>
        /// Before schema 3.0 the default comes back without a query.
        /// </summary>
        public T GetSystemSetting<T>(SystemSettingKey key, T defaultValue)
        {
            if (!FeatureSystemSettingsEnabled)
                return defaultValue;

            try
            {
                return ConfigurationCollection.GetValue(DynamicModels.Any(ConnectionStringService).Scalar($"SELECT TOP 1 Value FROM SystemSettings WHERE Name=@0", key.ToString().ToLower()), defaultValue);
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
        }

        /// <summary>
        /// Async form of GetSystemSetting; before schema 3.0 the default is returned without a
        /// query.
        /// </summary>
        public async Task<T> GetSystemSettingAsync<T>(SystemSettingKey key, T defaultValue)
        {
            if (!FeatureSystemSettingsEnabled)
                return defaultValue;

            try
            {
                return ConfigurationCollection.GetValue(await DynamicModels.Any(ConnectionStringService).ScalarAsync($"SELECT TOP 1 Value FROM SystemSettings WHERE Name=@0", key.ToString().ToLower()).ConfigureAwait(false), defaultValue);
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
        }

        /// <summary>
        /// Before schema 3.0 an empty collection is returned without a query.
        /// </summary>
        public async Task<ConfigurationCollection> GetSystemSettingAsync(IEnumerable<SystemSettingKey> keys)
        {
            if (!FeatureSystemSettingsEnabled)
                return new ConfigurationCollection(new Dictionary<string, string>());

            // Names are passed as they are, not lowercased, unlike the single-key system-setting
            // reads.
            var names = keys.Select(k => k.ToString()).ToArray();
            var ndx = string.Empty;

            for (int i = 0; i < names.Length; i++)
            {
                if (i > 0) ndx += ",";
                ndx += $"@{i}";
            }

            var result = new Dictionary<string, string>();
            try
            {
                var setting = await DynamicModels.SystemSettingModel(ConnectionStringService).AllAsync("Name IN (" + ndx + ")", "", 0, "Name, Value", names).ConfigureAwait(false);
                foreach (var item in setting)
                {
                    result[(string)item["Name"]] = (string)item["Value"];
                }

                return new ConfigurationCollection(result);
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
        }

        /// <summary>
        /// Synchronous Read Setting Values From The Database
        /// </summary>
        /// <param name="keys"></param>
        /// <returns></returns>
        public ConfigurationCollection GetSystemSetting(IEnumerable<SystemSettingKey> keys)
        {
            if (!FeatureSystemSettingsEnabled)
                return new ConfigurationCollection(new Dictionary<string, string>());

            var names = keys.Select(k => k.ToString()).ToArray();
            var ndx = string.Empty;
            for (int i = 0; i < names.Length; i++)
            {
                if (i > 0) ndx += ",";
                ndx += $"@{i}";
            }

            var result = new Dictionary<string, string>();
            try
            {
                // One row per stored name; names that are not found are simply absent from the
                // collection.
                foreach (var item in DynamicModels.SystemSettingModel(ConnectionStringService).All("Name IN (" + ndx + ")", "", 0, "Name, Value", names))
                {
                    result[(string)item["Name"]] = (string)item["Value"];
                }

                return new ConfigurationCollection(result);
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
        }

        public async Task SetSystemSettingAsync(SystemSettingKey key, string value)
        {
            try
            {
                // Update-then-insert: a new row is added only when no row was updated. The
                // inserted value is trimmed; an updated value is not.
                if (await DynamicModels.Any(ConnectionStringService).ExecuteAsync("UPDATE SystemSettings SET Value=@0 WHERE Name=@1", value, key.ToString()).ConfigureAwait(false) == 0)
                {
                    await DynamicModels.SystemSettingModel(ConnectionStringService).InsertAsync(new { Name = key.ToString(), Value = DbHelper.OrDBNullAndTrim(value) });
                }
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
        }

        /// <summary>
        /// Synchronous form of SetSystemSettingAsync: the update's row count decides whether to
        /// insert.
        /// </summary>
        public void SetSystemSetting(SystemSettingKey key, string value)
        {
            try
            {
                if (DynamicModels.Any(ConnectionStringService).Execute("UPDATE SystemSettings SET Value=@0 WHERE Name=@1", value, key.ToString()) == 0)
                {
                    DynamicModels.SystemSettingModel(ConnectionStringService).Insert(new { Name = key.ToString(), Value = DbHelper.OrDBNullAndTrim(value) });
                }
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
        }

        #region ToValueT

        /// <summary>
        /// Every column in the initializer must be present, or the dictionary indexer throws
        /// KeyNotFoundException. Status goes through Convert.ToInt32, so any integer column type
        /// maps.
        /// </summary>
        protected QueueMessage ToQueueMessage(IDictionary<string, object> value)
        {
            var result = new QueueMessage
            {
                ID = (long)value["ID"],
                QID = (Guid?)value["QID"],
                ParentInstanceID = (long)value["ParentInstanceID"],
                InstanceID = (long)value["InstanceID"],
                ProjectID = (int)value["ProjectID"],
                BranchName = (string)value["BranchName"],
                QueueName = (string)value["QueueName"],
                Name = (string)value["Name"],
                DependencyName = (string)value["DependencyName"],
                State = (string)value["State"],
                RetryCount = (int)value["RetryCount"],
                PopTime = (DateTime?)value["PopTime"],
                SleepTime = (int)value["SleepTime"],
                QueueTime = (DateTime)value["QueueTime"],
                StatusMessage = (string)value["StatusMessage"],
                Status = (QueueMessageStatus)Convert.ToInt32(value["Status"])
            };
            // Data and Context are optional, so queries selecting without them still map.
            if (value.TryGetValue("Data", out object data)) result.Message = (string)data;
            if (value.TryGetValue("Context", out object context)) result.Context = (string)context;
            return result;
        }

        /// <summary>
        /// Same mapping as ToQueueMessage, except BranchName is not read, since failure rows carry
        /// none.
        /// </summary>
        protected QueueMessage ToFailureQueueMessage(IDictionary<string, object> value)
        {
            var result = new QueueMessage
            {
                ID = (long)value["ID"],
                QID = (Guid?)value["QID"],
                ParentInstanceID = (long)value["ParentInstanceID"],
                InstanceID = (long)value["InstanceID"],
                ProjectID = (int)value["ProjectID"],
                QueueName = (string)value["QueueName"],
                Name = (string)value["Name"],
                DependencyName = (string)value["DependencyName"],
                State = (string)value["State"],
                RetryCount = (int)value["RetryCount"],
                PopTime = (DateTime?)value["PopTime"],
                SleepTime = (int)value["SleepTime"],
                QueueTime = (DateTime)value["QueueTime"],
                StatusMessage = (string)value["StatusMessage"],
                Status = (QueueMessageStatus)Convert.ToInt32(value["Status"])
            };
            if (value.TryGetValue("Data", out object data)) result.Message = (string)data;
            if (value.TryGetValue("Context", out object context)) result.Context = (string)context;
            return result;
        }

        /// <summary>
        /// Adds names from the id maps; a missing id or an id without a map entry leaves the name
        /// unset.
        /// </summary>
        protected LogEntry ToLogEntry(IDictionary<string, object> value, IDictionary<int, string> projects, IDictionary<int, string> steps)
        {
            var result = ToLogEntry(value);
            if (result.ProjectID.HasValue)
            {
                if (projects.TryGetValue(result.ProjectID.Value, out string projectName))
                    result.ProjectName = projectName;
            }
            if (result.StepID.HasValue)
            {
                if (steps.TryGetValue(result.StepID.Value, out string stepName))
                    result.StepName = stepName;
            }
            return result;
        }

        /// <summary>
        /// InstanceID, ProjectID and StepID are nullable because the general log overloads write
        /// none of them.
        /// </summary>
        protected LogEntry ToLogEntry(IDictionary<string, object> value)
        {
            var result = new LogEntry
            {
                ID = (long)value["ID"],
                InstanceID = (long?)value["InstanceID"],
                ProjectID = (int?)value["ProjectID"],
                StepID = (int?)value["StepID"],
                Category = (string)value["Category"],
                StartTime = (DateTime?)value["StartTime"],
                EndTime = (DateTime?)value["EndTime"],
                Severity = (LogSeverity)(int)value["Severity"],
                Message = (string)value["Message"],
                Trace = (string)value["Trace"]
            };

            // Trace is already read above; this repeat only applies when the key exists.
            if (value.TryGetValue("Trace", out object trace)) result.Trace = (string)trace;

            return result;
        }


        /// <summary>
        /// Required columns are read by indexer, while Enabled, Dashboard, Content1 and Content2
        /// are optional, so the narrow list selects still map.
        /// </summary>
        protected Project ToProject(IDictionary<string, object> value)
        {
            var result = new Project
            {
                ID = (int)value["ID"],
                Index = (int)value["Index"],
                Group = (string)value["Group"],
                Name = (string)value["Name"],
                Status = (ProjectStatus)(int)value["Status"],
                StartMode = (ProjectStartMode)(int)value["StartMode"],
                Credentials = (string)value["Credentials"],
                Created = (DateTime?)value["Created"],
                Updated = (DateTime?)value["Updated"],
                CreatedBy = (string)value["CreatedBy"],
                UpdatedBy = (string)value["UpdatedBy"],
                LastInstanceID = (long?)value["LastInstanceID"],
                LastSuccessfulRun = (DateTime?)value["LastSuccessfulRun"],
                LastRun = (DateTime?)value["LastRun"],
                Enabled = true
            };

            // Enabled defaults to true when the column is absent, as in the reduced pre-2.15
            // project list.
            if (value.TryGetValue("Enabled", out object enabled)) result.Enabled = Convert.ToBoolean(enabled);
            if (value.TryGetValue("Dashboard", out object dashboard)) result.Dashboard = (int?)dashboard;
            if (value.TryGetValue("Content1", out object content1)) result.Content1 = (string)content1;
            if (value.TryGetValue("Content2", out object content2)) result.Content2 = (string)content2;

            return result;
        }

        /// <summary>
        /// ConfigurationData and the content columns are optional, so selects that leave them out
        /// still map.
        /// </summary>
        protected ProjectStep ToProjectStep(IDictionary<string, object> value)
        {
            var result = new ProjectStep
            {
                ID = (int)value["ID"],
                ProjectID = (int)value["ProjectID"],
                Index = (int)value["Index"],
                Name = (string)value["Name"],
                Status = (StepStatus)(int)value["Status"],
                Type = (string)value["Type"],
                RunCondition = (RunCondition)value["RunCondition"],
                DependencyName = (string)value["DependencyName"],
                RetryCount = (int)value["RetryCount"],
                SaveQueueFailure = (bool)value["SaveQueueFailure"],
                Enabled = (bool)value["Enabled"],
                Created = (DateTime?)value["Created"],
                Updated = (DateTime?)value["Updated"],
                CreatedBy = (string)value["CreatedBy"],
                UpdatedBy = (string)value["UpdatedBy"],
                LastInstanceID = (long?)value["LastInstanceID"],
                LastSuccessfulRun = (DateTime?)value["LastSuccessfulRun"],
                LastRun = (DateTime?)value["LastRun"]
            };
            if (value.TryGetValue("ConfigurationData", out object configurationData)) result.ConfigurationData = (string)configurationData;
            if (value.TryGetValue("Content1", out object content1)) result.Content1 = (string)content1;
            if (value.TryGetValue("Content2", out object content2)) result.Content2 = (string)content2;

            return result;
        }

        /// <summary>
        /// Maps a history row; ConfigurationData and the content columns are optional as in
        /// ToProjectStep.
        /// </summary>
        protected ProjectStepHistory ToProjectStepHistory(IDictionary<string, object> value)
        {
            var result = new ProjectStepHistory
            {
                ID = (int)value["ID"],
                ProjectID = (int)value["ProjectID"],
                StepID = (int)value["StepID"],
                Index = (int)value["Index"],
                Version = (int)value["Version"],
                Name = (string)value["Name"],
                Type = (string)value["Type"],
                RunCondition = (RunCondition)value["RunCondition"],
                DependencyName = (string)value["DependencyName"],
                RetryCount = (int)value["RetryCount"],
                SaveQueueFailure = (bool)value["SaveQueueFailure"],
                Enabled = (bool)value["Enabled"],
                Created = (DateTime?)value["Created"],
                Updated = (DateTime?)value["Updated"],
                CreatedBy = (string)value["CreatedBy"],
                UpdatedBy = (string)value["UpdatedBy"]
            };

            if (value.TryGetValue("ConfigurationData", out object configurationData)) result.ConfigurationData = (string)configurationData;
            if (value.TryGetValue("Content1", out object content1)) result.Content1 = (string)content1;
            if (value.TryGetValue("Content2", out object content2)) result.Content2 = (string)content2;

            return result;
        }

        protected LogInstance ToLogInstance(IDictionary<string, object> value)
        {
            var result = new LogInstance
            {
                ID = (long)value["ID"],
                ProjectID = (int)value["ProjectID"],
                Result = (LogInstanceResult)(int)value["Result"],
                StartTime = (DateTime?)value["StartTime"],
                EndTime = (DateTime?)value["EndTime"],
                Expires = (DateTime?)value["Expires"]
            };
            // ParentInstanceID is only set when the column exists, so older schemas leave it at
            // its default.
            if (value.TryGetValue("ParentInstanceID", out object parentInstanceID)) result.ParentInstanceID = (long)parentInstanceID;

            return result;
        }

        /// <summary>
        /// Reads only the metadata columns; the binary is never part of this mapping.
        /// </summary>
        protected StepHandlerAssembly ToStepHandlerAssembly(IDictionary<string, object> value)
        {
            return new StepHandlerAssembly
            {
                ID = (int)value["ID"],
                Name = (string)value["Name"],
                FileName = (string)value["FileName"],
                Load = (bool)value["Load"]
            };
        }

        protected StepStatistic ToStepStatistic(IDictionary<string, object> value, IDictionary<int, string> projects, IDictionary<int, string> steps)
        {
            var result = ToStepStatistic(value);

            // Statistics whose project or step no longer exists get null names.
            result.ProjectName = projects.ContainsKey(result.ProjectID) ? projects[result.ProjectID] : null;
            result.StepName = steps.ContainsKey(result.StepID) ? steps[result.StepID] : null;

            // A named statistic shows as "Step.Name". With an unknown step this becomes ".Name".
            if (value.TryGetValue("Name", out object name) && name != null)
            {
                result.StepName = $"{result.StepName}.{name}";
            }

            return result;
        }

        /// <summary>
        /// Maps the statistics columns; Name is not read here and is only added by the labelling
        /// overload.
        /// </summary>
        protected StepStatistic ToStepStatistic(IDictionary<string, object> value)
        {
            return new StepStatistic
            {
                ID = (long)value["ID"],
                InstanceID = (long)value["InstanceID"],
                ProjectID = (int)value["ProjectID"],
                StepID = (int)value["StepID"],
                Result = (StepStatus)(int)value["Result"],
                StartTime = (DateTime?)value["StartTime"],
                EndTime = (DateTime?)value["EndTime"],
                SourceCount = (int)value["SourceCount"],
                TargetCount = (int)value["TargetCount"],
                TotalAddCount = (int)value["TotalAddCount"],
                TotalUpdateCount = (int)value["TotalUpdateCount"],
                TotalDeleteCount = (int)value["TotalDeleteCount"],
                Expires = (DateTime?)value["Expires"]
            };
        }

        /// <summary>
        /// LastRun, CurrentValue and PreviousValue are required, so any query feeding this mapper
        /// must select them. ConfigurationData and Content1 are optional.
        /// </summary>
        protected Trigger ToTrigger(IDictionary<string, object> value)
        {
            var result = new Trigger
            {
                ID = (int)value["ID"],
                Name = (string)value["Name"],
                Status = (TriggerStatus)(int)value["Status"],
                Type = (string)value["Type"],
                DependencyName = (string)value["DependencyName"],
                LastRun = (DateTime?)value["LastRun"],
                CurrentValue = (long)value["CurrentValue"],
                PreviousValue = (long)value["PreviousValue"],
                Created = (DateTime?)value["Created"],
                Updated = (DateTime?)value["Updated"],
                CreatedBy = (string)value["CreatedBy"],
                UpdatedBy = (string)value["UpdatedBy"]
            };

            if (value.TryGetValue("ConfigurationData", out object configurationData)) result.ConfigurationData = (string)configurationData;
            if (value.TryGetValue("Content1", out object content1)) result.Content1 = (string)content1;

            return result;
        }

        /// <summary>
        /// AgentName comes from the argument, not the row, so each caller decides whether "." is
        /// replaced.
        /// </summary>
        protected Belverel.Console.Library.Entities.Service ToService(IDictionary<string, object> value, string serviceAgentName)
        {
            return new Belverel.Console.Library.Entities.Service
            {
                ID = (int)value["ID"],
                AgentName = serviceAgentName,
                Name = (string)value["ServiceName"],
                StartMode = (ServiceStartMode)(int)value["StartMode"],
                Type = (string)value["Type"],
                Status = (ServiceStatus)(int)value["Status"],
                StartedAt = (DateTime?)value["StartedAt"],
                CheckPointAt = (DateTime?)value["CheckPointAt"],
                RunningAs = (string)value["RunningAs"],
                DependencyName = (string)value["DependencyName"]
            };
        }

        protected User ToUser(IDictionary<string, object> value)
        {
            // Be careful What you Check against here, Newer Fields may not exist when which can give you a [KeyNotFoundException
            try
            {
                // If any of the newer columns is missing, the fallback below maps only ID, Name,
                // LogonName, Role and Enabled, leaving the sign-in and lock fields at their
                // defaults.
                return new User
                {
                    ID = (int)value["ID"],
                    Name = (string)value["Name"],
                    LogonName = (string)value["LogonName"],
                    EmailAddress = (string)value["EmailAddress"],
                    SignInToken = (string)value["SignInToken"],
                    SignInHash = (string)value["SignInHash"],
                    SignInChangePassword = (int)value["SignInChangePassword"],
                    LockCount = (int)value["LockCount"],
                    LockUntil = (DateTime?)value["LockUntil"],
                    LastLoggedIn = (DateTime?)value["LastLoggedIn"],
                    Roles = (UserRole)(int)value["Role"],
                    Options = (UserOptions)(int)value["Options"],
                    Type = (UserType)(int)value["Type"],
                    Enabled = Convert.ToBoolean(value["Enabled"]),
                };
            }
            catch (KeyNotFoundException)
            {
                return new User
                {
                    ID = (int)value["ID"],
                    Name = (string)value["Name"],
                    LogonName = (string)value["LogonName"],
                    Roles = (UserRole)(int)value["Role"],
                    Enabled = Convert.ToBoolean(value["Enabled"])
                };
            }
        }

        /// <summary>
        /// Negative durations are clamped to zero: -250 gives TimeSpan.Zero, while 1500 gives 1.5
        /// seconds.
        /// </summary>
        protected ProjectStatisticsItem ToProjectStatisticsItem(IDictionary<string, object> value)
        {
            return new ProjectStatisticsItem
            {
                ID = (long)value["InstanceID"],
                ProjectID = (int)value["ProjectID"],
                Duration = TimeSpan.FromMilliseconds(((int)value["Duration"] > 0) ? (int)value["Duration"] : 0),
                RowsAffected = (int)value["RowsAffected"]
            };
        }

        /// <summary>
        /// InstanceID is read from the grouped statement's ID column, and StartTime must be
        /// non-null for the cast to succeed.
        /// </summary>
        protected ProjectStatisticStatItem ToProjectStatisticStatItem(IDictionary<string, object> value)
        {
            return new ProjectStatisticStatItem
            {
                InstanceID = (long)value["ID"],
                ProjectID = (int)value["ProjectID"],
                StartTime = (DateTime)value["StartTime"],
                EndTime = (DateTime?)value["EndTime"],
                Result = (LogInstanceResult)(int)value["Result"]
            };
        }

        /// <summary>
        /// The grouped sums are unboxed as int, matching the int columns being summed.
        /// </summary>
        protected LogInstanceSummary ToLogInstanceSummary(IDictionary<string, object> value)
        {
            return new LogInstanceSummary
            {
                InstanceID = (long)value["InstanceID"],
                TotalAdded = (int)value["RowsAdded"],
                TotalUpdated = (int)value["RowsUpdated"],
                TotalDeleted = (int)value["RowsDeleted"],
            };
        }

        protected ProjectGroup ToProjectGroup(IDictionary<string, object> value)
        {
            return new ProjectGroup
            {
                ID = (int)value["ID"],
                Name = (string)value["Name"],
                Description = (string)value["Description"]
            };
        }

        protected Dashboard ToDashboard(IDictionary<string, object> value)
        {
            return new Dashboard
            {
                ID = (int)value["ID"],
                Name = (string)value["Name"],
                Description = (string)value["Description"],
                DefaultView = (DashboardView)(int)value["DefaultView"]
            };
        }

        /// <summary>
        /// Created and Updated are read as non-nullable DateTime values.
        /// </summary>
        private StoreTable ToStoreTable(IDictionary<string, object> value)
        {
            return new StoreTable
            {
                ID = (int)value["ID"],
                Name = (string)value["Name"],
                TableName = (string)value["TableName"],
                Content1 = (string)value["Content1"],
                ObjectType = (StoreTableObjectType)(int)value["ObjectType"],
                SecurityMode = (StoreTableSecurityMode)(int)value["SecurityMode"],
                Created = (DateTime)value["Created"],
                Updated = (DateTime)value["Updated"]
            };
        }

        private SystemSetting ToSystemSetting(IDictionary<string, object> value)
        {
            return new SystemSetting
            {
                ID = (int)value["ID"],
                Name = (string)value["Name"],
                Value = (string)value["Value"]
            };
        }

        private static DateTime? ToNullableDateTime(object value)
        {
            // Accepts a DateTime or a parsable string. Any other type, including DBNull, gives
            // null. String parsing uses the current culture.
            if (value == null) return null;
            if (value is DateTime time) return time;
            if (value is string text) return DateTime.Parse(text);
            return null;
        }

        private static DateTime ToDateTime(object value)
        {
            // Unlike the nullable form, unknown values give DateTime.MinValue.
            if (value is DateTime time) return time;
            if (value is string text) return DateTime.Parse(text);
            return DateTime.MinValue;
        }

        /// <summary>
        /// A Guid comes back as is and a string goes through Guid.Parse, which throws on malformed
        /// text; null and any other type give null.
        /// </summary>
        private static Guid? ToNullableGuid(object value)
        {
            if (value == null) return null;
            if (value is Guid guid) return guid;
            if (value is string text) return Guid.Parse(text);
            return null;
        }

        /// <summary>
        /// Non-Guid, non-string values give Guid.Empty rather than null.
        /// </summary>
        private static Guid ToGuid(object value)
        {
            if (value is Guid guid) return guid;
            if (value is string text) return Guid.Parse(text);
            return Guid.Empty;
        }

        private static TimeSpan ToTimeSpan(object value)
        {
            if (value is TimeSpan time) return time;
            // Integer values are taken as milliseconds. For example, 1500 gives 1.5 seconds.
            if (value is int ms) return TimeSpan.FromMilliseconds(ms);
            if (value is long lms) return TimeSpan.FromMilliseconds(lms);
            return TimeSpan.Zero;
        }

        /// <summary>
        /// Returns the Guid boxed as object, so the pop binds it as a Guid parameter value.
        /// </summary>
        private object GuidToDbType(Guid value)
        {
            return value;
        }

        #endregion

        #region DB Feature: PROJECT-GROUPS-DASHBOARDS-SETTINGS

        #region Projects

        /// <summary>
        /// Applies the same checks and append rule as ProjectAdd, writing the column set without
        /// Enabled and Dashboard.
        /// </summary>
        private void ProjectAdd_V2_14(Project project)
        {
            if (project.ID > 0) throw new ArgumentException("ID cannot be set");
            if (string.IsNullOrEmpty(project.CreatedBy)) throw new ArgumentException("CreatedBy must be set");

            try
            {
                // ProjectGetList also takes its reduced path on these schemas, so the count
                // matches the old column set.
                project.Index = ProjectGetList().Count + 1;

                var result = DynamicModels.ProjectModel(ConnectionStringService).Insert(new
                {
                    Group = DbHelper.OrDBNullAndTrim(project.Group),
                    Name = project.Name,
                    Index = project.Index,
                    StartMode = Convert.ToInt32(project.StartMode),
                    Content1 = DbHelper.OrDBNullAndTrim(project.Content1),
                    Content2 = DbHelper.OrDBNullAndTrim(project.Content2),
                    Credentials = DbHelper.OrDBNullAndTrim(project.Credentials),
                    Created = project.Created,
                    CreatedBy = project.CreatedBy
                });

                if (result != null && result != DBNull.Value)
                    project.ID = Convert.ToInt32(result, CultureInfo.InvariantCulture);
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
        }

        /// <summary>
        /// Writes the project columns that exist before schema 2.15, leaving out Enabled and
        /// Dashboard.
        /// </summary>
        private void ProjectUpdateMetaData_V2_14(Project project)
        {
            try
            {
                DynamicModels.ProjectModel(ConnectionStringService).Update(new
                {
                    Index = project.Index,
                    Group = DbHelper.OrDBNullAndTrim(project.Group),
                    Name = project.Name,
                    StartMode = (int)project.StartMode,
                    Content1 = DbHelper.OrDBNullAndTrim(project.Content1),
                    Content2 = DbHelper.OrDBNullAndTrim(project.Content2),
                    Credentials = DbHelper.OrDBNullAndTrim(project.Credentials),
                    Updated = project.Updated,
                    UpdatedBy = project.UpdatedBy
                }, project.ID);
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
        }

        /// <summary>
        /// This column list has no Enabled or Dashboard, so ToProject leaves Dashboard unset on
        /// every returned project.
        /// </summary>
        private ICollection<Project> ProjectGetList_V2_14()
        {
            List<Project> result = new List<Project>();


            try
            {
                foreach (var item in DynamicModels.ProjectModel(ConnectionStringService).All("", "[Index]", 0, "[ID], [Index], [Group], [Name], [Status], [StartMode], [Credentials], [Created], [Updated], [CreatedBy], [UpdatedBy], [LastInstanceID], [LastSuccessfulRun], [LastRun]"))
                    result.Add(ToProject(item));
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }

            return result;
        }

        /// <summary>
        /// Reads all columns of the project with the given id; no match gives null.
        /// </summary>
        private Project ProjectGet_V2_14(int projectID)
        {
            try
            {
                foreach (var item in DynamicModels.ProjectModel(ConnectionStringService).All("[ID]=@0", "", 0, "*", projectID))
                    return ToProject(item);
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
            return null;
        }

        private Project ProjectGet_V2_14(string projectName)
        {
            try
            {
                foreach (var item in DynamicModels.ProjectModel(ConnectionStringService).All("[Name]=@0", "", 0, "*", projectName))
                    return ToProject(item);
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
            return null;
        }

        #endregion

        #region Groups

        /// <summary>
        /// On schemas up to 2.14 every group operation does nothing, and reads return an empty list
        /// or null.
        /// </summary>
        private void ProjectGroupsAdd_V2_14(ProjectGroup group)
        {
            return;
        }

        private ICollection<ProjectGroup> ProjectGroupsListGet_V2_14()
        {
            return new List<ProjectGroup>();
        }

        private ProjectGroup ProjectGroupsGet_V2_14(int id)
        {
            return null;
        }

        private void ProjectGroupsUpdate_V2_14(ProjectGroup group)
        {
            return;
        }

        private void ProjectGroupsDelete_V2_14(ProjectGroup group)
        {
            return;
        }
        #endregion

        #region Dashboard

        /// <summary>
        /// On schemas up to 2.14 every dashboard operation does nothing, and reads return an empty
        /// list or null.
        /// </summary>
        private void DashboardAdd_V2_14(Dashboard dashboardp)
        {
            return;
        }

        private ICollection<Dashboard> DashboardListGet_V2_14()
        {
            return new List<Dashboard>();
        }

        private Dashboard DashboardGet_V2_14(int id)
        {
            return null;
        }

        private void DashboardUpdate_V2_14(Dashboard dashboard)
        {
            return;
        }

        private void DashboardDelete_V2_14(Dashboard dashboard)
        {
            return;
        }

        private ICollection<ProjectStatisticsItem> DashboardProjectStatisticsGetList_V2_14(int dashboardID, DateTime since)
        {
            return new List<ProjectStatisticsItem>();
        }
        #endregion

        #endregion

        #region Instance Service Methods

        /// <summary>
        /// Reads the instance row by key on schemas without ParentInstanceID; ToLogInstance leaves
        /// that field at its default.
        /// </summary>
        public LogInstance InstanceGet_V2_15(long instanceID)
        {
            try
            {
                var result = DynamicModels.InstanceModel(ConnectionStringService).Single(instanceID);
                if (result != null)
                    return ToLogInstance(result);
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
            return null;
        }

        public long InstanceStart_V2_15(long parentInstanceID, int projectID, DateTime startTime)
        {
            try
            {
                var expires = DateTime.UtcNow.AddDays(Settings.GetSetting<int>(SettingKey.LogExpiry));

                // No ParentInstanceID is written, so parent links are not kept on these schemas.
                var result = DynamicModels.InstanceModel(ConnectionStringService).Insert(new
                {
                    ProjectID = projectID,
                    StartTime = startTime,
                    Result = (int)LogInstanceResult.Pending,
                    Expires = expires
                });

                if (result != null && result != DBNull.Value)
                    return Convert.ToInt64(result, CultureInfo.InvariantCulture);
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
            return 0;
        }

        public ICollection<LogInstance> InstanceGetByParentInstance_V2_15(long parentInstanceID)
        {
            // Without the ParentInstanceID column, children cannot be found, so the result is
            // always empty.
            return new List<LogInstance>();
        }

        /// <summary>
        /// Same paging query as the newer path: StartTime descending with skip and take.
        /// </summary>
        public ICollection<LogInstance> InstanceGetLogByProject_V2_15(int projectID, int skip, int take)
        {
            var result = new List<LogInstance>();
            try
            {
                foreach (var item in DynamicModels.InstanceModel(ConnectionStringService).SkipAndTake("[ProjectID]=@0", "[StartTime] DESC", "*", skip, take, projectID))
                    result.Add(ToLogInstance(item));
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
            return result;
        }

        /// <summary>
        /// Same inclusive window query as the newer path, capped at 1000 runs.
        /// </summary>
        public ICollection<LogInstance> InstancePeriodGetLog_V2_15(DateTime startDate, DateTime endDate)
        {
            var result = new List<LogInstance>();
            try
            {
                foreach (var item in DynamicModels.InstanceModel(ConnectionStringService).All("[StartTime] >= @0 AND [EndTime] <= @1", "[StartTime] DESC", 1000, "*", startDate, endDate))
                    result.Add(ToLogInstance(item));
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
            return result;
        }

        /// <summary>
        /// Same query as the newer path: up to 1000 runs from startTime, newest first.
        /// </summary>
        public ICollection<LogInstance> InstanceGetLog_V2_15(DateTime startTime)
        {
            var result = new List<LogInstance>();
            try
            {
                foreach (var item in DynamicModels.InstanceModel(ConnectionStringService).All("[StartTime] >= @0", "[StartTime] DESC", 1000, "*", startTime))
                    result.Add(ToLogInstance(item));
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
            return result;
        }

        /// <summary>
        /// Same query as the newer path: the latest run with Result 2, ordered by EndTime.
        /// </summary>
        public LogInstance InstanceGetLatestFailure_V2_15()
        {
            try
            {
                foreach (var item in DynamicModels.InstanceModel(ConnectionStringService).All("[Result]=2", "[EndTime] DESC", 1, "*"))
                    return ToLogInstance(item);
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
            return null;
        }

        #endregion
    }
}
