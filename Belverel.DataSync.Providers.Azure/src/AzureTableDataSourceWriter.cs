/*
 * Writes synchronization results to an Azure table. Execute stores the reader, the schema mapping
 * and the table client in fields, creates the table if it is missing, and then runs adds, updates
 * and deletes in that order. Each of those three methods groups items by partition key and splits
 * each group into chunks of the reader's UpdateBatchSize. It submits every chunk as one table
 * transaction, and the chunks of one partition run in parallel. After a chunk commits, its items'
 * sync status is cleared and progress goes to the shared status object, which can also stop the
 * run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Azure.Data.Tables;
using Belverel.DataSync.Engine;
using Belverel.DataSync.Interfaces;
using Belverel.DataSync.Providers;

namespace Belverel.DataSync.Providers.Azure
{
    public class AzureTableDataSourceWriter : DataWriterProviderBase, IDataSourceWriter
    {
        /// <summary>
        /// Reader, Table and Mapping are assigned only in Execute, so AddItems, UpdateItems and
        /// DeleteItems need Execute to have set them before they run.
        /// </summary>
        private AzureTableDataSourceReader Reader;
        private TableClient Table { get; set; }
        private DataSchemaMapping Mapping { get; set; }

        public override void AddItems(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {
            if (items != null && items.Any())
            {
                var total = items.Count;
                var current = 0;

                // If no mapped column targets PartitionKey, the partition value is read from a
                // source column literally named PartitionKey.
                var partitionKeyColumn = "PartitionKey";
                
                // The first source column whose destination is PartitionKey wins; the break
                // ignores any later ones.
                foreach (var column in this.SchemaMap.Map)
                {
                    if (Mapping.MapColumnToDestination(column) == "PartitionKey")
                    {
                        partitionKeyColumn = column.ColumnName;
                        break;
                    }
                }

                // A table transaction may only touch one partition, so items are grouped by the
                // partition value they will get. A null column falls back to the reader's
                // DefaultPartitionKey, the same rule applied when the entity is built below.
                foreach (var item in items.GroupBy(p => DataSchemaTypeConverter.ConvertTo<string>(p.SourceRow[partitionKeyColumn] == null ? this.Reader.DefaultPartitionKey : p.SourceRow[partitionKeyColumn].BeforeColumnValue)))
                {
                    // Chunk splits a partition into arrays of at most UpdateBatchSize items; for
                    // example, 250 items with a size of 100 give chunks of 100, 100 and 50. Chunks
                    // within a partition run concurrently, while partitions are handled one after
                    // another by the outer loop.
                    System.Threading.Tasks.Parallel.ForEach(item.Chunk(Reader.UpdateBatchSize).Select(p => p.ToList()), (batch, loopState) =>
                    {
                        // Stop keeps further chunks from starting once the status asks to halt;
                        // chunks already running finish.
                        if (status != null && !status.ContinueProcessing)
                        {
                            loopState.Stop();
                            return;
                        }

                        var actions = new List<TableTransactionAction>();

                        try
                        {
                            foreach (var invariantItem in batch.Select(p => new DataCompareItemInvariant(p)))
                            {
                                var entity = new TableEntity();

                                // The key is set here, so a mapped PartitionKey column is skipped
                                // in the field loop.
                                entity.PartitionKey = invariantItem.SourceRow[partitionKeyColumn] == null ? this.Reader.DefaultPartitionKey : DataSchemaTypeConverter.ConvertTo<string>(invariantItem.SourceRow[partitionKeyColumn].BeforeColumnValue);

                                foreach (var field in invariantItem.SourceRow)
                                {
                                    if (Mapping.ColumnMapsToDestination(field))
                                    {
                                        var targetColumnName = Mapping.MapColumnToDestination(field);
                                        var sourceValue = field.BeforeColumnValue;

                                        // Cannot map values that are null to Azure Table Storage
                                        if (sourceValue == null)
                                            continue;

                                        // The match ignores case. A continue inside this switch
                                        // moves on to the next field. Timestamp is maintained by
                                        // the table service, so it is never written.
                                        switch (targetColumnName.ToLowerInvariant())
                                        {
                                            case "partitionkey":
                                            case "timestamp":
                                                continue;
                                            case "rowkey":
                                                entity.RowKey = DataSchemaTypeConverter.ConvertTo<string>(sourceValue);
                                                break;
                                            default:
                                                // The value passes through GetEntityPropertyValue so
                                                // that the stored property has a table-supported
                                                // type.
                                                entity.Add(targetColumnName, this.GetEntityPropertyValue(field.ColumnDataType, sourceValue));
                                                break;
                                        }
                                    }
                                }

                                // An Add fails if an entity with the same keys already exists, and
                                // because the transaction is all-or-nothing, the whole chunk then
                                // fails.
                                actions.Add(new TableTransactionAction(TableTransactionActionType.Add, entity));

                                // The counter is shared by concurrent chunks, hence the
                                // Interlocked call. It counts items as they are built, before the
                                // transaction is sent.
                                System.Threading.Interlocked.Increment(ref current);
                            }

                            this.Table.SubmitTransaction(actions);

                            // This runs only after a successful submit, so a failed chunk keeps
                            // its sync status.
                            this.ClearSyncStatus(batch);

                            if (status != null)
                            {
                                status.Progress(total, current);

                                // Returning ends this batch; other batches check the stop
                                // request before they write.
                                if (!status.ContinueProcessing)
                                    return;
                            }
                        }
                        catch (Exception ex)
                        {
                            // When FailOnError is false, the message is logged and the other
                            // chunks carry on. When it is true, the rethrow ends the parallel
                            // loop, which reports the exception wrapped in an AggregateException.
                            if (!status.FailOnError)
                            {
                                status.LogMessage(ex.Message);
                            }
                            else
                            {
                                throw;
                            }
                        }
                    });
                }

                // A final report is made after all partitions, including when some chunks failed
                // or were skipped.
                if (status != null)
                {
                    status.Progress(total, current);
                }
            }
        }

        public override void UpdateItems(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {
            if (items != null && items.Any())
            {
                var total = items.Count;
                var current = 0;

                // Target identifier 0 is the entity's partition key, so grouping by it keeps each
                // transaction within one partition.
                foreach (var item in items.GroupBy(p => p.GetTargetIdentifier<string>(0)))
                {
                    System.Threading.Tasks.Parallel.ForEach(item.Chunk(Reader.UpdateBatchSize).Select(p => p.ToList()), (batch, loopState) =>
                    {
                        if (status != null && !status.ContinueProcessing)
                        {
                            loopState.Stop();
                            return;
                        }

                        var actions = new List<TableTransactionAction>();

                        try
                        {
                            foreach (var invariantItem in batch.Select(p => new DataCompareItemInvariant(p)))
                            {
                                var entity = new TableEntity();

                                entity.PartitionKey = invariantItem.GetTargetIdentifier<string>(0) ?? this.Reader.DefaultPartitionKey;
                                // The keys come from the target identifiers and not from source
                                // columns, which is why mapped key columns are skipped below.
                                entity.RowKey = invariantItem.GetTargetIdentifier<string>(1);

                                foreach (var field in invariantItem.SourceRow)
                                {
                                    if (Mapping.ColumnMapsToDestination(field))
                                    {
                                        var targetColumnName = Mapping.MapColumnToDestination(field);
                                        // Updates write the new value. Null is not filtered here;
                                        // GetEntityPropertyValue passes it through as null.
                                        var sourceValue = field.AfterColumnValue;

                                        switch (targetColumnName.ToLowerInvariant())
                                        {
                                            case "partitionkey":
                                            case "rowkey":
                                            case "timestamp":
                                                continue;
                                            default:
                                                entity.Add(targetColumnName, this.GetEntityPropertyValue(field.ColumnDataType, sourceValue));
                                                break;
                                        }
                                    }
                                }

                                // UpdateMerge changes only the properties supplied and leaves the
                                // entity's other properties as they are.
                                actions.Add(new TableTransactionAction(TableTransactionActionType.UpdateMerge, entity));

                                System.Threading.Interlocked.Increment(ref current);
                            }

                            this.Table.SubmitTransaction(actions);

                            this.ClearSyncStatus(batch);

                            if (status != null)
                            {
                                status.Progress(total, current);

                                if (!status.ContinueProcessing)
                                    return;
                            }
                        }
                        catch (Exception ex)
                        {
                            if (!status.FailOnError)
                            {
                                status.LogMessage(ex.Message);
                            }
                            else
                            {
                                throw;
                            }
                        }
                    });
                }

                if (status != null)
                {
                    status.Progress(total, current);
                }
            }
        }

        public override void DeleteItems(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {
            if (items != null && items.Any())
            {
                var total = items.Count;
                var current = 0;

                // Deletes group by partition like updates, for the same single-partition
                // transaction rule.
                foreach (var item in items.GroupBy(p => p.GetTargetIdentifier<string>(0)))
                {
                    System.Threading.Tasks.Parallel.ForEach(item.Chunk(Reader.UpdateBatchSize).Select(p => p.ToList()), (batch, loopState) =>
                    {
                        if (status != null && !status.ContinueProcessing)
                        {
                            loopState.Stop();
                            return;
                        }

                        var actions = new List<TableTransactionAction>();

                        try
                        {
                            foreach (var invariantItem in batch.Select(p => new DataCompareItemInvariant(p)))
                            {
                                // A delete needs only the two keys, so no columns are mapped.
                                var entity = new TableEntity();

                                entity.PartitionKey = invariantItem.GetTargetIdentifier<string>(0) ?? this.Reader.DefaultPartitionKey;
                                entity.RowKey = invariantItem.GetTargetIdentifier<string>(1);

                                actions.Add(new TableTransactionAction(TableTransactionActionType.Delete, entity));

                                System.Threading.Interlocked.Increment(ref current);
                            }

                            this.Table.SubmitTransaction(actions);

                            this.ClearSyncStatus(batch);

                            if (status != null)
                            {
                                status.Progress(total, current);

                                if (!status.ContinueProcessing)
                                    return;
                            }
                        }
                        catch (Exception ex)
                        {
                            if (!status.FailOnError)
                            {
                                status.LogMessage(ex.Message);
                            }
                            else
                            {
                                throw;
                            }
                        }
                    });
                }

                if (status != null)
                {
                    status.Progress(total, current);
                }
            }
        }

        public override void Execute(List<DataCompareItem> addItems, List<DataCompareItem> updateItems, List<DataCompareItem> deleteItems, IDataSourceReader reader, IDataSynchronizationStatus status)
        {
            // The reader must be an AzureTableDataSourceReader; any other type leaves Reader null,
            // and the next lines then fail.
            this.Reader = reader as AzureTableDataSourceReader;

            // The mapping is built once here and shared by every chunk of all three operations.
            this.Mapping = new DataSchemaMapping(this.SchemaMap, this.DataCompare);

            var serviceClient = this.Reader.GetStorageAccount();

            this.Table = serviceClient.GetTableClient(this.Reader.TableName);

            // Creating the table before writing lets a first sync target a table that does not
            // exist yet.
            this.Table.CreateIfNotExists();

            // Adds, updates and deletes run in sequence, and the status is checked before each. A
            // stop request therefore skips the later operations, and status must be non-null here.
            if (addItems != null)
            {
                if (status.ContinueProcessing)
                {
                    this.AddItems(addItems, status);
                }
            }

            if (updateItems != null)
            {
                if (status.ContinueProcessing)
                {
                    this.UpdateItems(updateItems, status);
                }
            }

            if (deleteItems != null)
            {
                if (status.ContinueProcessing)
                {
                    this.DeleteItems(deleteItems, status);
                }
            }
        }

        /// <summary>
        /// Maps a column's CLR type to a value type a table property can store. For example, a
        /// decimal 12.5 becomes the double 12.5 and a short 7 becomes the Int32 7. Types not
        /// listed, such as TimeSpan, are stored as their string form.
        /// </summary>
        private object GetEntityPropertyValue(Type t, object value)
        {
            // Null is returned before the type is checked, so a null value never reaches a
            // converter.
            if (value == null)
            {
                return null;
            }

            switch (t.FullName)
            {
                case "System.Byte[]":
                    return DataSchemaTypeConverter.ConvertTo<byte[]>(value);
                case "System.Boolean":
                    return DataSchemaTypeConverter.ConvertTo<bool>(value);
                case "System.DateTime":
                    return DataSchemaTypeConverter.ConvertTo<DateTime>(value);
                case "System.Single":
                case "System.Double":
                case "System.Decimal":
                    return DataSchemaTypeConverter.ConvertTo<Double>(value);
                case "System.Guid":
                    return DataSchemaTypeConverter.ConvertTo<Guid>(value);
                case "System.Byte":
                case "System.Int16":
                case "System.Int32":
                    return DataSchemaTypeConverter.ConvertTo<Int32>(value);
                case "System.Int64":
                    return DataSchemaTypeConverter.ConvertTo<Int64>(value);
                default:
                    return DataSchemaTypeConverter.ConvertTo<string>(value);
            }
        }
    }
}
