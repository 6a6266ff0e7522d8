/*
 * Reads Exchange contacts from each configured mailbox into a DataTableStore, one row per contact,
 * over Exchange Web Services. GetDefaultDataSchema declares the columns a mapping can use.
 * GetDataTable first turns the mapped, included columns into a list of contact property paths.
 * Then, for each mailbox, it resolves the name, asks GetResponse for the contacts-folder items
 * carrying those properties, and fills each row by reflection on Contact. The Mailbox column is
 * never requested from the server; it is filled from the mailbox string being read, and an ABORT
 * from the store ends the whole read.
 */
using System;
using Belverel.DataSync;
using System.Collections.Generic;
using Independentsoft.Exchange;
using System.Reflection;
using System.Data;

namespace Belverel.DataSync.Providers.ExchangeWebServices
{
    [ProviderInfo(Name = "Exchange Web Services (Contacts)", Description = "Connects to your contacts in Exchange", SortKey = 500, Group = "Exchange")]
    public class ExchangeContactDataSourceReader : ExchangeDataSourceReader
    {
        /// <summary>
        /// Column names matter beyond this table: after mapping, GetDataTable looks each name up as
        /// a public static field of ContactPropertyPath and reads it as a public property of
        /// Contact. The exceptions are Mailbox, EntryId and ItemId, which it fills itself.
        /// </summary>
        public override DataSchema GetDefaultDataSchema()
        {
            var Table = new DataTable() {
                Columns =
                {
                    { "ItemId", typeof(string) },
                    { "EntryId", typeof(string) },
                    { "AssistantName", typeof(string) },
                    { "AssistantPhone", typeof(string) },
                    { "Birthday", typeof(DateTime) },
                    { "BusinessAddress", typeof(string) },
                    { "BusinessAddressCity", typeof(string) },
                    { "BusinessAddressCountry", typeof(string) },
                    { "BusinessAddressPostalCode", typeof(string) },
                    { "BusinessAddressState", typeof(string) },
                    { "BusinessAddressStreet", typeof(string) },
                    { "BusinessFax", typeof(string) },
                    { "BusinessHomePage", typeof(string) },
                    { "BusinessPhone", typeof(string) },
                    { "BusinessPhone2", typeof(string) },
                    { "CallbackPhone", typeof(string) },
                    { "CarPhone", typeof(string) },
                    { "CompanyName", typeof(string) },
                    { "CompanyPhone", typeof(string) },
                    { "CompleteName", typeof(string) },
                    { "Department", typeof(string) },
                    { "Email1Address", typeof(string) },
                    { "Email1DisplayAs", typeof(string) },
                    { "Email1DisplayName", typeof(string) },
                    { "Email1Type", typeof(string) },
                    { "Email2Address", typeof(string) },
                    { "Email2DisplayAs", typeof(string) },
                    { "Email2DisplayName", typeof(string) },
                    { "Email2Type", typeof(string) },
                    { "Email3Address", typeof(string) },
                    { "Email3DisplayAs", typeof(string) },
                    { "Email3DisplayName", typeof(string) },
                    { "Email3Type", typeof(string) },
                    { "FileAs", typeof(string) },
                    { "FileAsMapping", typeof(string) },
                    { "Gender", typeof(string) },
                    { "Generation", typeof(string) },
                    { "GivenName", typeof(string) },
                    { "HasPicture" , typeof(bool) },
                    { "HomeAddress", typeof(string) },
                    { "HomeAddressCity", typeof(string) },
                    { "HomeAddressCountry", typeof(string) },
                    { "HomeAddressPostalCode", typeof(string) },
                    { "HomeAddressState", typeof(string) },
                    { "HomeAddressStreet", typeof(string) },
                    { "HomeFax", typeof(string) },
                    { "HomePhone", typeof(string) },
                    { "HomePhone2", typeof(string) },
                    { "Initials", typeof(string) },
                    { "InstantMessengerAddress1", typeof(string) },
                    { "InstantMessengerAddress2", typeof(string) },
                    { "InstantMessengerAddress3", typeof(string) },
                    { "Isdn", typeof(string) },
                    { "JobTitle", typeof(string) },
                    { "Manager", typeof(string) },
                    { "MiddleName", typeof(string) },
                    { "Mileage", typeof(string) },
                    { "MobilePhone", typeof(string) },
                    { "Nickname", typeof(string) },
                    { "OfficeLocation", typeof(string) },
                    { "OtherAddress", typeof(string) },
                    { "OtherAddressCity", typeof(string) },
                    { "OtherAddressCountry", typeof(string) },
                    { "OtherAddressPostalCode", typeof(string) },
                    { "OtherAddressState", typeof(string) },
                    { "OtherAddressStreet", typeof(string) },
                    { "OtherFax", typeof(string) },
                    { "OtherPhone", typeof(string) },
                    { "Pager", typeof(string) },
                    { "PrimaryPhone", typeof(string) },
                    { "Profession", typeof(string) },
                    { "RadioPhone", typeof(string) },
                    { "SelectedMailingAddress", typeof(string) },
                    { "SpouseName", typeof(string) },
                    { "Surname", typeof(string) },
                    { "Telex", typeof(string) },
                    { "Title", typeof(string) },
                    { "TtyTddPhone", typeof(string) },
                    { "WeddingAnniversary", typeof(DateTime) },                    
                    { "Sensitivity", typeof(string) },
                    { "Categories", typeof(string) },
                    { "CreatedTime", typeof(DateTime) },
                    { "LastModifiedTime", typeof(DateTime) },
                    { "LastModifierName", typeof(string) },
                    { "Mailbox", typeof(string) }
                }
            };

            // ItemId is the key column: it must be present and unique. Both identifiers are
            // declared with a 255-character limit, and they hold the decoded ids GetDataTable
            // produces.
            Table.Columns["EntryId"].AllowDBNull = false;
            Table.Columns["ItemId"].AllowDBNull = false;
            Table.Columns["ItemId"].Unique = true;
            Table.Columns["ItemId"].MaxLength = 255;
            Table.Columns["EntryId"].MaxLength = 255;           
            return new DataSchema(Table);
        }

