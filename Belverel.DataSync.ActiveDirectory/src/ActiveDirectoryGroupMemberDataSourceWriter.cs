/*
 * Applies group membership changes in Active Directory: adds put a member DN into a group's member
 * attribute and deletes take one out. Execute must run first, because it stores the reader, the
 * schema mapping and a fresh DN lookup cache used by the add and delete passes. Adds get their DNs
 * from mapped columns or by looking up sAMAccountNames, while deletes use the two identifiers the
 * reader assigned to each row. Failures per item go to HandleError, which logs or rethrows
 * according to the status.
 */
using Belverel.DataSync.Engine;
using Belverel.DataSync.Interfaces;
using System;
using System.Collections.Generic;
using System.DirectoryServices;

namespace Belverel.DataSync.ActiveDirectory
{
    public class ActiveDirectoryGroupMemberDataSourceWriter : DataWriterProviderBase
    {
        private ActiveDirectoryGroupMemberDataSourceReader DataSourceReader { get; set; }
        private DataSchemaMapping Mapping { get; set; }
        private ActiveDirectoryCachedObjectLookup DNLookup { get; set; }
        /// <summary>
        /// Read through the reader on each use, so it follows the reader's current LDAPPath.
        /// </summary>
        private string LDAPRootPath => DataSourceReader.LDAPRootPath;

