/*
 * Runs a one-way synchronisation of a project from data source A to data source B. Execute fills
 * in a default log, trace and status where the caller left them unset, resets OperationResult and
 * picks a branch from the project's sync option. Only the two A-to-B options do any work; the
 * B-to-A and A-and-B options throw NotSupportedException. SyncAtoB sets up both readers and may
 * build a runtime automation object whose hooks run around loading, comparing and writing. It
 * loads A through a transform, loads B fully, by A's keys or as an empty table, compares the two,
 * and passes the selected add, update and delete lists to the destination writer. The license
 * check runs just before that writer, and the counts stored in OperationResult along the way are
 * what callers read afterwards.
 */
using Belverel.DataSync.Engine;
using Belverel.DataSync.Interfaces;
using Belverel.Licensing;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Belverel.DataSync
{ 
    /// <summary>
    /// Synchronisation Task handles the operation of synchronising
    /// the data sources, including calling all the relevant Automation
    /// hooks
    /// </summary>
    public class SynchronisationOperation 
    {
        /// <summary>
        /// Supply a custom Log Handler
        /// </summary>
        public IDataSourceLog Log { get; set; }

        /// <summary>
        /// Generates Status/Progress Updates
        /// </summary>
        public IDataSynchronizationStatus SyncStaus { get; set; }

        /// <summary>
        /// Trace on the Operation
        /// </summary>
        public ITraceWriter Trace { get; set; }

        /// <summary>
        /// If known the path to the solution on Disk
        /// </summary>
        public string SolutionPath { get; set; }

        /// <summary>
        /// The Name of the solution, if known.
        /// </summary>
        public string SolutionName { get; set; }

        /// <summary>
        /// An key for this sync usually used when file is opened via url.
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// This Action is fired when the DataCompare Change Set Result
        /// is available.
        /// </summary>
        public Action<DataCompareChangeSetOuvviXmlSerializer> DataCompareChangeSetResults { get; set; }

        /// <summary>
        /// Operation Result information.
        /// </summary>
        public SynchronisationOperationResult OperationResult { get; private set; }

        /// <summary>
        /// Opens the project file through SynchronisationProject.Open and runs it with the overload
        /// below.
        /// </summary>
        public void Execute(string projectFileName)
        {
            Execute(SynchronisationProject.Open(projectFileName));
        }

        /// <summary>
        /// Execute the Synchronisation Project
        /// </summary>
        /// <param name="project">The Synchronisation Project to Run</param>
        public void Execute(SynchronisationProject project)
        {
            // Rejects a null project before anything is defaulted, so in that case OperationResult
            // keeps whatever value an earlier run left in it.
            if (project == null)
            {
                throw new ArgumentException("Project cannot be NULL");
            }

            // Defaults are created only for properties the caller left null. Log must come first
            // because the trace writer and the status object are both built around that same log,
            // so every message ends up in one place and in one ErrorCount.
            Log ??= new SynchronisationOperationLog();
            Trace ??= new SynchronisationTraceWriter(Log);
            SyncStaus ??= new SynchronisationOperationStatus { Log = Log };
            // A new result object on each call, so counts from an earlier run of this same
            // instance are not carried over.
            OperationResult = new SynchronisationOperationResult();

            // An option value not matched by any branch falls through with no work and no error,
            // leaving OperationResult at its defaults with CompletedSucessfully false.
            if (project.SyncOption == SynchronisationOption.SyncAtoB || project.SyncOption == SynchronisationOption.SyncAtoBIncremental)
            {
                SyncAtoB(project);
            }
            else if (project.SyncOption == SynchronisationOption.SyncBtoA || project.SyncOption == SynchronisationOption.SyncBtoAIncremental)
            {
                throw new NotSupportedException("SyncMode BtoA is no longer Supported. Please update your project to Synchronise from A to B.");
            }
            else if (project.SyncOption == SynchronisationOption.SyncAandB)
            {
                throw new NotSupportedException("SyncMode AandB is no longer Supported.");
            }
        }

        /// <summary>
        /// Ensures process is an approved tool, this is a soft lock, it does not
        /// stop anything if you really wanted to get around the license, you would
        /// need a clever script.
        /// </summary>
        private void ValidateLicense(SynchronisationProject project, DataCompare dataCompare)
        {
            // Walks the call stack from the outermost frame inward and stops before frame 0, which
            // is this method itself. If any frame's assembly matches the name and key token in the
            // string below, the method returns without consulting the license at all.
            StackTrace stackTrace = new StackTrace();

            for (var loop = stackTrace.FrameCount - 1; loop > 0; loop--) 
            {
                var frame = stackTrace.GetFrame(loop);
                if (frame == null) 
                    continue;

                var assembly = frame.GetMethod().Module.Assembly;
                // The key is the assembly's simple name plus its public key token as formatted by
                // ToArrayString, and it is compared case-insensitively.
                string frameName = $"{assembly.GetName().Name}, {assembly.GetName().GetPublicKeyToken().ToArrayString()}";
                if (frameName.Equals("Belverel.Console.Services, 2581639F0776B103", StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }
            }

            // When no license is returned, the method returns without throwing.
            var license = MyLicenseProvider.GetLicense();
            if (license != null)
            {
                // The checks run in a fixed order: developer license outside an interactive
                // session, then evaluation limits measured against the compare result, then the
                // install period. The first that fails throws ApplicationException. Because this
                // method is called inside SyncAtoB's inner try, the automation Error hook sees
                // that exception and End reports Success false.
                if (license.IsDeveloper && DataSyncSession.IsInteractive == false)
                {
                    throw new ApplicationException($"Synchronisation Terminated - [{license.Title}] License can only be run interactively!");
                }

                if (license.DoesExceedLicenseLimits(project.SyncOption, dataCompare))
                {
                    throw new ApplicationException("Synchronisation Terminated - Evaluation License Limits Exceeded!");
                }

                if (license.DoesExceedLicenseInstallPeriod())
                {
                    throw new ApplicationException("Synchronisation Terminated - Evaluation License Period Ended!");
                }

                // Just write that Maintenance has expired, but don't Halt.
                if (license.MaintenanceExpired)
                {
                    // An expired maintenance period is only logged as a warning, and
                    // synchronisation carries on.
                    this.Log.LogEvent(LogSeverity.Warning, null, $"Support and Maintenance Expired on {license.MaintenanceExpires:yyyy-MM-dd}");
                }
            }
        }

        /// <summary>
        /// Synchronises the Data from Data Source A to Data Source B.
        /// </summary>
        /// <param name="project">Project file to Execute</param>
        private void SyncAtoB(SynchronisationProject project)
        {
            // Logs the mode, fail-on-error flag, processor architecture and machine name at Debug
            // level before any work starts.
            Log.LogEvent(LogSeverity.Debug, project.ProjectName, $"SynchronizationAgent1Way.Setup [Mode={project.SyncOption}, FailOnError={project.SyncFailOnError}, Processor={SystemArchitecture.GetSystemArchitecture()}, Machine={Environment.MachineName}]");

            // The status object goes to the writer later, so it takes the project's FailOnError.
            // ContinueProcessing is reset to true so that a status left false by an earlier
            // cancellation does not stop this run.
            SyncStaus.FailOnError = project.SyncFailOnError;
            SyncStaus.ContinueProcessing = true;
            // Stays false unless writing finishes without an exception, and is reported to the
            // automation End hook as Success.
            bool succeeded = false;

            // Create the comparison settings.
            var compareOptions = DataCompareSettings.Default;
            compareOptions.IgnoreWhiteSpace = project.IgnoreWhiteSpace;
            compareOptions.IgnoreInvalidXmlChars = project.IgnoreInvalidXmlChars;
            compareOptions.IgnoreCase = project.IgnoreCase;
            compareOptions.EmptyStringAndNullAreEqual = project.EmptyStringAndNullAreEqual;
            compareOptions.DuplicateKeyMode = project.DuplicateKeyMode;

            // Get Source/Destination Datasource
            IDataSourceReader sourceData = project.SourceData;
            IDataSourceReader destData = project.DestData;

            // Each reader is told its side and shares the operation's log before it is
            // initialised.
            sourceData.Side = DataSchemaSide.A;
            destData.Side = DataSchemaSide.B;

            sourceData.Log = Log;
            destData.Log = Log;

            DataSchema schemaMap = project.Map;
            // The result is true if either the project or the schema map asks for it. For example,
            // project false and map true gives true.
            compareOptions.EmptyStringAndNullAreEqual |= schemaMap.EmptyStringAndNullAreEqual;

            // Create Runtime Automation Source
            ProjectAutomationBase projectAutomation = null;

            // Automation is built only when the project carries automation source text. If the
            // generator returns null, projectAutomation stays null and every later hook call is
            // skipped through the null-conditional calls.
            if (!string.IsNullOrEmpty(project.AutomationSource))
            {
                projectAutomation = ProjectAutomationGenerator.AutomationInstance(project.SourceData, project.DestData, project.AutomationSource, SyncStaus.Message);
                if (projectAutomation != null)
                {
                    projectAutomation.Trace = Trace;
                    projectAutomation.ValueStoreService = project.ValueStoreService;
                    // The property dictionary ignores case, so two project properties whose names
                    // differ only in case make Add throw ArgumentException.
                    projectAutomation.Properties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    projectAutomation.ProjectName = project.ProjectName;
                    // The automation gets its own Copy() of the map rather than schemaMap itself.
                    projectAutomation.SchemaMap = schemaMap.Copy();
                    // The mode is converted by enum member name, and the automation keeps its
                    // current SyncMode when no member of that name exists.
                    projectAutomation.SyncMode = SynchronisationOptionEnumConverter.SyncModeFromSynchronisationOption(project.SyncOption, projectAutomation.SyncMode);

                    foreach (var projectProperty in project.Properties)
                    {
                        projectAutomation.Properties.Add(projectProperty.Name, projectProperty.Value);
                    }

                    projectAutomation.SetDataSourceA(sourceData);
                    projectAutomation.SetDataSourceB(destData);
                    
                    // Start runs only after the properties, map and both data sources have been
                    // assigned, so it can read all of them.
                    projectAutomation.Start();

                    // always do this regardless.
                    schemaMap = projectAutomation.GetDataSchema(schemaMap).Copy();
                    project.SyncOption = SynchronisationOptionEnumConverter.SynchronisationOptionFromSyncMode(projectAutomation.SyncMode, project.SyncOption);
                }    
            }

            // Each reader is initialised with its own Copy of the final map, so this has to happen
            // after the automation step above.
            sourceData.Initialize(schemaMap.Copy(), DataSchemaSide.A);
            destData.Initialize(schemaMap.Copy(), DataSchemaSide.B);

            Log.LogEvent(LogSeverity.Debug, project.ProjectName, "SynchronizationAgent1Way.LoadDataSourceA");

            // A is loaded through the transform with the project's calculated columns, lookups and
            // source transform code. ContinueLoad lets the loader stop as soon as
            // SyncStaus.ContinueProcessing turns false.
            var ds_A = DataTransform.Transform(new DataTransform.TransformOptions()
            {
                Properties = project.Properties,
                SourceSchema = null,
                TargetSchema = schemaMap,
                CalculatedColumns = project.CalculatedColumns,
                Lookups = project.Lookups,
                ReaderA = sourceData,
                ReaderB = destData,
                TransformCode = project.SourceTransform,
                Trace = this.Trace,
                RowCountUpdate = null,
                ContinueLoad = (i) => { return SyncStaus.ContinueProcessing; },
                Runtime = true,
                ValueStoreService = project.ValueStoreService
            }, DataSchemaSide.A);

            // The outer finally disposes ds_A on every path after loading, including the early
            // returns and any exception below.
            try
            {
                // A cancellation while A was loading ends the run with an error log entry but no
                // exception, and CompletedSucessfully stays false.
                if (SyncStaus.ContinueProcessing == false)
                {
                    Log.LogEvent(LogSeverity.Error, project.ProjectName, "SynchronizationAgent1Way.LoadDataSourceA.Cancelled");
                    return;
                }

                // The B table is disposed by the using block; ds_A is disposed by the outer
                // finally.
                using (var ds_B = this.GetDataSourceBDataTable(project, schemaMap, ds_A, sourceData, destData))
                {
                    if (SyncStaus.ContinueProcessing == false)
                    {
                        Log.LogEvent(LogSeverity.Error, project.ProjectName, "SynchronizationAgent1Way.LoadDataSourceB.Cancelled");
                        return;
                    }

                    // Duplicate keys on either side are only reported as warnings, and processing
                    // continues.
                    if (ds_A.HasDuplicates)
                    {
                        Log.LogEvent(LogSeverity.Warning, project.ProjectName, $"DatasourceA has {ds_A.DuplicateKeys.Count} Duplicate Key Violations.");
                    }

                    if (ds_B.HasDuplicates)
                    {
                        Log.LogEvent(LogSeverity.Warning, project.ProjectName, $"DatasourceB has {ds_B.DuplicateKeys.Count} Duplicate Key Violations.");
                    }

                    // Runtime automation BeforeCompare hook.
                    projectAutomation?.BeforeCompare(new ProjectAutomationLoadResult
                    {
                        TableA = ds_A,
                        TableB = ds_B,
                        CompareSettings = compareOptions
                    });

                    // Row counts are recorded before Compare runs. compareResult wraps dataCompare
                    // so that AfterCompare can inspect the outcome and set Cancel.
                    using (var dataCompare = new DataCompare(sourceData, destData))
                    {
                        var compareResult = new ProjectAutomationCompareResult(dataCompare);
                        OperationResult.SourceRowCount = ds_A.Rows.Count();
                        OperationResult.TargetRowCount = ds_B.Rows.Count();

                        dataCompare.Compare(ds_A, ds_B, schemaMap.Copy(), compareOptions);

                        // Runtime automation AfterCompare hook, we have dataCompare object here now.
                        projectAutomation?.AfterCompare(compareResult);

                        // This check sits outside the inner try. Error returns quietly, with End
                        // never called and CompletedSucessfully false. CancelWithError throws, and
                        // neither the Error hook nor the End hook sees that exception.
                        if (compareResult.Cancel == ProjectAutomationResultCancellation.Error)
                        {
                            return;
                        }
                        else if (compareResult.Cancel == ProjectAutomationResultCancellation.CancelWithError)
                        {
                            throw new ApplicationException("Synchronization Cancelled by Project Automation.");
                        }

                        try
                        {
                            // Each list holds only the items marked Sync and is empty when the
                            // destination disables that operation. Missing feeds adds, Changed
                            // feeds updates and Added feeds deletes.
                            var changed = GetList(dataCompare.Changed, dataCompare.DestObject.EnableUpdate);
                            var added = GetList(dataCompare.Added, dataCompare.DestObject.EnableDelete);
                            var missing = GetList(dataCompare.Missing, dataCompare.DestObject.EnableAdd);

                            // For example, three Sync-marked missing rows with EnableAdd false
                            // give AddCount 0, so they add nothing to TotalCount.
                            OperationResult.AddCount = GetCount(missing, dataCompare.DestObject.EnableAdd);
                            OperationResult.UpdateCount = GetCount(changed, dataCompare.DestObject.EnableUpdate);
                            OperationResult.DeleteCount = GetCount(added, dataCompare.DestObject.EnableDelete);

                            // Dependent on Synchronisation option nothing to update
                            if (OperationResult.TotalCount > 0)
                            {
                                // The change-set callback fires only when there is at least one
                                // change to apply.
                                DataCompareChangeSetResults?.Invoke(new DataCompareChangeSetOuvviXmlSerializer(dataCompare));

                                // Before Synchronisation Automation Hook
                                projectAutomation?.BeforeSynchronisation(compareResult);
                                // Here the same cancellation values are handled inside the inner
                                // try. An Error return still runs the finally, so End is called
                                // with Success false. CancelWithError throws through the catch, so
                                // the Error hook runs and then End.
                                if (compareResult.Cancel == ProjectAutomationResultCancellation.Error)
                                {
                                    return;
                                }
                                else if (compareResult.Cancel == ProjectAutomationResultCancellation.CancelWithError)
                                {
                                    throw new ApplicationException("Synchronization Cancelled by Project Automation.");
                                }

                                Log.LogEvent(LogSeverity.Debug, project.ProjectName, $"SynchronizationAgent1Way.Synchronise [Applying Changes] Changed({GetCount(changed, dataCompare.DestObject.EnableUpdate)}) Added({GetCount(added, dataCompare.DestObject.EnableDelete)}) Missing({GetCount(missing, dataCompare.DestObject.EnableAdd)})");

                                // The writer is given the compare result and the automation so it
                                // can use both while applying changes.
                                var writer = dataCompare.DestObject.GetWriter();
                                writer.DataCompare = dataCompare;
                                writer.Automation = projectAutomation;

                                // The license is checked after every pre-write hook and
                                // immediately before the writer runs, so a failed check leaves the
                                // destination untouched.
                                ValidateLicense(project, dataCompare);

                                // A disabled operation is passed as null rather than as an empty
                                // list.
                                writer.Execute(
                                    dataCompare.DestObject.EnableAdd ? missing : null, 
                                    dataCompare.DestObject.EnableUpdate ? changed : null, 
                                    dataCompare.DestObject.EnableDelete ? added : null, 
                                    dataCompare.DestObject, 
                                    SyncStaus);
                            }
                            else
                            {
                                // A run with nothing to change still counts as successful.
                                Log.LogEvent(LogSeverity.Debug, project.ProjectName, "SynchronizationAgent1Way.Synchronise [No Change]");
                            }

                            succeeded = true;
                            OperationResult.CompletedSucessfully = true;
                        }
                        catch (Exception ex) 
                        {
                            // The exception goes to the automation's Error hook and is then
                            // rethrown unchanged.
                            projectAutomation?.Error(new ProjectAutomationException () { ExceptionObject = ex});
                            throw;
                        }
                        finally
                        {
                            if (projectAutomation != null)
                            {
                                // End gets a fresh compare result, the success flag and the log's
                                // ErrorCount. Afterwards the Trace and ValueStoreService
                                // references on the automation are cleared.
                                projectAutomation.End(new ProjectAutomationResult()
                                {
                                    HasChanges = dataCompare.HasChanges(),
                                    CompareResult = new ProjectAutomationCompareResult(dataCompare),
                                    Success = succeeded,
                                    TotalErrors = Log.ErrorCount
                                });
                                projectAutomation.Trace = null;
                                projectAutomation.ValueStoreService = null;
                            }
                        }
                    }
                }
            }
            finally
            {
                ds_A?.Dispose();
            }
        }

        /// <summary>
        /// Reports the list size only when the operation is enabled. For example, 5 items with
        /// enable true gives 5, and with enable false gives 0.
        /// </summary>
        private static int GetCount(List<DataCompareItem> items, bool enable)
        {
            return enable ? items.Count : 0;
        }

        private static List<DataCompareItem> GetList(List<DataCompareItem> items, bool enable)
        {
            var list = new List<DataCompareItem>();

            // A disabled operation yields an empty list, no matter what the items are.
            if (enable == false)
            {
                return list;
            }

            foreach (var compareItem in items)
            {
                if (compareItem.Sync)
                {
                    list.Add(compareItem);
                }
            }

            // When every item is marked Sync, the caller gets the same list object dataCompare
            // holds. Otherwise it gets a new list of only the Sync items, so 4 items with one
            // unmarked give a new list of 3.
            return items.Any(p => p.Sync == false) ? new List<DataCompareItem>(items.Where(p => p.Sync)) : items;
        }   

        /// <summary>
        /// If the reader throws, the store it was given is disposed before the exception is
        /// rethrown, because the caller never receives it and cannot dispose it.
        /// </summary>
        private DataTableStore GetDataTable(IDataSourceReader reader, DataTableStore store, DataTableKeySet keyset)
        {
            try
            {
                return reader.GetDataTable(store, keyset);
            }
            catch
            {
                store?.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Decides how B is loaded: an empty table, only the keys found in A, or a full transform
        /// load.
        /// </summary>
        private DataTableStore GetDataSourceBDataTable(SynchronisationProject project, DataSchema schema, DataTableStore dt_A, IDataSourceReader ds_A, IDataSourceReader ds_B)
        {
            // If A is empty and the destination doesn't allow delete, skip querying B.
            if (dt_A.Rows.Count == 0 && !ds_B.EnableDelete)
            {
                Log.LogEvent(LogSeverity.Debug, project.ProjectName, "SynchronizationAgent1Way.LoadDataSourceB.NoRecords");
                // Returns an empty table built from the schema. SyncAtoB set ds_A.Side to A, so
                // the flag passed here is true.
                return schema.GetDataTable(ds_A.Side == DataSchemaSide.A);
            }

            // Read the Destination Data Source Table
            if (project.SyncOption == SynchronisationOption.SyncAtoBIncremental && ds_B.SupportsIncrementalReconciliation)
            {
                // An incremental read needs both the incremental option, which automation may have
                // set, and reader support. B is then read only for the keys present in A's table;
                // otherwise the code falls through to the full load.
                Log.LogEvent(LogSeverity.Debug, project.ProjectName, "SynchronizationAgent1Way.LoadDataSourceB.Incremental");
                return GetDataTable(ds_B, schema.GetDataTable(ds_A.Side == DataSchemaSide.A), dt_A.AsKeySet(schema));
            }

            Log.LogEvent(LogSeverity.Debug, project.ProjectName, "SynchronizationAgent1Way.LoadDataSourceB");
            // A full load of B uses the transform on side B, with no calculated columns, lookups
            // or transform code, since those are applied only to A.
            return DataTransform.Transform(new DataTransform.TransformOptions()
            {
                Properties = project.Properties,
                SourceSchema = null,
                TargetSchema = schema,
                CalculatedColumns = null,
                Lookups = null,
                ReaderA = ds_A,
                ReaderB = ds_B,
                TransformCode = null,
                Trace = this.Trace,
                RowCountUpdate = null,
                ContinueLoad = (i) => { return SyncStaus.ContinueProcessing; },
                Runtime = true,
                ValueStoreService = project.ValueStoreService
            }, DataSchemaSide.B);
        }
    }
}
