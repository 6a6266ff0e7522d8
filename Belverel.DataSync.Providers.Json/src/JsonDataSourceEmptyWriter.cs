/*
 * Runs a sync pass against a JSON datasource without writing anything. Each add, update and delete
 * item only passes through the automation before- and after-hooks, has its sync status cleared and
 * is counted in progress. Execute uses the JsonDatasourceReader only as a gate and then runs adds,
 * updates and deletes in that order while the status allows processing. Errors are logged or
 * rethrown depending on the status's FailOnError flag.
 */
using System;
using System.Collections.Generic;
using Belverel.DataSync.Engine;
using Belverel.DataSync.Interfaces;

namespace Belverel.DataSync.Providers.Json
{
    public class JsonDataSourceEmptyWriter : DataWriterProviderBase
    {
        private JsonDatasourceReader DataSourceReader { get; set; }

        public override void AddItems(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {
            // A null or empty list returns immediately with no progress reported.
            if (items != null && items.Count > 0)
            {

                var totalItems = 0;

                foreach (var item in items)
                {
                    // Checked before each item, so remaining items are neither counted nor
                    // reported once processing stops.
                    if (!status.ContinueProcessing)
                        return;

                    try
                    {
                        var invariant = new DataCompareItemInvariant(item);

                        // Adds have no target identity here, so both hooks receive null.
                        Automation?.BeforeAddItem(this, invariant, null);

                        if (invariant.Sync)
                        {
                            // Called only for items whose Sync flag is set; nothing is sent
                            // anywhere between the two hooks.
                            Automation?.AfterAddItem(this, invariant, null);
                        }

                        // Cleared even for items with Sync unset; skipped only when an earlier
                        // step throws.
                        ClearSyncStatus(item);
                    }
                    catch (SystemException e)
                    {
                        // Only SystemException-derived errors are handled here; other exceptions
                        // leave the loop after progress is reported.
                        HandleError(status, e);
                    }
                    finally
                    {

                        totalItems = totalItems + 1;

                        status.Progress(items.Count, totalItems);
                    }
                }
            }
        }

        public override void UpdateItems(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {
            if (items != null && items.Count > 0)
            {
                var totalItems = 0;

                foreach (var item in items)
                {
                    if (!status.ContinueProcessing)
                        return;

                    try
                    {
                        var invariant = new DataCompareItemInvariant(item);
                        // Identity comes from the item's target identifier and is passed unchanged
                        // to both hooks.
                        var invariantIdentity = invariant.GetTargetIdentifier<object>();

                        Automation?.BeforeUpdateItem(this, invariant, invariantIdentity);

                        if (invariant.Sync)
                        {
                            Automation?.AfterUpdateItem(this, invariant, invariantIdentity);
                        }

                        ClearSyncStatus(item);
                    }
                    catch (SystemException e)
                    {
                        HandleError(status, e);
                    }
                    finally
                    {

                        totalItems = totalItems + 1;

                        // Counts every attempted item including failures, e.g. Progress(2,1) then
                        // Progress(2,2) for two items.
                        status.Progress(items.Count, totalItems);
                    }
                }
            }
        }

        public override void DeleteItems(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {
            if (items != null && items.Count > 0)
            {

                var totalItems = 0;

                foreach (var item in items)
                {
                    if (!status.ContinueProcessing)
                        return;

                    try
                    {
                        var invariant = new DataCompareItemInvariant(item);

                        // Deletes pass the target identifier to both hooks, as updates do.
                        var invariantIdentity = invariant.GetTargetIdentifier<object>();

                        Automation?.BeforeDeleteItem(this, invariant, invariantIdentity);

                        if (invariant.Sync)
                        {
                            Automation?.AfterDeleteItem(this, invariant, invariantIdentity);
                        }

                        ClearSyncStatus(item);
                    }
                    catch (SystemException e)
                    {
                        HandleError(status, e);
                    }
                    finally
                    {

                        totalItems = totalItems + 1;

                        status.Progress(items.Count, totalItems);
                    }
                }
            }
        }

        public override void Execute(List<DataCompareItem> addItems, List<DataCompareItem> updateItems, List<DataCompareItem> deleteItems, IDataSourceReader reader, IDataSynchronizationStatus status)
        {
            // Any other reader type makes the call do nothing; the stored reader is not otherwise
            // used.
            DataSourceReader = reader as JsonDatasourceReader;

            if (DataSourceReader != null)
            {
                // A stop request raised during one phase keeps the later phases from starting.
                if (addItems != null && status.ContinueProcessing)
                {
                    AddItems(addItems, status);
                }

                if (updateItems != null && status.ContinueProcessing)
                {
                    UpdateItems(updateItems, status);
                }

                if (deleteItems != null && status.ContinueProcessing)
                {
                    DeleteItems(deleteItems, status);
                }
            }
        }

        /// <summary>
        /// Logs and continues when FailOnError is off, otherwise rethrows out of the item loop
        /// after its finally block reports progress.
        /// </summary>
        private static void HandleError(IDataSynchronizationStatus status, Exception e)
        {
            if (!status.FailOnError)
            {
                status.LogMessage(e.Message);
            }

            // If fail on error rethrow or set status.
            if (status.FailOnError)
            {
                throw e;
            }
        }
    }
}