        /// <summary>
        /// Builds the requested property list once, then reads each mailbox in turn into dt and
        /// returns that same store. Rows already added stay in dt even if a later mailbox fails.
        /// </summary>
        public override DataTableStore GetDataTable(DataTableStore dt)
        {
            Type ContactType = typeof(Contact);
            BindingFlags GetProperty = BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty;

            var Service = GetSerivce();

            // Both loops below use this one mapping, so the properties requested from Exchange and
            // the properties read back per row stay in step.
            var OurSchema = new DataSchemaMapping(SchemaMap, Side);

            List<PropertyPath> PropertyCol = new List<PropertyPath>();

            // Each mapped name is fetched as a public static field of ContactPropertyPath. A field
            // that is null or not a PropertyPath is left out. A name with no such field makes
            // InvokeMember throw here, before any mailbox is read and outside the per-mailbox
            // catch.
            foreach (var SchemaItem in SchemaMap.GetIncludedColumns())
            {
                var FieldName = OurSchema.MapColumnToDestination(SchemaItem);

                // Mailbox is a synthetic column with no Exchange property behind it; it is filled
                // from the loop variable instead.
                if (FieldName.Equals("Mailbox", StringComparison.OrdinalIgnoreCase))
                    continue;

                if (typeof(ContactPropertyPath).InvokeMember(FieldName, BindingFlags.Static | BindingFlags.FlattenHierarchy | BindingFlags.Public | BindingFlags.GetField, null, null, null) is PropertyPath Propery)
                {
                    PropertyCol.Add(Propery);
                }
            }

            foreach (string Mailbox in Mailboxes)
            {
                // Everything for one mailbox sits in this try. A failure is logged, and unless
                // FailOnMailboxAccessError is set the loop moves on to the next mailbox.
                try
                {
                    // With OAuth2, the single Service object impersonates each mailbox in turn.
                    // The identity and anchor headers are overwritten on every pass, so they match
                    // the mailbox being read.
                    if (OAuth2 != null)
                    {
                        Service.ExchangeImpersonation = new Identity(Mailbox);
                        Service.Headers["X-AnchorMailbox"] = Mailbox;
                        Service.Headers["X-PreferServerAffinity"] = "true";
                    }

                    ResolveNamesResponse ResolveNames = ExchangeRetryAction(() => Service.ResolveNames(Mailbox));

                    // A name that resolves to nothing is skipped without a log entry; when it
                    // resolves to several, GetResponse uses only the first.
                    if (ResolveNames.Resolutions.Count > 0)
                    {
                        FindItemResponse Response = GetResponse(Service, PropertyCol, ResolveNames);

                        if (Response != null)
                        {
                            for (int ItemIndex = 0; ItemIndex < Response.Items.Count; ItemIndex++)
                            {
                                if (Response.Items[ItemIndex] is Contact)
                                {
                                    var r = dt.NewRow();
                                    var CurrentItem = (Contact)Response.Items[ItemIndex];

                                    // Walks the included columns with the same mapping as the
                                    // property list, filling one cell per column from the current
                                    // contact.
                                    foreach (var SchemaItem in SchemaMap.GetIncludedColumns())
                                    {
                                        var FieldName = OurSchema.MapColumnToDestination(SchemaItem);

                                        if (FieldName.Equals("Mailbox", StringComparison.OrdinalIgnoreCase))
                                        {
                                            r[SchemaItem.ColumnName] = DataSchemaTypeConverter.ConvertTo(Mailbox, SchemaItem.DataType);
                                        }
                                        else if (FieldName.Equals("EntryId", StringComparison.OrdinalIgnoreCase))
                                        {
                                            // EntryId and ItemId arrive base64-encoded; they are
                                            // decoded to bytes and passed through ToString before
                                            // conversion. Invalid base64 throws FormatException,
                                            // which the per-mailbox catch handles, dropping this
                                            // row and the rest of this mailbox's contacts.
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
                                            // Any other column reads the Contact property of the
                                            // mapped name by reflection, converts it to the
                                            // column's type and passes the result through
                                            // ValueOrDbNull before storing it.
                                            r[SchemaItem.ColumnName] = ValueOrDbNull(DataSchemaTypeConverter.ConvertTo(ContactType.InvokeMember(FieldName, GetProperty, null, CurrentItem, null), SchemaItem.DataType));
                                        }
                                    }

                                    // ABORT stops the read entirely; no remaining mailboxes
                                    // are read.
                                    if (dt.Rows.Add(r) == DataTableStore.ABORT)
                                        return dt;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogEvent(LogSeverity.Error, nameof(ExchangeContactDataSourceReader), ex.Message, ex.ToString(), Mailbox);

                    // When set, the first mailbox error stops the whole read, wrapped with the
                    // mailbox name. Rows from earlier mailboxes remain in dt, but dt is not
                    // returned.
                    if (FailOnMailboxAccessError)
                    {
                        throw new ApplicationException($"Error accessing the Mailbox '{Mailbox}'\r\n", ex);
                    }
                }
            }

            return dt;
        }

        /// <summary>
        /// Finds the items in the contacts folder of the first resolved mailbox, asking for the
        /// properties in pCol. With ByCategory set, it passes an IsEqualTo restriction on
        /// Categories and no ContactsView; otherwise it uses a default ContactsView.
        /// </summary>
        private FindItemResponse GetResponse(Service service, IList<PropertyPath> pCol, ResolveNamesResponse resolveNames)
        {
            Mailbox ItemMailbox = resolveNames.Resolutions[0].Mailbox;
            StandardFolderId ContactFolder = new StandardFolderId(StandardFolder.Contacts, ItemMailbox);

            FindItemResponse findItemResponse = null;

            if (!string.IsNullOrEmpty(ByCategory))
            {
                IsEqualTo FilterByCategory = new IsEqualTo(ItemPropertyPath.Categories, ByCategory);
                findItemResponse = ExchangeRetryAction(() => service.FindItem(ContactFolder, pCol, FilterByCategory));
            }
            else
            {
                ContactsView view = new ContactsView();
                findItemResponse = ExchangeRetryAction(() => service.FindItem(ContactFolder, pCol, view));
            }

            return findItemResponse;
        }
    }
}
