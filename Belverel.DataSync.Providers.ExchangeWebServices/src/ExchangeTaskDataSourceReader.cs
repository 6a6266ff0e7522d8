/*
 * Reads Exchange tasks from each configured mailbox into a DataTableStore, one row per task.
 * GetDataTable turns mapped columns into TaskPropertyPath entries, resolves each mailbox, searches
 * its tasks folder through GetResponse, and fills cells by reflection on Task, handling Mailbox,
 * EntryId and ItemId specially. Unlike the contact reader, it fetches each task found again with
 * GetTask before filling its row. It also sets OAuth2 impersonation before the per-mailbox try
 * rather than inside it.
 */
using System;
using Belverel.DataSync;
using System.Collections.Generic;
using Independentsoft.Exchange;
using System.Reflection;
using System.Data;


namespace Belverel.DataSync.Providers.ExchangeWebServices
{
    [ProviderInfo(Name = "Exchange Web Services (Tasks)", Description = "Connects to your tasks in Exchange", SortKey = 500, Group = "Exchange")]
    public class ExchangeTaskDataSourceReader : ExchangeDataSourceReader
    {
        public override DataSchema GetDefaultDataSchema()
        {            
            var table = new DataTable() {
                Columns =
                {
                    { "ItemId", typeof(string) },
                    { "EntryId", typeof(string) },
                    { "StartDate", typeof(DateTime) },
                    { "DueDate", typeof(DateTime) },
                    { "CompleteDate", typeof(DateTime) },
                    { "Subject", typeof(string) },
                    { "BodyHtmlText", typeof(string) },
                    { "BodyPlainText", typeof(string) },
                    { "PercentComplete", typeof(double) },
                    { "Priority", typeof(string) },
                    { "ActualWork", typeof(int) },
                    { "TotalWork", typeof(int) },
                    { "Status", typeof(string) },
                    { "IsComplete", typeof(bool) },
                    { "BillingInformation", typeof(string) },
                    { "Mileage", typeof(string) },
                    { "Sensitivity", typeof(string) },
                    { "Categories", typeof(string) },
                    { "CreatedTime", typeof(DateTime) },
                    { "LastModifiedTime", typeof(DateTime) },
                    { "LastModifierName", typeof(string) },
                    { "IsPrivate", typeof(bool) },
                    { "Mailbox", typeof(string) }
                }
            };

            // ItemId is the key: it is required and unique, and both ids are limited to 255
            // characters.
            table.Columns["EntryId"].AllowDBNull = false;
            table.Columns["ItemId"].AllowDBNull = false;
            table.Columns["ItemId"].Unique = true;
            table.Columns["ItemId"].MaxLength = 255;
            table.Columns["EntryId"].MaxLength = 255;
          
            return new DataSchema(table);
        }