        public override void AddItems(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {
            if (items == null || items.Count <= 0)
                return;

            int progress = 0;

            foreach (var item in items)
            {
                // Stopping here leaves later items unprocessed and their progress unreported.
                if (!status.ContinueProcessing)
                    return;

                try
                {
                    var invItem = new DataCompareItemInvariant(item);

                    var properties = AddItemToDictionary(Mapping, invItem);

                    // Both DNs are resolved before any write; a missing key throws
                    // ArgumentNullException, which is a SystemException and so reaches HandleError
                    // below.
                    var groupDN = DataSchemaTypeConverter.ConvertTo<string>(GetItemGroupDN(properties, status));
                    var itemDN = DataSchemaTypeConverter.ConvertTo<string>(GetItemNameDN(properties, status));

                    // A failed lookup skips the item without clearing its sync status; the finally
                    // block still counts it toward progress.
                    if (groupDN == null || itemDN == null)
                        continue;

                    Automation?.BeforeAddItem(this, invItem, new[] { groupDN, itemDN });

                    // When the item is not marked for sync, the automation hooks before the write
                    // still run but the group is left unchanged, and the status is cleared.
                    if (invItem.Sync)
                    {
                        // The group DN is relative, so it is combined with the reader's root path
                        // before opening the entry.
                        var path = ActiveDirectoryHelper.CombineLdapPath(LDAPRootPath, groupDN);
                        
                        using (var entry = DataSourceReader.GetDirectoryEntry(path))
                        {
                            entry.Properties["member"].Add(itemDN);
                            entry.CommitChanges();
                        }
                        
                        Automation?.AfterAddItem(this, invItem, new[] { groupDN, itemDN });
                    }

                    ClearSyncStatus(item);
                }
                catch (SystemException ex)
                {
                    HandleError(status, ex);
                }
                finally
                {
                    // Runs for skipped and failed items too, so with 3 items progress always
                    // reaches 3 of 3 unless processing stops early.
                    status.Progress(items.Count, ++progress);
                }
            }
        }

        /// <summary>
        /// A DS-DN column wins over DS-Group-SAMAccountName; a failed lookup logs a message and
        /// returns null, which makes the caller skip the item.
        /// </summary>
        private object GetItemGroupDN(Dictionary<string, object> properties, IDataSynchronizationStatus status)
        {
            if (properties.TryGetValue("DS-DN", out object groupDN))
                return groupDN;

            if (properties.TryGetValue("DS-Group-SAMAccountName", out object samGroupAccountName))
            {
                var groupResult = DNLookup.LookupValue(DataSourceReader, samGroupAccountName as string);
                if (groupResult == null)
                {
                    status.LogMessage($"Lookup of Group DN for '{samGroupAccountName}' failed.");
                }

                return groupResult;
            }

            throw new ArgumentNullException("DS-DN or DS-Group-SAMAccountName required.");
        }
        /// <summary>
        /// Mirrors GetItemGroupDN for the member: the Member column wins over
        /// DS-Member-SAMAccountName.
        /// </summary>
        private object GetItemNameDN(Dictionary<string, object> properties, IDataSynchronizationStatus status)
        {
            if (properties.TryGetValue("Member", out object itemDN))
                return itemDN;

            if (properties.TryGetValue("DS-Member-SAMAccountName", out object samAccountName))
            {
                var itemResult = DNLookup.LookupValue(DataSourceReader, samAccountName as string);
                if (itemResult == null)
                {
                    status.LogMessage($"Lookup of Member DN for '{samAccountName}' failed.");
                }

                return itemResult;
            }

            throw new ArgumentNullException("Member or DS-Member-SAMAccountName required.");
        }

        public override void UpdateItems(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {
        }

        public override void DeleteItems(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {
            if (items == null || items.Count <= 0)
                return;

            int progress = 0;

            foreach (var item in items)
            {
                if (!status.ContinueProcessing)
                    return;

                try
                {
                    var invItem = new DataCompareItemInvariant(item);

                    // Identifier 0 is the group's search result path and identifier 1 the member
                    // DN, the order in which the reader adds them, so the path is opened as is,
                    // without combining it with LDAPRootPath.
                    var groupDN = invItem.GetTargetIdentifier<string>(0);
                    var itemDN = invItem.GetTargetIdentifier<string>(1);

                    Automation?.BeforeDeleteItem(this, invItem, new[] { groupDN, itemDN });

                    if (invItem.Sync)
                    {
                        using (var entry = DataSourceReader.GetDirectoryEntry(groupDN))
                        {
                            entry.Properties["member"].Remove(itemDN);
                            entry.CommitChanges();
                        }
                        
                        Automation?.AfterDeleteItem(this, invItem, new[] { groupDN, itemDN });
                    }

                    ClearSyncStatus(item);
                }
                catch (SystemException ex)
                {
                    HandleError(status, ex);
                }
                finally
                {
                    status.Progress(items.Count, ++progress);
                }
            }
        }

        public override void Execute(List<DataCompareItem> addItems, List<DataCompareItem> updateItems,
            List<DataCompareItem> deleteItems, IDataSourceReader reader, IDataSynchronizationStatus status)
        {
            // Any other reader type makes the whole call do nothing.
            DataSourceReader = reader as ActiveDirectoryGroupMemberDataSourceReader;

            if (DataSourceReader == null)
                return;

            Mapping = new DataSchemaMapping(SchemaMap, DataCompare);
            // A new lookup per run, so DN lookups are cached only within one synchronization.
            DNLookup = new ActiveDirectoryCachedObjectLookup();

            // Adds run before deletes, and each pass starts only while the status still allows
            // processing; update items are not applied.
            if (addItems != null && status.ContinueProcessing)
                AddItems(addItems, status);

            if (deleteItems != null && status.ContinueProcessing)
                DeleteItems(deleteItems, status);
        }

        private static void HandleError(IDataSynchronizationStatus status, Exception e)
        {
            // When FailOnError is off, only the directory's extended error code and message are
            // logged and the loop moves on; when it is on, the exception is thrown again and stops
            // the pass.
            if (e is DirectoryServicesCOMException ex)
            {
                if (!status.FailOnError)
                    status.LogMessage($"({ex.ExtendedError}) {ex.ExtendedErrorMessage}");

                if (status.FailOnError)
                    throw ex;
            }
            else
            {
                if (!status.FailOnError)
                    status.LogMessage(e.Message);

                if (status.FailOnError)
                    throw e;
            }
        }
    }
}
