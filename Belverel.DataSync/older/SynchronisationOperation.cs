/*
 * Runs one synchronisation project in one of three ways: one-way from A to B, one-way from B to A,
 * or two-way between A and B. The two one-way paths follow the same sequence. They check the
 * licence, build compare settings, let an optional automation script adjust the schema map, load
 * both sides into table stores, compare them, and hand the selected adds, updates and deletes to
 * the destination's writer. The two-way path keeps a snapshot of each side in a SqlCe cache file
 * next to the solution. It compares each live side against its own snapshot, writes those changes
 * to the other live side, and then updates both snapshots. Log, status, trace and the per-run
 * OperationResult are shared by every step of a run.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.IO;
using System.Linq;
using System.Globalization;
using System.Runtime.Remoting;
using Belverel.DataSync.Automation;
using Belverel.DataSync.Engine;
using Belverel.DataSync.Interfaces;
using Belverel.Licensing;
using Belverel.DataSync.Serializer;

namespace Belverel.DataSync
{
    /// <summary>
    /// Holds the services and settings for a run; Execute supplies defaults for any of Log, Trace
    /// or SyncStaus left null and creates a new OperationResult each call.
    /// </summary>
    public class SynchronisationOperation
    {
        #region Fields

        /// <summary>
        /// Receives every event of the run and is also read for its ErrorCount when automation is
        /// told the run has ended.
        /// </summary>
        public IDataSourceLog Log { get; set; }

        /// <summary>
        /// Shared with every writer; FailOnError and ContinueProcessing are reset from the project
        /// at the start of each sync mode, and its Message is handed to the automation generator.
        /// </summary>
        public IDataSynchronizationStatus SyncStaus { get; set; }

        /// <summary>
        /// Passed to automation scripts and to DataTransform; the reference is cleared from the
        /// automation again when the run ends.
        /// </summary>
        public ITraceWriter Trace { get; set; }

        /// <summary>
        /// Only the two-way mode uses this; together with SolutionName it fixes where the snapshot
        /// cache file lives, and both must be non-empty or that mode throws.
        /// </summary>
        public string SolutionPath { get; set; }

        /// <summary>
        /// Only the extension-less file name is used, so for example "Orders.dsproj" gives a cache
        /// file called "Orders.sdf" inside SolutionPath.
        /// </summary>
        public string SolutionName { get; set; }

        /// <summary>
        /// Prefix for the two snapshot table names in the cache, which become Key + "_A" and Key +
        /// "_B".
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// Optional callback that the one-way modes raise with a serializer over the compare, but
        /// only when the enabled add, update and delete counts total more than zero.
        /// </summary>
        public Action<DataCompareChangeSetOuvviXmlSerializer> DataCompareChangeSetResults { get; set; }

        /// <summary>
        /// Replaced with a fresh instance on every Execute call; it stays at its initial values if
        /// the project's SyncOption matches none of the handled modes.
        /// </summary>
        public SynchronisationOperationResult OperationResult { get; private set; }

        #endregion

        #region Public & Internal Methods

        /// <summary>
        /// Opens the project from a file and runs it through the overload below.
        /// </summary>
        public void Execute(string projectFileName)
        {
            Execute(SynchronisationProject.Open(projectFileName));
        }

        /// <summary>
        /// Dispatches on SyncOption. Incremental and non-incremental variants share one method per
        /// direction, and that method later chooses how to load the destination side.
        /// </summary>
        public void Execute(SynchronisationProject project)
        {
            // A null project is rejected with an ArgumentException before any default services are
            // created.
            if (project == null)
            {
                throw new ArgumentException("Project cannot be NULL");
            }

            // Log is created first because the default trace writer and the default status object
            // are both built around it.
            if (Log == null)
            {
                Log = new SynchronisationOperationLog();
            }

            if (Trace == null)
            {
                Trace = new SynchronisationTraceWriter(Log);
            }

            if (SyncStaus == null)
            {
                SyncStaus = new SynchronisationOperationStatus { Log = Log };
            }

            // A new result per call, so counts from an earlier Execute never carry over.
            OperationResult = new SynchronisationOperationResult();

            // An option outside these five values is not an error; the method just returns with an
            // empty result.
            if (project.SyncOption == SynchronisationOption.SyncAtoB || project.SyncOption == SynchronisationOption.SyncAtoBIncremental)
            {
                SyncAtoB(project);
            }
            else if (project.SyncOption == SynchronisationOption.SyncBtoA || project.SyncOption == SynchronisationOption.SyncBtoAIncremental)
            {
                SyncBtoA(project);
            }
            else if (project.SyncOption == SynchronisationOption.SyncAandB)
            {
                SyncAandB(project);
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Lets the run go ahead if any caller on the stack comes from one assembly identified by a
        /// fixed name and public key token. Otherwise it checks the installed licence: an
        /// unlicensed state throws, restricted editions must run interactively, and expired
        /// maintenance only logs a warning. If the licence provider returns null, no check is made.
        /// </summary>
        private void ValidateLicense(SynchronisationProject project)
        {
            //We have a valid license if any of the frames on the stack are in the Console.Services Assembly.

            StackTrace trace = new StackTrace();
            //Find the last frame executed from the console
            for (int i = trace.FrameCount - 1; i > 0; --i)
            {
                //we need null checking since the stack can "disappear" while we are walking through it (could be a problem if a core assembly goes away during a sync op)
                StackFrame frame = trace.GetFrame(i);
                // A frame can come back null, so it is skipped rather than dereferenced.
                if (frame != null)
                {
                    // The walk runs from the outermost frame inward and stops before frame 0,
                    // which is this method itself.
                    Assembly assembly = frame.GetMethod().Module.Assembly;
                    // Compares "name, token" against the fixed string ignoring case; the first
                    // match ends the whole check.
                    if (string.Format("{0}, {1}", assembly.GetName().Name, assembly.GetName().GetPublicKeyToken().ToArrayString()).Equals("Belverel.Console.Services, 2581639F0776B103", StringComparison.OrdinalIgnoreCase))
                    {
                        return;
                    }
                }
            }


            //Not A console
            StdEditionLicense license = MyLicenseProvider.GetLicense();
            // A null licence skips every check below and the run proceeds.
            if (license != null)
            {
                // This is the only licence state that stops a run regardless of session type.
                if (license.IsUnlicensed)
                {
                    throw new ApplicationException("Synchronisation Terminated - No License found.");
                }

                // Trial, Basic, Developer and Desktop editions are accepted only when
                // DataSyncSession reports an interactive session; a headless run throws.
                if ((license.IsTrial || license.IsBasic || license.IsDeveloper || license.IsDesktop))
                {
                    //Kill headless
                    if (!DataSyncSession.IsInteractive)
                    {
                        throw new ApplicationException("Synchronisation Terminated - [" + license.Title + "] License can only be run interactively!");
                    }
                }

                // Expired maintenance never blocks the run; it only writes a warning with the
                // expiry date formatted as year-month-day.
                if (license.MaintenanceExpired)
                {
                    Log.LogEvent(LogSeverity.Warning, null, string.Format("Support and Maintenance Expired on {0:yyyy-MM-dd}", license.MaintenanceExpires));
                }
            }
        }

        /// <summary>
        /// One-way sync from A to B. A is loaded through DataTransform, B is loaded by
        /// GetDataSourceBDataTable, and the two are compared. Rows changed, present only in B, or
        /// missing from B become updates, deletes and adds for B's writer, each gated by B's Enable
        /// flags and each item's Sync flag. Automation hooks may cancel the run after compare or
        /// before writing.
        /// </summary>
        private void SyncAtoB(SynchronisationProject project)
        {
            //Check License
            ValidateLicense(project);

            //Startup
            Log.LogEvent(LogSeverity.Information, project.ProjectName, string.Format("SynchronizationAgent1Way.Setup [Mode={0}, FailOnError={1}, Processor={2}, Machine={3}]", project.SyncOption, project.SyncFailOnError, Environment.Is64BitProcess ? "64-Bit" : "32-Bit", Environment.MachineName));
            // Copied from the project on every run because SyncStaus may be a caller-supplied
            // object reused across runs.
            SyncStaus.FailOnError = project.SyncFailOnError;
            SyncStaus.ContinueProcessing = true;

            bool status = false;

            // The project can only switch EmptyStringAndNullAreEqual on here, and the map can also
            // switch it on further down. If either one says true, the comparison treats empty and
            // null as equal.
            DataCompareSettings compareSettings = DataCompareSettings.Default;
            compareSettings.IgnoreWhiteSpace = project.IgnoreWhiteSpace;
            compareSettings.IgnoreInvalidXmlChars = project.IgnoreInvalidXmlChars;
            compareSettings.IgnoreCase = project.IgnoreCase;
            compareSettings.EmptyStringAndNullAreEqual = project.EmptyStringAndNullAreEqual;
            compareSettings.DuplicateKeyMode = project.DuplicateKeyMode;

            //Load up from our service
            IDataSourceReader ds_A = project.SourceData;
            IDataSourceReader ds_B = project.DestData;
            ds_A.Side = DataSchemaSide.DataSourceA;
            ds_B.Side = DataSchemaSide.DataSourceB;
            ds_A.Log = Log;
            ds_B.Log = Log;

            // The map's own EmptyStringAndNullAreEqual is OR'd into the settings next, so for
            // example project false and map true gives true.
            DataSchema schema = project.Map;

            //Add Settings Here
            compareSettings.EmptyStringAndNullAreEqual = compareSettings.EmptyStringAndNullAreEqual || schema.EmptyStringAndNullAreEqual;

            //Setup calls if we have them
            ProjectAutomationBase automation = null;
            // The automation hooks only run when the project carries automation source and the
            // generator returns an instance; otherwise automation stays null and every hook below
            // is skipped.
            if (!string.IsNullOrEmpty(project.AutomationSource))
            {
                automation = ProjectAutomationGenerator.AutomationInstance(project.SourceData, project.DestData, project.AutomationSource, SyncStaus.Message);
                if (automation != null)
                {
                    automation.Trace = Trace;
                    automation.ValueStoreService = project.ValueStoreService;
                    // Property names are matched ignoring case, so two project properties whose
                    // names differ only by case make Add throw an ArgumentException before Start
                    // runs.
                    automation.Properties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    automation.ProjectName = project.ProjectName;
                    automation.SchemaMap = schema.Copy();
                    foreach (ProjectProperty prop in project.Properties)
                    {
                        automation.Properties.Add(prop.Name, prop.Value);
                    }
                    automation.SetDataSourceA(ds_A);
                    automation.SetDataSourceB(ds_B);
                    automation.Start();
                    // Automation may hand back a different schema, and that copy replaces the
                    // project map for initialisation, loading and comparison from here on.
                    schema = automation.GetDataSchema(schema).Copy();
                }
            }

            // Readers are initialised only after automation has had a chance to change the schema,
            // and each gets its own copy so that neither sees the other's changes.
            ds_A.Initialize(schema.Copy(), DataSchemaSide.DataSourceA);
            ds_B.Initialize(schema.Copy(), DataSchemaSide.DataSourceB);

            Log.LogEvent(LogSeverity.Information, project.ProjectName, "SynchronizationAgent1Way.LoadDataSourceA");
            //Load our DataTables
            using (DataTableStore dt_A = DataTransform.Transform(project.Properties, null, schema, project.CalculatedColumns, project.Lookups, ds_A, ds_B, project.SourceTransform, Trace, project.ValueStoreService))
            {
                // B is loaded after A because the short-circuit and incremental paths in
                // GetDataSourceBDataTable depend on A's rows.
                using (DataTableStore dt_B = GetDataSourceBDataTable(project, schema, dt_A, ds_A, ds_B))
                {
                    // Duplicate keys are only logged here; how they affect matching is left to
                    // DuplicateKeyMode in the compare settings.
                    if (dt_A.HasDuplicates)
                    {
                        Log.LogEvent(LogSeverity.Warning, project.ProjectName, string.Format("DatasourceA has {0} Duplicate Key Violations.", dt_A.DuplicateKeys.Count));
                    }

                    if (dt_B.HasDuplicates)
                    {
                        Log.LogEvent(LogSeverity.Warning, project.ProjectName, string.Format("DatasourceB has {0} Duplicate Key Violations.", dt_B.DuplicateKeys.Count));
                    }

                    //Notify Automation
                    if (automation != null)
                    {
                        // Automation sees both loaded stores and the settings object itself, so
                        // changes it makes to the settings take effect in the compare below.
                        automation.BeforeCompare(new ProjectAutomationLoadResult { TableA = dt_A, TableB = dt_B, CompareSettings = compareSettings });
                    }

                    // A is the compare source and B the destination; the destination's writer and
                    // Enable flags are reached through compare.DestObject.
                    using (DataCompare compare = new DataCompare(ds_A, ds_B))
                    {
                        var compareResult = new ProjectAutomationCompareResult(compare);
                        // Row counts are recorded before the compare so that they reflect what was
                        // loaded even if the compare or the writes fail.
                        OperationResult.SourceRowCount = dt_A.Rows.Count();
                        OperationResult.TargetRowCount = dt_B.Rows.Count();

                        //Perform the comparison.
                        compare.Compare(dt_A, dt_B, schema.Copy(), compareSettings);

                        if (automation != null)
                        {
                            automation.AfterCompare(compareResult);

                            // Returning here happens before the try block, so automation.End is
                            // not called and CompletedSucessfully stays false.
                            if (compareResult.Cancel == ProjectAutomationResultCancellation.CancelNoError)
                            {
                                return;
                            }
                            if (compareResult.Cancel == ProjectAutomationResultCancellation.CancelThrowError)
                            {
                                throw new ApplicationException("Synchronization Cancelled by Project Automation.");
                            }
                        }

                        // From here on, any exception is reported to automation.Error and
                        // rethrown, and automation.End always runs with the success flag.
                        try
                        {
                            //Select the values we are actually going to sync.
                            var changedItems = GetList(compare.Changed, compare.DestObject.EnableUpdate);
                            // Added means rows found only on the destination side, so these become
                            // deletes; likewise Missing rows, absent from the destination, become
                            // adds below.
                            var deletedItems = GetList(compare.Added, compare.DestObject.EnableDelete);
                            var addedItems = GetList(compare.Missing, compare.DestObject.EnableAdd);

                            //Calculate Count for statistics.
                            OperationResult.AddCount = GetCount(addedItems, compare.DestObject.EnableAdd);
                            // A disabled operation counts as 0 even when the compare found rows
                            // for it; for example 5 changed rows with EnableUpdate off give
                            // UpdateCount 0.
                            OperationResult.UpdateCount = GetCount(changedItems, compare.DestObject.EnableUpdate);
                            OperationResult.DeleteCount = GetCount(deletedItems, compare.DestObject.EnableDelete);

                            // When every enabled count is zero, nothing is raised or written and
                            // only "No Change" is logged.
                            if (OperationResult.TotalCount > 0)
                            {
                                if (DataCompareChangeSetResults != null)
                                {
                                    // The callback receives a serializer over the whole compare,
                                    // not just the filtered lists.
                                    DataCompareChangeSetResults?.Invoke(new DataCompareChangeSetOuvviXmlSerializer(compare));
                                }

                                if (automation != null)
                                {
                                    // The same compareResult object is reused, so the Cancel value
                                    // automation sets here is the one checked next; a cancel here
                                    // still runs the finally block below.
                                    automation.BeforeSynchronisation(compareResult);

                                    if (compareResult.Cancel == ProjectAutomationResultCancellation.CancelNoError)
                                    {
                                        return;
                                    }
                                    if (compareResult.Cancel == ProjectAutomationResultCancellation.CancelThrowError)
                                    {
                                        throw new ApplicationException("Synchronization Cancelled by Project Automation.");
                                    }
                                }

                                // The placeholders are filled with the update, delete and add
                                // counts, in that order.
                                Log.LogEvent(LogSeverity.Information, project.ProjectName, string.Format("SynchronizationAgent1Way.Synchronise [Applying Changes] Changed({0}) Added({1}) Missing({2})", GetCount(changedItems, compare.DestObject.EnableUpdate), GetCount(deletedItems, compare.DestObject.EnableDelete), GetCount(addedItems, compare.DestObject.EnableAdd)));

                                // A new writer is taken from the destination reader and given the
                                // compare and automation before Execute.
                                var writer = compare.DestObject.GetWriter();
                                writer.DataCompare = compare;
                                writer.Automation = automation;
                                // A disabled operation is passed as null rather than as an empty
                                // list.
                                writer.Execute(compare.DestObject.EnableAdd ? addedItems : null, compare.DestObject.EnableUpdate ? changedItems : null, compare.DestObject.EnableDelete ? deletedItems : null, compare.DestObject, SyncStaus);
                            }
                            else
                            {
                                Log.LogEvent(LogSeverity.Information, project.ProjectName, "SynchronizationAgent1Way.Synchronise [No Change]");
                            }
                            // Set only after the writer returns without throwing; the finally
                            // block reports this value to automation.
                            status = true;
                            OperationResult.CompletedSucessfully = true;
                        }
                        catch (Exception ex)
                        {
                            // Automation learns of the failure before the exception goes on to the
                            // caller unchanged.
                            if (automation != null)
                            {
                                automation.Error(new ProjectAutomationException { ExceptionObject = ex });
                            }
                            throw;
                        }
                        finally
                        {
                            if (automation != null)
                            {
                                // A fresh compare result is built for End, and the service
                                // references are cleared afterwards so the automation instance no
                                // longer holds them.
                                automation.End(new ProjectAutomationResult { HasChanges = compare.HasChanges(), CompareResult = new ProjectAutomationCompareResult(compare), Success = status, TotalErrors = Log.ErrorCount });
                                automation.Trace = null;
                                automation.ValueStoreService = null;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Mirror of SyncAtoB with B as the source and A as the destination. B is loaded plainly,
        /// then A is loaded against B's rows, and the compare engine receives the readers in
        /// reversed order so that writes go to A.
        /// </summary>
        private void SyncBtoA(SynchronisationProject project)
        {
            //Check License
            ValidateLicense(project);

            //Startup
            Log.LogEvent(LogSeverity.Information, project.ProjectName, string.Format("SynchronizationAgent1Way.Setup [Mode={0}, FailOnError={1}, Processor={2}, Machine={3}]", project.SyncOption, project.SyncFailOnError, Environment.Is64BitProcess ? "64-Bit" : "32-Bit", Environment.MachineName));
            SyncStaus.FailOnError = project.SyncFailOnError;
            SyncStaus.ContinueProcessing = true;

            bool status = false;

            DataCompareSettings compareSettings = DataCompareSettings.Default;
            compareSettings.IgnoreWhiteSpace = project.IgnoreWhiteSpace;
            compareSettings.IgnoreInvalidXmlChars = project.IgnoreInvalidXmlChars;
            compareSettings.IgnoreCase = project.IgnoreCase;
            compareSettings.EmptyStringAndNullAreEqual = project.EmptyStringAndNullAreEqual;
            compareSettings.DuplicateKeyMode = project.DuplicateKeyMode;

            //Load up from our service
            IDataSourceReader ds_A = project.SourceData;
            IDataSourceReader ds_B = project.DestData;
            ds_A.Side = DataSchemaSide.DataSourceA;
            ds_B.Side = DataSchemaSide.DataSourceB;
            ds_A.Log = Log;
            ds_B.Log = Log;

            DataSchema schema = project.Map;

            //Add Settings Here
            compareSettings.EmptyStringAndNullAreEqual = compareSettings.EmptyStringAndNullAreEqual || schema.EmptyStringAndNullAreEqual;

            //Setup calls if we have them
            ProjectAutomationBase automation = null;
            if (!string.IsNullOrEmpty(project.AutomationSource))
            {
                automation = ProjectAutomationGenerator.AutomationInstance(project.SourceData, project.DestData, project.AutomationSource, SyncStaus.Message);
                if (automation != null)
                {
                    automation.Trace = Trace;
                    automation.ValueStoreService = project.ValueStoreService;
                    automation.Properties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    automation.ProjectName = project.ProjectName;
                    automation.SchemaMap = schema.Copy();
                    foreach (ProjectProperty prop in project.Properties)
                    {
                        automation.Properties.Add(prop.Name, prop.Value);
                    }
                    automation.SetDataSourceA(ds_A);
                    automation.SetDataSourceB(ds_B);
                    automation.Start();
                    schema = automation.GetDataSchema(schema).Copy();
                }
            }

            ds_A.Initialize(schema.Copy(), DataSchemaSide.DataSourceA);
            ds_B.Initialize(schema.Copy(), DataSchemaSide.DataSourceB);

            Log.LogEvent(LogSeverity.Information, project.ProjectName, "SynchronizationAgent1Way.LoadDataSourceB");

            // Unlike the A-to-B path, B is read directly without DataTransform, so calculated
            // columns, lookups and source transforms are not applied to it.
            using (DataTableStore dt_B = ds_B.GetDataTable())
            {
                // A's load may be skipped or narrowed to B's keys; see GetDataSourceADataTable.
                using (DataTableStore dt_A = GetDataSourceADataTable(project, schema, dt_B, ds_A, ds_B))
                {
                    if (dt_A.HasDuplicates)
                    {
                        Log.LogEvent(LogSeverity.Warning, project.ProjectName, string.Format("DatasourceA has {0} Duplicate Key Violations.", dt_A.DuplicateKeys.Count));
                    }

                    if (dt_B.HasDuplicates)
                    {
                        Log.LogEvent(LogSeverity.Warning, project.ProjectName, string.Format("DatasourceB has {0} Duplicate Key Violations.", dt_B.DuplicateKeys.Count));
                    }

                    //Notify Automation
                    if (automation != null)
                    {
                        automation.BeforeCompare(new ProjectAutomationLoadResult { TableA = dt_A, TableB = dt_B, CompareSettings = compareSettings });
                    }

                    // With B passed first, compare.DestObject and its Enable flags refer to A, so
                    // all the add, update and delete selection below targets A.
                    using (DataCompare compare = new DataCompare(ds_B, ds_A)) //Notice the Reverse Order on the Compare Engine.
                    {
                        var compareResult = new ProjectAutomationCompareResult(compare);
                        // Source and target counts follow the direction of the sync, so here the
                        // source is B.
                        OperationResult.SourceRowCount = dt_B.Rows.Count();
                        OperationResult.TargetRowCount = dt_A.Rows.Count();

                        //Perform the comparison.
                        compare.Compare(dt_B, dt_A, schema.Copy(), compareSettings);

                        if (automation != null)
                        {
                            automation.AfterCompare(compareResult);

                            if (compareResult.Cancel == ProjectAutomationResultCancellation.CancelNoError)
                            {
                                return;
                            }
                            if (compareResult.Cancel == ProjectAutomationResultCancellation.CancelThrowError)
                            {
                                throw new ApplicationException("Synchronization Cancelled by Project Automation.");
                            }
                        }

                        try
                        {
                            //Select the values we are actually going to sync.
                            var changedItems = GetList(compare.Changed, compare.DestObject.EnableUpdate);
                            // Added rows are those present only in A, the destination here, so
                            // they are deleted from A.
                            var deletedItems = GetList(compare.Added, compare.DestObject.EnableDelete);
                            var addedItems = GetList(compare.Missing, compare.DestObject.EnableAdd);

                            //Calculate Count for statistics.
                            OperationResult.AddCount = GetCount(addedItems, compare.DestObject.EnableAdd);
                            OperationResult.UpdateCount = GetCount(changedItems, compare.DestObject.EnableUpdate);
                            OperationResult.DeleteCount = GetCount(deletedItems, compare.DestObject.EnableDelete);

                            if (OperationResult.TotalCount > 0)
                            {
                                if (DataCompareChangeSetResults != null)
                                {
                                    DataCompareChangeSetResults?.Invoke(new DataCompareChangeSetOuvviXmlSerializer(compare));
                                }

                                if (automation != null)
                                {
                                    automation.BeforeSynchronisation(compareResult);

                                    if (compareResult.Cancel == ProjectAutomationResultCancellation.CancelNoError)
                                    {
                                        return;
                                    }
                                    if (compareResult.Cancel == ProjectAutomationResultCancellation.CancelThrowError)
                                    {
                                        throw new ApplicationException("Synchronization Cancelled by Project Automation.");
                                    }
                                }

                                Log.LogEvent(LogSeverity.Information, project.ProjectName, string.Format("SynchronizationAgent1Way.Synchronise [Applying Changes] Changed({0}) Added({1}) Missing({2})", GetCount(changedItems, compare.DestObject.EnableUpdate), GetCount(deletedItems, compare.DestObject.EnableDelete), GetCount(addedItems, compare.DestObject.EnableAdd)));
                                var writer = compare.DestObject.GetWriter();
                                writer.DataCompare = compare;
                                writer.Automation = automation;
                                // Same gating as in SyncAtoB: a disabled operation is passed as
                                // null.
                                writer.Execute(compare.DestObject.EnableAdd ? addedItems : null, compare.DestObject.EnableUpdate ? changedItems : null, compare.DestObject.EnableDelete ? deletedItems : null, compare.DestObject, SyncStaus);
                            }
                            else
                            {
                                Log.LogEvent(LogSeverity.Information, project.ProjectName, "SynchronizationAgent1Way.Synchronise [No Change]");
                            }

                            status = true;
                            OperationResult.CompletedSucessfully = true;
                        }
                        catch (Exception ex)
                        {
                            if (automation != null)
                            {
                                automation.Error(new ProjectAutomationException { ExceptionObject = ex });
                            }
                            throw;
                        }
                        finally
                        {
                            if (automation != null)
                            {
                                automation.End(new ProjectAutomationResult { HasChanges = compare.HasChanges(), CompareResult = new ProjectAutomationCompareResult(compare), Success = status, TotalErrors = Log.ErrorCount });
                                automation.Trace = null;
                                automation.ValueStoreService = null;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Two-way sync through a snapshot cache. The cache file holds a table for each side
        /// containing its last-synced state; it is created and filled on the first run. A's and B's
        /// live data are each compared with their own snapshot. A's changes are then written to
        /// live B and to both snapshots, and afterwards B's changes are written to live A and to
        /// both snapshots.
        /// </summary>
        private void SyncAandB(SynchronisationProject project)
        {
            ValidateLicense(project);

            Log.LogEvent(LogSeverity.Information, project.ProjectName, string.Format("SynchronizationAgent2Way.Setup [Mode={0}, FailOnError={1}, Processor={2}, Machine={3}]", project.SyncOption, project.SyncFailOnError, Environment.Is64BitProcess ? "64-Bit" : "32-Bit", Environment.MachineName));
            SyncStaus.FailOnError = project.SyncFailOnError;
            SyncStaus.ContinueProcessing = true;

            bool status = false;

            DataCompareSettings settings = DataCompareSettings.Default;
            settings.IgnoreWhiteSpace = project.IgnoreWhiteSpace;
            settings.IgnoreInvalidXmlChars = project.IgnoreInvalidXmlChars;
            settings.IgnoreCase = project.IgnoreCase;
            settings.EmptyStringAndNullAreEqual = project.EmptyStringAndNullAreEqual;
            settings.DuplicateKeyMode = project.DuplicateKeyMode;

            // The cache file path is derived from the solution location, so an unsaved solution
            // cannot be synced two ways.
            if (string.IsNullOrEmpty(SolutionPath) || string.IsNullOrEmpty(SolutionName))
            {
                throw new ArgumentException("You must save the solution first to execute a 2-Way sync.");
            }

            // For example SolutionPath "Sync" with SolutionName "Orders.dsproj" gives "Sync"
            // combined with "Orders.sdf".
            string cachePath = Path.Combine(SolutionPath, Path.GetFileNameWithoutExtension(SolutionName) + ".sdf");
            // The connection string carries the current culture's LCID, so the cache is opened
            // with the culture of whoever runs the sync.
            string cacheName = string.Format("Data Source='{0}';Persist Security Info=False;Lcid={1}", cachePath, CultureInfo.CurrentCulture.LCID);
            // Checked once, and used both to decide whether to look for the tables and to decide
            // whether to create the database.
            bool cacheExists = File.Exists(cachePath);

            //Create Schemas we will need
            DataSchema schemaSrcA = DataSchemaHelper.ToSchemaB(project.Map);
            // Four schemas are derived from the map here through DataSchemaHelper; each step below
            // takes the one that matches its direction.
            DataSchema schemaSrcB = DataSchemaHelper.ToSchemaA(project.Map);
            DataSchema schemaDstA = project.Map; //When Reversed it becomes applicable (A to B) via the reverse method

            // The reversed map is used when writing B's changes back to live A and to A's side of
            // the cache.
            DataSchema schemaDstB = DataSchemaHelper.ToSchemaReverse(project.Map);

            //Add Settings Here
            settings.EmptyStringAndNullAreEqual = settings.EmptyStringAndNullAreEqual || schemaDstA.EmptyStringAndNullAreEqual;

            //Create our Cache Db and Tables
            string tableNameSrcA = string.Format("{0}_A", Key);
            // Both names come from Key, so different Key values give separate snapshot pairs
            // within the same cache file.
            string tableNameSrcB = string.Format("{0}_B", Key);

            // A missing file always means initialising; an existing file is initialised only if
            // either table is missing.
            bool shouldInitialise = !cacheExists;

            // Does the Tables Exists?
            if (cacheExists)
            {
                // The SqlCe helper is created by name at run time; if it cannot be created, both
                // table checks are skipped and shouldInitialise stays false.
                object existsInstance = GetInstanceOf("Belverel.DataSync.Providers.SqlCe.SqlCeDatabaseHelper, Belverel.DataSync.Providers.SqlCe");
                if (existsInstance != null)
                {
                    Type existsType = existsInstance.GetType();
                    // Single quotes in the table name are doubled before being placed inside the
                    // SQL string literal.
                    int tableExistsResultA = (int)existsType.InvokeMember("ExecuteScalar",
                                                                       BindingFlags.Instance | BindingFlags.Public | BindingFlags.InvokeMethod, null,
                                                                       existsInstance, new object[] { cacheName, string.Format("SELECT COUNT(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='{0}'", tableNameSrcA.Replace("'", "''")) });

                    int tableExistsResultB = (int)existsType.InvokeMember("ExecuteScalar",
                                                                       BindingFlags.Instance | BindingFlags.Public | BindingFlags.InvokeMethod, null,
                                                                       existsInstance, new object[] { cacheName, string.Format("SELECT COUNT(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='{0}'", tableNameSrcB.Replace("'", "''")) });
                    // A missing table on either side rebuilds both tables and refills both
                    // snapshots.
                    shouldInitialise = tableExistsResultA <= 0 || tableExistsResultB <= 0;
                }
            }

            // First-run path. The database is created only if the file is missing, then both table
            // scripts run, then each snapshot is filled by comparing live data against its still
            // empty table and writing every row.
            if (shouldInitialise)
            {
                object databaseHelperInstance = GetInstanceOf("Belverel.DataSync.Providers.SqlCe.SqlCeDatabaseHelper, Belverel.DataSync.Providers.SqlCe");
                if (databaseHelperInstance != null)
                {
                    Type usedType = databaseHelperInstance.GetType();
                    // When the file already exists, only the tables are recreated by the scripts;
                    // the database creation step is skipped.
                    if (!cacheExists)
                    {
                        //Create the Dataabse
                        Log.LogEvent(LogSeverity.Information, project.ProjectName, string.Format("SynchronizationAgent2Way.CreateSnapshotDatabase [FileName='{0}']", cachePath));
                        usedType.InvokeMember("CreateDatabase", BindingFlags.Instance | BindingFlags.Public | BindingFlags.InvokeMethod, null, databaseHelperInstance, new object[] { cacheName });
                    }

                    Log.LogEvent(LogSeverity.Information, project.ProjectName, "SynchronizationAgent2Way.CreateSnapshotTableA");
                    // Snapshot table A is built from schemaSrcA, and the matching snapshot fill
                    // follows two lines below.
                    usedType.InvokeMember("ExecuteNonQuery", BindingFlags.Instance | BindingFlags.Public | BindingFlags.InvokeMethod, null, databaseHelperInstance, new object[] { cacheName, SchemaGenerator.GetTableScript(schemaSrcA, tableNameSrcA) });
                    Log.LogEvent(LogSeverity.Information, project.ProjectName, "SynchronizationAgent2Way.CreateSnapshotTableB");
                    usedType.InvokeMember("ExecuteNonQuery", BindingFlags.Instance | BindingFlags.Public | BindingFlags.InvokeMethod, null, databaseHelperInstance, new object[] { cacheName, SchemaGenerator.GetTableScript(schemaSrcB, tableNameSrcB) });

                    Log.LogEvent(LogSeverity.Information, project.ProjectName, "SynchronizationAgent2Way.FillSnapshotTableA");
                    // Filling runs after both tables exist; if this is skipped, the compares below
                    // would see every live row as new.
                    ExecuteSnapshotA(project, schemaSrcA.Copy(), cachePath, tableNameSrcA, settings);
                    Log.LogEvent(LogSeverity.Information, project.ProjectName, "SynchronizationAgent2Way.FillSnapshotTableB");
                    ExecuteSnapshotB(project, schemaSrcB.Copy(), cachePath, tableNameSrcB, settings);
                }
            }

            //Setup calls if we have them
            ProjectAutomationBase automation = null;
            if (!string.IsNullOrEmpty(project.AutomationSource))
            {
                // In two-way mode automation does not get to replace the schema, and it is told
                // about both sides in their original roles.
                automation = ProjectAutomationGenerator.AutomationInstance(project.SourceData, project.DestData, project.AutomationSource, SyncStaus.Message);
                if (automation != null)
                {
                    automation.Trace = Trace;
                    automation.ValueStoreService = project.ValueStoreService;
                    automation.Properties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    automation.ProjectName = project.ProjectName;
                    // The automation sees the project map as it stands, because schemaDstA is
                    // project.Map.
                    automation.SchemaMap = schemaDstA.Copy();
                    foreach (ProjectProperty prop in project.Properties)
                    {
                        automation.Properties.Add(prop.Name, prop.Value);
                    }
                    automation.SetDataSourceA(project.SourceData);
                    automation.SetDataSourceB(project.DestData);
                    automation.Start();
                }
            }

            Log.LogEvent(LogSeverity.Information, project.ProjectName, "SynchronizationAgent2Way.CompareA");

            //Execute Comparison 1
            using (DataCompareWrapper resultsA = ExecuteCompareToSnapshotA(project, schemaSrcA.Copy(), cachePath, tableNameSrcA, settings))
            {
                // Each BeforeCompare call is made after its compare has already run, and no
                // compare settings are passed with it.
                if (automation != null) { automation.BeforeCompare(new ProjectAutomationLoadResult { TableA = resultsA.DC.TableA, TableB = resultsA.DC.TableB }); }

                Log.LogEvent(LogSeverity.Information, project.ProjectName, "SynchronizationAgent2Way.CompareB");

                //Execute Comparison 2
                using (DataCompareWrapper resultsB = ExecuteCompareToSnapshotB(project, schemaSrcB.Copy(), cachePath, tableNameSrcB, settings))
                {
                    // Automation is notified a second time, this time with B's live table and B's
                    // snapshot.
                    if (automation != null) { automation.BeforeCompare(new ProjectAutomationLoadResult { TableA = resultsB.DC.TableA, TableB = resultsB.DC.TableB }); }

                    try
                    {
                        if (automation != null)
                        {
                            // The A-side results drive the first AfterCompare and
                            // BeforeSynchronisation; a cancel here returns before anything is
                            // written to either side, and finally still calls End.
                            ProjectAutomationCompareResult results = new ProjectAutomationCompareResult(resultsA.DC);
                            automation.AfterCompare(results);
                            automation.BeforeSynchronisation(results);

                            if (results.Cancel == ProjectAutomationResultCancellation.CancelNoError)
                            {
                                return;
                            }
                            if (results.Cancel == ProjectAutomationResultCancellation.CancelThrowError)
                            {
                                throw new ApplicationException("Synchronization Cancelled by Project Automation.");
                            }
                        }

                        // HasResults on the A wrapper gates every write of A's changes, to live B
                        // and to both snapshots.
                        if (resultsA.HasResults)
                        {
                            Log.LogEvent(LogSeverity.Information, project.ProjectName, string.Format("SynchronizationAgent2Way.WriteAChanges-New({0}), Changed({1}), Deleted({2})", resultsA.DC.Missing.Count, resultsA.DC.Changed.Count, resultsA.DC.Added.Count));

                            // MatchAgainst keeps only the changes and deletes whose key exists in
                            // live B, since resultsB.DC.TableA is B's live table; new rows in
                            // Missing are passed on unfiltered.
                            var toUpdateAudited = MatchAgainst(resultsB.DC.TableA, resultsA.DC.Changed);
                            var toDeleteAudited = MatchAgainst(resultsB.DC.TableA, resultsA.DC.Added);

                            // Each kept item gets a callback that finds B's row by key through
                            // KeyIndex and returns its identifier at the given index, so the
                            // writer addresses the right row in B.
                            toUpdateAudited.ForEach(i =>
                            {
                                i.TargetIdentifierCallback = (row, index) =>
                                {
                                    return resultsB.DC.TableA.Rows[resultsB.DC.TableA.KeyIndex[i.Key]].GetIdentifier<object>(index);
                                };
                            });

                            toDeleteAudited.ForEach(i =>
                            {
                                i.TargetIdentifierCallback = (row, index) =>
                                {
                                    return resultsB.DC.TableA.Rows[resultsB.DC.TableA.KeyIndex[i.Key]].GetIdentifier<object>(index);
                                };
                            });

                            //Write Real Data From A -> B
                            IDataSourceWriter writerSrc = project.DestData.GetWriter();
                            // The writer gets A's compare results together with the forward map.
                            writerSrc.DataCompare = resultsA.DC;
                            writerSrc.SchemaMap = schemaDstA.Copy();
                            writerSrc.Automation = automation;
                            // Live B's Enable flags gate each operation, and a disabled operation
                            // is passed as null.
                            writerSrc.Execute(project.DestData.EnableAdd ? resultsA.DC.Missing : null, project.DestData.EnableUpdate ? toUpdateAudited : null, project.DestData.EnableDelete ? toDeleteAudited : null, project.DestData, SyncStaus);

                            //Write the Cache Data from A -> B
                            resultsA.SnapshotWriter.DataCompare = resultsA.DC;
                            // A's snapshot receives all of A's changes with no Enable gating, so
                            // it now matches live A.
                            resultsA.SnapshotWriter.SchemaMap = schemaDstA.Copy();
                            resultsA.SnapshotWriter.Execute(resultsA.DC.Missing, resultsA.DC.Changed, resultsA.DC.Added, resultsA.SnapshotReader, SyncStaus);

                            //Write the Cache Data from A -> B
                            resultsB.SnapshotWriter.DataCompare = resultsB.DC;
                            resultsB.SnapshotWriter.SchemaMap = schemaSrcB.Copy();
                            // B's snapshot gets the same changes as live B, so B's next compare
                            // does not see them as B's own edits.
                            resultsB.SnapshotWriter.Execute(resultsA.DC.Missing, resultsA.DC.Changed, resultsA.DC.Added, resultsB.SnapshotReader, SyncStaus);
                        }

                        // This second automation check covers the B-side results, and it runs only
                        // after A's changes have already been written.
                        if (automation != null)
                        {
                            ProjectAutomationCompareResult results = new ProjectAutomationCompareResult(resultsB.DC);
                            automation.AfterCompare(results);
                            automation.BeforeSynchronisation(results);

                            if (results.Cancel == ProjectAutomationResultCancellation.CancelNoError)
                            {
                                return;
                            }
                            if (results.Cancel == ProjectAutomationResultCancellation.CancelThrowError)
                            {
                                throw new ApplicationException("Synchronization Cancelled by Project Automation.");
                            }
                        }

                        if (resultsB.HasResults)
                        {
                            Log.LogEvent(LogSeverity.Information, project.ProjectName, string.Format("SynchronizationAgent2Way.WriteBChanges-New({0}), Changed({1}), Deleted({2})", resultsB.DC.Missing.Count, resultsB.DC.Changed.Count, resultsB.DC.Added.Count));

                            // These lists are built from the B-to-snapshot compare made before A's
                            // changes were written; they are filtered to keys found in live A.
                            var toUpdateAudited = MatchAgainst(resultsA.DC.TableA, resultsB.DC.Changed);
                            var toDeleteAudited = MatchAgainst(resultsA.DC.TableA, resultsB.DC.Added);

                            toUpdateAudited.ForEach(i =>
                            {
                                i.TargetIdentifierCallback = (row, index) =>
                                {
                                    return resultsA.DC.TableA.Rows[resultsA.DC.TableA.KeyIndex[i.Key]].GetIdentifier<object>(index);
                                };
                            });

                            toDeleteAudited.ForEach(i =>
                            {
                                i.TargetIdentifierCallback = (row, index) =>
                                {
                                    return resultsA.DC.TableA.Rows[resultsA.DC.TableA.KeyIndex[i.Key]].GetIdentifier<object>(index);
                                };
                            });

                            //Write Real Data From B -> A
                            IDataSourceWriter writerSrc = project.SourceData.GetWriter();
                            writerSrc.DataCompare = resultsB.DC;
                            // Writing to A uses the reversed map because the B-side compare ran
                            // with the reversed schema.
                            writerSrc.SchemaMap = schemaDstB.Copy();
                            writerSrc.Automation = automation;
                            writerSrc.Execute(project.SourceData.EnableAdd ? resultsB.DC.Missing : null, project.SourceData.EnableUpdate ? toUpdateAudited : null, project.SourceData.EnableDelete ? toDeleteAudited : null, project.SourceData, SyncStaus);

                            //Write the Cache Data from B -> A
                            resultsB.SnapshotWriter.DataCompare = resultsB.DC;
                            resultsB.SnapshotWriter.SchemaMap = schemaDstB.Copy();
                            // B's snapshot now takes B's own changes.
                            resultsB.SnapshotWriter.Execute(resultsB.DC.Missing, resultsB.DC.Changed, resultsB.DC.Added, resultsB.SnapshotReader, SyncStaus);

                            //Write the Cache Data from A -> B
                            resultsA.SnapshotWriter.DataCompare = resultsA.DC;
                            resultsA.SnapshotWriter.SchemaMap = schemaSrcA.Copy();
                            // A's snapshot takes B's changes with schemaSrcA, so both snapshots
                            // agree with what was written to the live sides.
                            resultsA.SnapshotWriter.Execute(resultsB.DC.Missing, resultsB.DC.Changed, resultsB.DC.Added, resultsA.SnapshotReader, SyncStaus);
                        }

                        // The closing message depends only on HasResults, not on whether any
                        // writer actually wrote rows.
                        if (!resultsA.HasResults && !resultsB.HasResults)
                        {
                            Log.LogEvent(LogSeverity.Information, project.ProjectName, "SynchronizationAgent2Way.Complete-NoChanges");
                        }
                        else
                        {
                            Log.LogEvent(LogSeverity.Information, project.ProjectName, "SynchronizationAgent2Way.Complete");
                        }
                        status = true;
                        OperationResult.CompletedSucessfully = true;
                    }
                    catch (Exception ex)
                    {
                        if (automation != null)
                        {
                            automation.Error(new ProjectAutomationException { ExceptionObject = ex });
                        }
                        throw;
                    }
                    finally
                    {
                        if (automation != null)
                        {
                            // Unlike the one-way End, no compare result is passed; HasChanges is
                            // true if either side had results.
                            automation.End(new ProjectAutomationResult { HasChanges = (resultsA.HasResults || resultsB.HasResults), Success = status, TotalErrors = Log.ErrorCount });
                            automation.Trace = null;
                            automation.ValueStoreService = null;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Compares live A with snapshot table A and returns the open compare, the snapshot reader
        /// and a writer bound to that snapshot. The caller owns the wrapper and disposes it.
        /// </summary>
        private DataCompareWrapper ExecuteCompareToSnapshotA(SynchronisationProject project, DataSchema schemaA, string cacheFileName, string tableName, DataCompareSettings settings)
        {
            DataSchema schemaDst = project.Map;  //A to B

            //Load up Data Source A
            IDataSourceReader ds_A = project.SourceData;
            // Live A is initialised with the forward map, and that same map is used for the
            // compare; the schemaA argument is not read.
            ds_A.Initialize(schemaDst.Copy(), DataSchemaSide.DataSourceA);

            //Load up the Cache from DataSource B
            IDataSourceReader ds_B = (IDataSourceReader)GetInstanceOf("Belverel.DataSync.Providers.SqlCe.SqlCeDataSourceReader, Belverel.DataSync.Providers.SqlCe");
            // The snapshot reader is created by name, pointed at the cache file and the bracketed
            // table name, and then given the schema.
            ds_B.Initialize(new List<Providers.ProviderParameter> { new Providers.ProviderParameter("FileName", cacheFileName), new Providers.ProviderParameter("SourceTable", string.Format("[{0}]", tableName)) });
            ds_B.Initialize(schemaDst.Copy(), DataSchemaSide.DataSourceB);
            // All three operations are enabled on the snapshot reader, so a snapshot writer can
            // take every kind of change.
            ds_B.EnableAdd = ds_B.EnableDelete = ds_B.EnableUpdate = true; //We enable everything here since we need to Add all the rows.

            //Execute our Comparison here.
            DataCompare compare = new DataCompare(ds_A, ds_B);
            // The compare does not dispose of its DataCompare here; the object goes out inside the
            // wrapper.
            compare.Compare(ds_A.GetDataTable(), ds_B.GetDataTable(), schemaDst, settings);

            //Return the Results Wrapper we can use.
            return new DataCompareWrapper { DC = compare, Schema = schemaDst, SnapshotReader = ds_B, SnapshotWriter = compare.DestObject.GetWriter() };
        }

        /// <summary>
        /// Same as ExecuteCompareToSnapshotA, but live B takes the A role of the compare and its
        /// snapshot table the B role, both under the reversed map.
        /// </summary>
        private DataCompareWrapper ExecuteCompareToSnapshotB(SynchronisationProject project, DataSchema schemaB, string cacheFileName, string tableName, DataCompareSettings settings)
        {
            // The reversed map is used because B is the left side of this compare.
            DataSchema schemaDst = DataSchemaHelper.ToSchemaReverse(project.Map);

            //Load up Data Source B
            IDataSourceReader ds_A = project.DestData;
            // Live B's reader is initialised as side A of the compare; its Side property may still
            // say B from an earlier step.
            ds_A.Initialize(schemaDst.Copy(), DataSchemaSide.DataSourceA);  //B to A
            
            //Load up the Cache from DataSource B
            IDataSourceReader ds_B = (IDataSourceReader)GetInstanceOf("Belverel.DataSync.Providers.SqlCe.SqlCeDataSourceReader, Belverel.DataSync.Providers.SqlCe");
            ds_B.Initialize(new List<Providers.ProviderParameter> { new Providers.ProviderParameter("FileName", cacheFileName), new Providers.ProviderParameter("SourceTable", string.Format("[{0}]", tableName)) });
            ds_B.Initialize(schemaDst.Copy(), DataSchemaSide.DataSourceB);
            ds_B.EnableAdd = ds_B.EnableDelete = ds_B.EnableUpdate = true; //We enable everything here since we need to Add all the rows.

            //Execute our Comparison here.
            DataCompare compare = new DataCompare(ds_A, ds_B);
            compare.Compare(ds_A.GetDataTable(), ds_B.GetDataTable(), schemaDst, settings);

            //Return the Results Wrapper we can use.
            return new DataCompareWrapper { DC = compare, Schema = schemaDst, SnapshotReader = ds_B, SnapshotWriter = compare.DestObject.GetWriter() };
        }

        /// <summary>
        /// First-run fill of snapshot A: live A is compared against the snapshot table and every
        /// difference is written into the snapshot, which on a new table means every row as an add.
        /// The schemaA argument is not read.
        /// </summary>
        private void ExecuteSnapshotA(SynchronisationProject project, DataSchema schemaA, string cacheFileName, string tableName, DataCompareSettings settings)
        {
            DataSchema schemaDst = project.Map;

            //Load up Data Source A
            IDataSourceReader ds_A = project.SourceData;
            ds_A.Initialize(schemaDst.Copy(), DataSchemaSide.DataSourceA);

            //Load up the Cache from DataSource B
            IDataSourceReader ds_B = (IDataSourceReader)GetInstanceOf("Belverel.DataSync.Providers.SqlCe.SqlCeDataSourceReader, Belverel.DataSync.Providers.SqlCe");
            ds_B.Initialize(new List<Providers.ProviderParameter> { new Providers.ProviderParameter("FileName", cacheFileName), new Providers.ProviderParameter("SourceTable", string.Format("[{0}]", tableName)) });
            ds_B.Initialize(schemaDst.Copy(), DataSchemaSide.DataSourceB);
            ds_B.EnableAdd = ds_B.EnableDelete = ds_B.EnableUpdate = true; //We enable everything here since we need to Add all the rows.

            //Execute our Comparison here.
            using (DataCompare compare = new DataCompare(ds_A, ds_B))
            {
                // The snapshot reader has all operations enabled, so Missing, Changed and Added
                // are all passed to the writer.
                compare.Compare(ds_A.GetDataTable(), ds_B.GetDataTable(), schemaDst, settings);
                var writer = compare.DestObject.GetWriter();
                writer.DataCompare = compare;
                // The writer targets the snapshot through DestObject, and SyncStaus is shared, so
                // a failure here is handled by the same FailOnError rule as the live writes.
                writer.Execute(compare.DestObject.EnableAdd ? compare.Missing : null, compare.DestObject.EnableUpdate ? compare.Changed : null, compare.DestObject.EnableDelete ? compare.Added : null, compare.DestObject, SyncStaus);
            }
        }

        /// <summary>
        /// First-run fill of snapshot B from live B under the reversed map, in the same way as
        /// ExecuteSnapshotA.
        /// </summary>
        private void ExecuteSnapshotB(SynchronisationProject project, DataSchema schemaB, string cacheFileName, string tableName, DataCompareSettings settings)
        {
            DataSchema schemaDst = DataSchemaHelper.ToSchemaReverse(project.Map);

            //Load up Data Source B
            IDataSourceReader ds_A = project.DestData;
            ds_A.Initialize(schemaDst.Copy(), DataSchemaSide.DataSourceA);  //B to A

            //Load up the Cache from DataSource B
            IDataSourceReader ds_B = (IDataSourceReader)GetInstanceOf("Belverel.DataSync.Providers.SqlCe.SqlCeDataSourceReader, Belverel.DataSync.Providers.SqlCe");
            ds_B.Initialize(new List<Providers.ProviderParameter> { new Providers.ProviderParameter("FileName", cacheFileName), new Providers.ProviderParameter("SourceTable", string.Format("[{0}]", tableName)) });
            ds_B.Initialize(schemaDst.Copy(), DataSchemaSide.DataSourceB);
            ds_B.EnableAdd = ds_B.EnableDelete = ds_B.EnableUpdate = true;

            using (DataCompare compare = new DataCompare(ds_A, ds_B))
            {
                compare.Compare(ds_A.GetDataTable(), ds_B.GetDataTable(), schemaDst, settings);
                var writer = compare.DestObject.GetWriter();
                writer.DataCompare = compare;
                writer.Execute(compare.DestObject.EnableAdd ? compare.Missing : null, compare.DestObject.EnableUpdate ? compare.Changed : null, compare.DestObject.EnableDelete ? compare.Added : null, compare.DestObject, SyncStaus);
            }
        }

        #endregion

        #region Private helper functions

        /// <summary>
        /// Returns a count of the results
        /// </summary>
        /// <param name="items">DataCompareItem result</param>
        /// <param name="enable">Bool to signal if the count should be ignored or not.</param>
        /// <returns>count</returns>
        private static int GetCount(IList<DataCompareItem> items, bool enable)
        {
            // A disabled operation counts as zero regardless of how many items were found.
            if (!enable)
            {
                return 0;
            }
            return items.Count;
        }

        /// <summary>
        /// Returns a list of sync enabled results from a complete list of compare results.
        /// </summary>
        /// <param name="items">DataCompareItem result</param>
        /// <param name="enable">Bool to signal if the count should be ignored or not.</param>
        /// <returns>List<DataCompareItem></returns>
        private static List<DataCompareItem> GetList(IList<DataCompareItem> items, bool enable)
        {
            // A disabled operation yields an empty list, never null.
            var enabledItems = new List<DataCompareItem>();
            if (!enable)
            {
                return enabledItems;
            }

            // Only items whose Sync flag is set survive; for example 3 changed rows with one
            // unflagged give a list of 2.
            foreach (var item in items)
            {
                if (item.Sync)
                {
                    enabledItems.Add(item);
                }
            }

            return enabledItems;
        }

        /// <summary>
        /// Keeps the items whose key appears among the store's row keys. Each row key contributes
        /// the first item with an equal key, so the output follows the store's row order. Items
        /// whose key is not in the store are dropped.
        /// </summary>
        private static List<DataCompareItem> MatchAgainst(DataTableStore store, List<DataCompareItem> items)
        {
            var returnList = new List<DataCompareItem>();
            // An empty items list returns an empty list without walking the store.
            if (items.Count > 0)
            {
                // Keys come from store.GetKey for each row, and each is compared with Equals
                // against every item key.
                foreach (var rowKey in store.Rows.Select(store.GetKey))
                {
                    // The break stops at the first match, so items that share a key produce a
                    // single entry per row.
                    foreach (var item in items.Where(dataCompareItem => dataCompareItem.Key.Equals(rowKey)))
                    {
                        returnList.Add(item);
                        break;
                    }
                }
            }
            return returnList;
        }

        /// <summary>
        /// Returns an instance of a type.
        /// </summary>
        /// <param name="typeName">Pass in a string like 'Belverel.DataSync.Providers.SqlCe.SqlCeDataSourceReader, Belverel.DataSync.Providers.SqlCe'</param>
        /// <returns></returns>
        private static object GetInstanceOf(string typeName)
        {
            // The string must split into exactly two comma-separated parts: the type, then the
            // assembly. A name with more commas, such as one with a version, returns null.
            string[] typeProperties = typeName.Split(',');
            if (typeProperties.Length == 2)
            {
                // The assembly part is passed as it was split, still with the space that follows
                // the comma.
                ObjectHandle handle = Activator.CreateInstance(typeProperties[1], typeProperties[0]);
                return handle.Unwrap();
            }
            return null;
        }

        /// <summary>
        /// Wraps reader.GetDataTable so that a store already allocated for the result is disposed
        /// if the read throws; on success the caller owns what the reader returns.
        /// </summary>
        private DataTableStore GetDataTable(IDataSourceReader reader, DataTableStore store)
        {
            try
            {
                return reader.GetDataTable(store);
            }
            catch
            {
                // The store may be null, so it is only disposed when present, and the original
                // exception is rethrown unchanged.
                if (store != null)
                {
                    store.Dispose();
                }
                throw;
            }
        }

        /// <summary>
        /// Same as the overload above but passes a key set, which the incremental loads use to read
        /// only matching rows.
        /// </summary>
        private DataTableStore GetDataTable(IDataSourceReader reader, DataTableStore store, DataTableKeySet keyset)
        {
            try
            {
                return reader.GetDataTable(store, keyset);
            }
            catch
            {
                if (store != null)
                {
                    store.Dispose();
                }
                throw;
            }
        }

        /// <summary>
        /// Chooses how to load B for an A-to-B run. With A empty and deletes disabled on B, nothing
        /// could change, so an empty table built from the schema is returned. For an incremental
        /// run on a reader that supports it, only B rows matching A's keys are read. Otherwise B is
        /// loaded in full through DataTransform.
        /// </summary>
        private DataTableStore GetDataSourceBDataTable(SynchronisationProject project, DataSchema schema, DataTableStore dt_A, IDataSourceReader ds_A, IDataSourceReader ds_B)
        {
            //1. Short circuit if we have no source data and we don't allow deletes (we cannot do anything
            if (dt_A.Rows.Count == 0 && !ds_B.EnableDelete)
            {
                Log.LogEvent(LogSeverity.Information, project.ProjectName, "SynchronizationAgent1Way.LoadDataSourceB.NoRecords");
                // The returned table is empty, so the compare finds no differences and no writes
                // happen.
                return schema.GetDataTable(ds_A.Side == DataSchemaSide.DataSourceA);
            }

            //Incremental and non-incremental are combined here. Incremental data sources should return a sparse datatable if the 
            //set is empty, if there are no rows to filter we should just ignore the DataTableKeySet.
            if (project.SyncOption == SynchronisationOption.SyncAtoBIncremental && ds_B.SupportsIncrementalReconciliation)
            {
                Log.LogEvent(LogSeverity.Information, project.ProjectName, "SynchronizationAgent1Way.LoadDataSourceB.Incremental");
                // The empty store from the schema is filled by the reader and is disposed by
                // GetDataTable if the read fails.
                return GetDataTable(ds_B, schema.GetDataTable(ds_A.Side == DataSchemaSide.DataSourceA), dt_A.AsKeySet(schema));
            }

            Log.LogEvent(LogSeverity.Information, project.ProjectName, "SynchronizationAgent1Way.LoadDataSourceB");
            // The full load swaps the reader arguments so that B is the one transformed, and it
            // passes null for calculated columns, lookups and the source transform.
            return DataTransform.Transform(project.Properties, null, schema, null, null, ds_B, ds_A, null, Trace, project.ValueStoreService);
        }

        /// <summary>
        /// Mirror of GetDataSourceBDataTable for B-to-A runs: it is driven by B's rows and by A's
        /// EnableDelete and incremental support. The full load reads A directly, with no transform.
        /// </summary>
        private DataTableStore GetDataSourceADataTable(SynchronisationProject project, DataSchema schema, DataTableStore dt_B, IDataSourceReader ds_A, IDataSourceReader ds_B)
        {
            //1. Short circuit if we have no source data and we don't allow deletes (we cannot do anything
            if (dt_B.Rows.Count == 0 && !ds_A.EnableDelete)
            {
                Log.LogEvent(LogSeverity.Information, project.ProjectName, "SynchronizationAgent1Way.LoadDataSourceA.NoRecords");
                // Nothing can be added with B empty, and deletes are off on A, so an empty table
                // is enough.
                return schema.GetDataTable(ds_A.Side == DataSchemaSide.DataSourceA);
            }

            if (project.SyncOption == SynchronisationOption.SyncBtoAIncremental && ds_A.SupportsIncrementalReconciliation)
            {
                Log.LogEvent(LogSeverity.Information, project.ProjectName, "SynchronizationAgent1Way.LoadDataSourceA.Incremental");
                // Only A rows whose keys appear in B's loaded rows are read.
                return GetDataTable(ds_A, schema.GetDataTable(ds_A.Side == DataSchemaSide.DataSourceA), dt_B.AsKeySet(schema));
            }

            Log.LogEvent(LogSeverity.Information, project.ProjectName, "SynchronizationAgent1Way.LoadDataSourceA");
            // A plain read of A, with no DataTransform step.
            return ds_A.GetDataTable();
        }
        #endregion
    }
}