        /// <summary>
        /// Returns the same dt it was given, holding rows from every mailbox read before an ABORT
        /// or a rethrown error.
        /// </summary>
        public override DataTableStore GetDataTable(DataTableStore dt)
        {         
            Type TaskType = typeof(Task);
            BindingFlags GetProperty = BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty;

            var Service = GetSerivce();

            var OurSchema = new DataSchemaMapping(SchemaMap, Side);

            List<PropertyPath> pCol = new List<PropertyPath>();

            foreach (var SchemaItem in SchemaMap.GetIncludedColumns())
            {
                var FieldName = OurSchema.MapColumnToDestination(SchemaItem);

                if (FieldName.Equals("Mailbox", StringComparison.OrdinalIgnoreCase))
                    continue;

                // A mapped name with no public static field on TaskPropertyPath makes InvokeMember
                // throw before any mailbox is read. A field value that is not a PropertyPath is
                // simply not requested.
                if (typeof(TaskPropertyPath).InvokeMember(FieldName, BindingFlags.Static | BindingFlags.FlattenHierarchy | BindingFlags.Public | BindingFlags.GetField, null, null, null) is PropertyPath Propery)
                {
                    pCol.Add(Propery);
                }
            }

            foreach (string Mailbox in Mailboxes)
            {
                // This block runs outside the try. An exception while setting impersonation or
                // headers therefore skips the per-mailbox log entry and ends the read regardless
                // of FailOnMailboxAccessError.
                if (OAuth2 != null)
                {
                    Service.ExchangeImpersonation = new Identity(Mailbox);
                    Service.Headers["X-AnchorMailbox"] = Mailbox;
                    Service.Headers["X-PreferServerAffinity"] = "true";
                }

                try
                {
                    ResolveNamesResponse ResolveNames = ExchangeRetryAction(() => Service.ResolveNames(Mailbox));

                    if (ResolveNames.Resolutions.Count > 0)
                    {
                        FindItemResponse Response = GetResponse(Service, pCol, ResolveNames);

                        if (Response != null)
                        {
                            for (int ItemIndex = 0; ItemIndex < Response.Items.Count; ItemIndex++)
                            {
                                if (Response.Items[ItemIndex] is Task)
                                {
                                    var r = dt.NewRow();

                                    // Each task is fetched again by its ItemId with the same
                                    // property list, costing one extra call per task, and the row
                                    // is filled from this fetched copy. If the fetch throws, the
                                    // new row is never added.
                                    var CurrentItem = ExchangeRetryAction(() => Service.GetTask(Response.Items[ItemIndex].ItemId, pCol));

                                    foreach (var SchemaItem in SchemaMap.GetIncludedColumns())
                                    {
                                        var FieldName = OurSchema.MapColumnToDestination(SchemaItem);

                                        if (FieldName.Equals("Mailbox", StringComparison.OrdinalIgnoreCase))
                                        {
                                            r[SchemaItem.ColumnName] = DataSchemaTypeConverter.ConvertTo(Mailbox, SchemaItem.DataType);
                                        }
                                        else if (FieldName.Equals("EntryId", StringComparison.OrdinalIgnoreCase))
                                        {
                                            // Invalid base64 in either id throws FormatException,
                                            // which is caught below, so the rest of this mailbox's
                                            // tasks are skipped.
                                            byte[] Encoded = Convert.FromBase64String(CurrentItem.EntryId);
                                            r[SchemaItem.ColumnName] = DataSchemaTypeConverter.ConvertTo(ToString(Encoded), SchemaItem.DataType);
                                        }
                                        else if (FieldName.Equals("ItemId", StringComparison.OrdinalIgnoreCase))
                                        {
                                            byte[] Encoded = Convert.FromBase64String(CurrentItem.ItemId.Id);
                                            r[SchemaItem.ColumnName] = DataSchemaTypeConverter.ConvertTo(ToString(Encoded), SchemaItem.DataType);
                                        }
                                        else 
                                        {
                                            // Other columns read the Task property of the mapped
                                            // name by reflection. A name Task lacks makes
                                            // InvokeMember throw, which ends this mailbox's read.
                                            r[SchemaItem.ColumnName] = ValueOrDbNull(DataSchemaTypeConverter.ConvertTo(TaskType.InvokeMember(FieldName, GetProperty, null, CurrentItem, null), SchemaItem.DataType));
                                        }
                                    }

                                    // ABORT stops the read entirely; later mailboxes are not
                                    // read.
                                    if (dt.Rows.Add(r) == DataTableStore.ABORT)
                                        return dt;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogEvent(LogSeverity.Error, nameof(ExchangeTaskDataSourceReader), ex.Message, ex.ToString(), Mailbox);

                    // When set, the first failing mailbox ends the read with an
                    // ApplicationException naming it; otherwise the next mailbox is tried.
                    if (FailOnMailboxAccessError)
                    {
                        throw new ApplicationException($"Error accessing the Mailbox '{Mailbox}'\r\n", ex);
                    }
                }
            }

            return dt;
        }

        /// <summary>
        /// Searches the tasks folder of the first resolved mailbox for items with the requested
        /// properties. When ByCategory is set, it restricts them with an IsEqualTo on Categories;
        /// with no category, no view argument is passed.
        /// </summary>
        private FindItemResponse GetResponse(Service service, IList<PropertyPath> pCol, ResolveNamesResponse resolveNames)
        {
            Mailbox ItemMailbox = resolveNames.Resolutions[0].Mailbox;
            StandardFolderId TaskFolder = new StandardFolderId(StandardFolder.Tasks, ItemMailbox);

            FindItemResponse FindItemResponse = null;

            if (!string.IsNullOrEmpty(ByCategory))
            {
                IsEqualTo FilterByCategory = new IsEqualTo(ItemPropertyPath.Categories, ByCategory);
                FindItemResponse = ExchangeRetryAction(() => service.FindItem(TaskFolder, pCol, FilterByCategory));
            }
            else
            {
                FindItemResponse = ExchangeRetryAction(() => service.FindItem(TaskFolder, pCol));
            }

            return FindItemResponse;
        }
    }
}
