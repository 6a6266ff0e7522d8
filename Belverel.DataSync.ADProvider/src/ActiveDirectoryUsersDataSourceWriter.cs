namespace Belverel.DataSync.ADProvider
{
    using System;
    using System.Collections.Generic;
    using System.DirectoryServices;
    using System.Linq;
    using System.Text.RegularExpressions;
    using Belverel.DataSync.Engine;
    using Belverel.DataSync.Interfaces;

    /// <summary>
    /// Writes changed rows back to the directory: updates set the writable attributes of the
    /// object at the row's LDAP path, adds create a SchemaClassName object named by
    /// SchemaItemFormat ("CN={Column}") below LDAPPath, deletes remove the object.
    /// </summary>
    public class ActiveDirectoryUsersDataSourceWriter : DataWriterProviderBase
    {
        private ActiveDirectoryUsersDataSourceReader DataSourceReader { get; set; }
        private DataSchemaMapping Mapping { get; set; }
        private Dictionary<string, ADProperty> Properties { get; set; }

        private void SetValue(DirectoryEntry entry, string columnName, object value)
        {
            if (!Properties.TryGetValue(columnName, out var p) || p.ReadOnly)
                return;

            if (value == null || (value is string s && s.Length == 0))
            {
                if (entry.Properties.Contains(p.AdName))
                    entry.Properties[p.AdName].Clear();
                return;
            }

            if (value is Guid guid)
                value = guid.ToByteArray();

            entry.Properties[p.AdName].Value = value is string[] values ? (object)values : DataSchemaTypeConverter.ConvertTo<string>(value);
        }

        public override void AddItems(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {
            if (items == null || items.Count == 0)
                return;

            var progress = 0;
            using (var container = DataSourceReader.GetDirectoryEntry(DataSourceReader.LDAPPath))
            {
                foreach (var item in items)
                {
                    if (!status.ContinueProcessing)
                        return;

                    var itemInvariant = new DataCompareItemInvariant(item);

                    try
                    {
                        Automation?.BeforeAddItem(this, itemInvariant, null);

                        if (itemInvariant.Sync)
                        {
                            var values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                            ProcessAddItem(Mapping, itemInvariant, (column, columnName, value) => values[columnName] = value);

                            var name = SchemaItemName(values);

                            using (var child = container.Children.Add(name, DataSourceReader.SchemaClassName))
                            {
                                // Mono's LDAP-based DirectoryEntries.Add does not give the new entry its
                                // class (ADSI does), so it is set here as well.
                                child.Properties["objectClass"].Value = DataSourceReader.SchemaClassName;

                                foreach (var value in values)
                                    SetValue(child, value.Key, value.Value);

                                child.CommitChanges();
                                Automation?.AfterAddItem(this, itemInvariant, child.Path);
                            }
                        }

                        ClearSyncStatus(item);
                    }
                    catch (Exception e)
                    {
                        Automation?.ErrorItem(this, itemInvariant, null, e);
                        if (status.FailOnError)
                            throw;
                        status.LogMessage(e.Message);
                    }
                    finally
                    {
                        status.Progress(items.Count, ++progress);
                    }
                }
            }
        }

        /// <summary>
        /// The relative name of a new object: SchemaItemFormat with each {Column} replaced by the
        /// row's value, its relative-name special characters escaped.
        /// </summary>
        private string SchemaItemName(Dictionary<string, object> values)
        {
            var name = DataSourceReader.SchemaItemFormat;
            foreach (var value in values)
            {
                name = name.Replace("{" + value.Key + "}", Regex.Replace(DataSchemaTypeConverter.ConvertTo<string>(value.Value) ?? string.Empty, @"[,+""\\<>;=]|^[ #]| \z", @"\$0"));
            }
            return name;
        }

        public override void UpdateItems(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {
            if (items == null || items.Count == 0)
                return;

            var progress = 0;
            foreach (var item in items)
            {
                if (!status.ContinueProcessing)
                    return;

                var itemInvariant = new DataCompareItemInvariant(item);
                var path = itemInvariant.GetTargetIdentifier<string>();

                try
                {
                    Automation?.BeforeUpdateItem(this, itemInvariant, path);

                    if (itemInvariant.Sync)
                    {
                        using (var entry = DataSourceReader.GetDirectoryEntry(path))
                        {
                            ProcessUpdateItem(Mapping, itemInvariant, (column, columnName, value) => SetValue(entry, columnName, value));
                            entry.CommitChanges();
                        }

                        Automation?.AfterUpdateItem(this, itemInvariant, path);
                    }

                    ClearSyncStatus(item);
                }
                catch (Exception e)
                {
                    Automation?.ErrorItem(this, itemInvariant, path, e);
                    if (status.FailOnError)
                        throw;
                    status.LogMessage(e.Message);
                }
                finally
                {
                    status.Progress(items.Count, ++progress);
                }
            }
        }

        public override void DeleteItems(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {
            if (items == null || items.Count == 0)
                return;

            var progress = 0;
            foreach (var item in items)
            {
                if (!status.ContinueProcessing)
                    return;

                var itemInvariant = new DataCompareItemInvariant(item);
                var path = itemInvariant.GetTargetIdentifier<string>();

                try
                {
                    Automation?.BeforeDeleteItem(this, itemInvariant, path);

                    if (itemInvariant.Sync)
                    {
                        using (var entry = DataSourceReader.GetDirectoryEntry(path))
                        using (var parent = entry.Parent)
                        {
                            parent.Children.Remove(entry);
                            parent.CommitChanges();
                        }

                        Automation?.AfterDeleteItem(this, itemInvariant, path);
                    }

                    ClearSyncStatus(item);
                }
                catch (Exception e)
                {
                    Automation?.ErrorItem(this, itemInvariant, path, e);
                    if (status.FailOnError)
                        throw;
                    status.LogMessage(e.Message);
                }
                finally
                {
                    status.Progress(items.Count, ++progress);
                }
            }
        }

        public override void Execute(List<DataCompareItem> addItems, List<DataCompareItem> updateItems, List<DataCompareItem> deleteItems, IDataSourceReader reader, IDataSynchronizationStatus status)
        {
            DataSourceReader = reader as ActiveDirectoryUsersDataSourceReader;

            if (DataSourceReader != null)
            {
                Mapping = new DataSchemaMapping(SchemaMap, DataCompare);
                Properties = DataSourceReader.Properties.ToDictionary(p => p.Name, StringComparer.OrdinalIgnoreCase);

                if (addItems != null && status.ContinueProcessing)
                    AddItems(addItems, status);

                if (updateItems != null && status.ContinueProcessing)
                    UpdateItems(updateItems, status);

                if (deleteItems != null && status.ContinueProcessing)
                    DeleteItems(deleteItems, status);
            }
        }
    }
}
