/*
 * A writer that changes no data source: for each item to add, update or delete it only raises the
 * Automation hooks and reports progress. Each item method wraps the items in
 * DataCompareItemInvariant and calls the before hook. It calls the after hook when the item's Sync
 * flag is set, and it routes failures through ErrorItem and the status's FailOnError setting.
 * Execute runs adds, then updates, then deletes while the status allows it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Belverel.DataSync.Engine;
using Belverel.DataSync.Interfaces;

namespace Belverel.DataSync
{
    /// <summary>
    /// A Data Writer that does nothing
    /// </summary>
    public class NullWriterDataSourceProvider : DataWriterProviderBase
    {
        #region Constructors

        public NullWriterDataSourceProvider(){}
        #endregion

        #region Public Methods

        /// <summary>
        /// Adds new Items to the Data Source.
        /// </summary>
        /// <param name="items">the items to add.</param>
        /// <param name="status">the Synchronization Status.</param>
        public override void AddItems(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {
            // A null list returns at once with no progress report, but an empty list still reports
            // Progress(0, 0) below.
            if (items == null) return;
            
            int i = 0;

            // Select is lazy, so each item is wrapped in a new DataCompareItemInvariant only when
            // the loop reaches it, and the hooks see that wrapper.
            foreach (var item in items.Select(a => new DataCompareItemInvariant(a)))
            {
                try
                {
                    // When Automation is null no hook runs and the loop only counts progress. Sync
                    // is read after the before hook returns, so the after hook fires only for
                    // items flagged Sync at that point.
                    Automation?.BeforeAddItem(this, item, null);

                    if (item.Sync)
                    {
                        Automation?.AfterAddItem(this, item, null);
                    }
                }
                catch (Exception ex)
                {
                    // ErrorItem runs before the FailOnError check, so it sees every failure
                    // whether or not the run stops.
                    Automation?.ErrorItem(this, item, null, ex);

                    if (!status.FailOnError)
                        status.LogMessage(ex.Message);

                    // With FailOnError set, the exception is rethrown with its stack trace and the
                    // rest of the list is skipped; otherwise the message is logged and the next
                    // item is tried.
                    if (status.FailOnError)
                        throw;
                }
                finally
                {
                    // Counts every item, failed ones included, even when rethrowing: three items
                    // report (3,1), (3,2) and (3,3).
                    status.Progress(items.Count, ++i);
                }
            }

            // Not reached after a rethrow.
            status.Progress(items.Count, items.Count);
        }

        /// <summary>
        /// Updates the existing Items in the Data Source.
        /// </summary>
        /// <param name="items">the items to update.</param>
        /// <param name="status">the Synchronization Status.</param>
        public override void UpdateItems(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {
            if (items == null) return;
            
            int i = 0;

            foreach (var item in items.Select(a => new DataCompareItemInvariant(a)))
            {
                try
                {
                    Automation?.BeforeUpdateItem(this, item, null);

                    if (item.Sync)
                    {
                        Automation?.AfterUpdateItem(this, item, null);
                    }
                }
                catch (Exception ex)
                {
                    Automation?.ErrorItem(this, item, null, ex);

                    if (!status.FailOnError)
                        status.LogMessage(ex.Message);

                    if (status.FailOnError)
                        throw;
                }
                finally
                {
                    status.Progress(items.Count, ++i);
                }
            }

            status.Progress(items.Count, items.Count);
        }

        /// <summary>
        /// Deletes items from the Data Source.
        /// </summary>
        /// <param name="items">the Items to Delete.</param>
        /// <param name="status">the Synchronization Status.</param>
        public override void DeleteItems(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {
            if (items == null) return;

            int i = 0;

            foreach (var item in items.Select(a => new DataCompareItemInvariant(a)))
            {
                try
                {
                    Automation?.BeforeDeleteItem(this, item, null);

                    if (item.Sync)
                    {
                        Automation?.AfterDeleteItem(this, item, null);
                    }
                }
                catch (Exception ex)
                {
                    Automation?.ErrorItem(this, item, null, ex);

                    if (!status.FailOnError)
                        status.LogMessage(ex.Message);

                    if (status.FailOnError)
                        throw;
                }
                finally
                {
                    status.Progress(items.Count, ++i);
                }
            }

            status.Progress(items.Count, items.Count);
        }

        /// <summary>
        /// Runs the Add, Update and Delete operations.
        /// </summary>
        public override void Execute(List<DataCompareItem> addItems, List<DataCompareItem> updateItems, List<DataCompareItem> deleteItems, IDataSourceReader reader, IDataSynchronizationStatus status)
        {
            // Without automation nothing happens to the items, so the status is told so; the item
            // loops below still run and report progress.
            if (Automation == null)
            {
                status?.Message("Null Writer, nothing to do.");
            }

            // ContinueProcessing is checked before each stage, so a stop raised during adds also
            // skips updates and deletes.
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
        #endregion
    }
}
