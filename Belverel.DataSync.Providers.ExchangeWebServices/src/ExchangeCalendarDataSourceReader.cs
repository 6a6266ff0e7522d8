/*
 * Reads calendar appointments from one or more Exchange mailboxes into a DataTableStore.
 * GetDataTable first maps the included schema columns to Exchange property paths. For each mailbox
 * it then resolves the name, splits the configured day window into chunks of at most 90 days,
 * finds appointment ids in the mailbox calendar through GetResponse, and fetches each appointment
 * in full to fill one row. Rows collect in a temporary table whose default view applies RowFilter
 * and Sort before they are copied out. Initialize and GetInitializationParameters round-trip the
 * four calendar settings by name alongside the base reader's parameters.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Text;
using Independentsoft.Exchange;

namespace Belverel.DataSync.Providers.ExchangeWebServices
{
    [ProviderInfo(Name = "Exchange Web Services (Appointments)", Description = "Connects to your appointments in Exchange", SortKey = 500, Group = "Exchange")]
    public class ExchangeCalendarDataSourceReader : ExchangeDataSourceReader
    {
        /// <summary>
        /// Whole days before today where the search window begins. A negative value moves the start
        /// to after today.
        /// </summary>
        [Category("Calendar")]
        [Description("The number of days in the past to return Calendar entries.")]
        public int DaysBackToReturn { get; set; }

        /// <summary>
        /// Whole days after today where the search window ends. The window is measured from
        /// midnight today, not the current time, because it is based on DateTime.Today.
        /// </summary>
        [Category("Calendar")]
        [Description("The number of days in the future to return Calendar entries.")]
        public int DaysForwardToReturn { get; set; }

        /// <summary>
        /// Expression for DataView.RowFilter. It is applied after all mailboxes are read, so it can
        /// only refer to columns of the staging table.
        /// </summary>
        [Category("Filter")]
        [Description("Filter the Results by this Expression (Datasource Columns Only).")]
        public string RowFilter { get; set; }

        /// <summary>
        /// Sort expression for DataView.Sort, applied together with RowFilter when rows are copied
        /// out.
        /// </summary>
        [Category("Filter")]
        [Description("Sort the Results by this Column (Datasource Columns Only).")]
        public string Sort { get; set; }

        /// <summary>
        /// The defaults give a window from 15 days before today to 15 days after, which fits in a
        /// single 90-day chunk.
        /// </summary>
        public ExchangeCalendarDataSourceReader()
        {
            DaysBackToReturn = 15;
            DaysForwardToReturn = 15;
        }

        /// <summary>
        /// Column names are looked up by reflection in GetDataTable, so they must match Appointment
        /// member names. Mailbox and the two body columns are mapped by hand instead.
        /// </summary>
        public override DataSchema GetDefaultDataSchema()
        {
            var dataTable = new DataTable
            {
                Columns = {
                    { "ItemId", typeof (string) },
                    { "EntryId", typeof (string) },

                    { "StartTime", typeof (DateTime) },
                    { "StartTimeZone", typeof (string) },
                    { "EndTime", typeof (DateTime) },
                    { "EndTimeZone", typeof (string) },

                    { "Importance", typeof (string) },
                    { "BusyStatus", typeof (string) }, 

                    { "Subject", typeof (string) },
                    { "Organizer", typeof(string) },

                    { "RequiredAttendees", typeof (string) },
                    { "OptionalAttendees", typeof (string) },
                    { "Resources", typeof (string) }, 

                    { "BodyHtmlText", typeof (string) },
                    { "BodyPlainText", typeof (string) },

                    { "Priority", typeof (string) },
                    { "Location", typeof (string) },

                    { "IsAllDayEvent", typeof (bool) },
                    { "TimeZone", typeof (string) },

                    { "Sensitivity", typeof (string) },
                    { "Categories", typeof (string) }, 

                    { "CreatedTime", typeof (DateTime) },
                    { "LastModifiedTime", typeof (DateTime) },
                    { "LastModifierName", typeof (string) }, 
                    { "IsPrivate", typeof (bool) },
                    
                    { "Mailbox", typeof (string) }
                }
            };

            // ItemId is the row key: it is required, unique and capped at 255 characters. EntryId
            // is also required and has the same length cap.
            dataTable.Columns["EntryId"].AllowDBNull = false;
            dataTable.Columns["ItemId"].AllowDBNull = false;
            dataTable.Columns["ItemId"].Unique = true;
            dataTable.Columns["ItemId"].MaxLength = 255;
            dataTable.Columns["EntryId"].MaxLength = 255;

            return new DataSchema(dataTable);
        }

        public override DataTableStore GetDataTable(DataTableStore dt)
        {
            Type itemType = typeof(Appointment);
            // Reads public instance properties of Appointment by column name. This is used for
            // every column that is not special-cased below.
            BindingFlags bindingFlags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.GetProperty;

            Service service = GetSerivce();

            // Translates each included schema column to its source-side name. That name then
            // selects both the property to request and the value to read.
            var schemaMapping = new DataSchemaMapping(SchemaMap, Side);
            // FindItem requests only ItemId. Every other property is fetched per appointment with
            // GetAppointment using propertyCol.
            var defaultProps = new List<PropertyPath> { ItemPropertyPath.ItemId };

            var propertyCol = new List<PropertyPath>();
            // Builds the property list once for all mailboxes. Mailbox is skipped because it is
            // filled from the loop variable, not from Exchange.
            foreach (DataSchemaItem dataSchemaItem in SchemaMap.GetIncludedColumns())
            {
                string columnName = schemaMapping.MapColumnToDestination(dataSchemaItem);

                if (columnName.Equals("Mailbox", StringComparison.OrdinalIgnoreCase))
                    continue;

                // The bodies are requested as raw MAPI properties rather than named appointment
                // properties: PR_HTML for the HTML body and PR_BODY for plain text.
                if (columnName.Equals("BodyHtmlText", StringComparison.OrdinalIgnoreCase))
                {
                    propertyCol.Add(MapiPropertyTag.PR_HTML);
                }
                else if (columnName.Equals("BodyPlainText", StringComparison.OrdinalIgnoreCase))
                {
                    propertyCol.Add(MapiPropertyTag.PR_BODY);
                }
                else
                {
                    // Other columns are looked up as public static fields of
                    // AppointmentPropertyPath, including inherited fields through
                    // FlattenHierarchy. A result that is not a PropertyPath is left out of the
                    // request.
                    var prop = typeof(AppointmentPropertyPath).InvokeMember(columnName, BindingFlags.Static | BindingFlags.Public | BindingFlags.GetField | BindingFlags.FlattenHierarchy, null, null, null) as PropertyPath;
                    if (prop != null)
                        propertyCol.Add(prop);
                }
            }

            // Rows are staged in a separate DataTable so that RowFilter and Sort can run through
            // its DataView before anything reaches dt.
            DataTable tempTable = dt.AsDataTableSchema(false);
            // Set when ContinueLoad asks to stop. It is checked by the chunk loop and again before
            // each mailbox.
            var loadStopped = false;
            foreach (string mailbox in Mailboxes)
            {
                if (loadStopped)
                    break;

                // With OAuth2, the same service impersonates each mailbox in turn and sends the
                // anchor-mailbox and server-affinity headers for it. These values are overwritten
                // on every iteration.
                if (OAuth2 != null)
                {
                    service.ExchangeImpersonation = new Identity(mailbox);
                    service.Headers["X-AnchorMailbox"] = mailbox;
                    service.Headers["X-PreferServerAffinity"] = "true";
                }

                try
                {
                    // Resolves the mailbox name first. A mailbox with no resolutions is skipped
                    // silently, and a ServiceRequestException with fault code
                    // ErrorNameResolutionNoResults is also swallowed below.
                    ResolveNamesResponse resolveNames = this.ExchangeRetryAction(() => service.ResolveNames(mailbox));

                    if (resolveNames.Resolutions.Count > 0)
                    {
                        // Example: DaysBackToReturn 100 and DaysForwardToReturn 100 give startDate
                        // today-100 and endDate today+100. The chunks are today-100 to today-10,
                        // today-10 to today+80, and today+80 to today+100 after clamping, so three
                        // calendar queries are made.
                        var startDate = DateTime.Today.AddDays(DaysBackToReturn * -1);
                        var endDate = DateTime.Today.AddDays(DaysForwardToReturn);

                        DateTime iterationEndDate = startDate.AddDays(90);
                        // Consecutive chunks share their boundary date, so an appointment can come
                        // back twice; this set keeps the first copy. It is created fresh for each
                        // mailbox.
                        var seenItemIds = new HashSet<string>();

                        while (true)
                        {
                            // Clamps the last chunk so that no query passes endDate.
                            if (iterationEndDate > endDate)
                                iterationEndDate = endDate;

                            IList<Item> items = GetResponse(service, defaultProps, (resolveNames), startDate, iterationEndDate);

                            if (items != null)
                            {
                                for (int i = 0; i < items.Count; i++)
                                {
                                    // Only Appointment results are used. HashSet.Add returns false
                                    // for an ItemId already seen in an earlier chunk of this
                                    // mailbox, so such items are skipped.
                                    if (items[i] is Appointment && seenItemIds.Add(items[i].ItemId.Id))
                                    {
                                        var newRow = tempTable.NewRow();

                                        // A second call per appointment loads the properties in
                                        // propertyCol, including the extended body properties
                                        // requested by MAPI tag.
                                        var appointment = this.ExchangeRetryAction(() => service.GetAppointment(items[i].ItemId, propertyCol));

                                        foreach (DataSchemaItem dataSchemaItem in SchemaMap.GetIncludedColumns())
                                        {
                                            string columnName = schemaMapping.MapColumnToDestination(dataSchemaItem);

                                            // Mailbox holds the mailbox string from the configured
                                            // list, not the resolved address.
                                            if (columnName.Equals("Mailbox", StringComparison.OrdinalIgnoreCase))
                                            {
                                                newRow[dataSchemaItem.ColumnName] = DataSchemaTypeConverter.ConvertTo(mailbox, dataSchemaItem.DataType);
                                                continue;
                                            }
                                            else if (columnName.Equals("EntryId", StringComparison.OrdinalIgnoreCase))
                                            {
                                                // EntryId and ItemId arrive Base64-encoded. Both are
                                                // decoded to bytes and passed through ToString
                                                // before conversion to the column type.
                                                byte[] bytes = Convert.FromBase64String(appointment.EntryId);
                                                newRow[dataSchemaItem.ColumnName] = DataSchemaTypeConverter.ConvertTo(ToString(bytes), dataSchemaItem.DataType);
                                                continue;
                                            }
                                            else if (columnName.Equals("ItemId", StringComparison.OrdinalIgnoreCase))
                                            {
                                                byte[] bytes = Convert.FromBase64String(appointment.ItemId.Id);
                                                newRow[dataSchemaItem.ColumnName] = DataSchemaTypeConverter.ConvertTo(ToString(bytes), dataSchemaItem.DataType);
                                                continue;
                                            }
                                            else if (columnName.Equals("BodyHtmlText", StringComparison.OrdinalIgnoreCase))
                                            {
                                                // The HTML body comes as Base64 bytes and is decoded
                                                // as UTF-8. When the property is missing, the cell
                                                // stays unset.
                                                var extProp = appointment.ExtendedProperties[MapiPropertyTag.PR_HTML];

                                                if (extProp != null)
                                                {
                                                    var bytes = Convert.FromBase64String(extProp.Value);
                                                    newRow[dataSchemaItem.ColumnName] = DataSchemaTypeConverter.ConvertTo(Encoding.UTF8.GetString(bytes), dataSchemaItem.DataType);
                                                }
                                                continue;
                                            }
                                            else if (columnName.Equals("BodyPlainText", StringComparison.OrdinalIgnoreCase))
                                            {
                                                // The plain-text body value is used as returned,
                                                // with no decoding.
                                                var extProp = appointment.ExtendedProperties[MapiPropertyTag.PR_BODY];

                                                if (extProp != null)
                                                {
                                                    newRow[dataSchemaItem.ColumnName] = DataSchemaTypeConverter.ConvertTo(extProp.Value, dataSchemaItem.DataType);
                                                }
                                                continue;
                                            }

                                            // Reads the Appointment property whose name equals the
                                            // column name. The result goes through ValueOrDbNull,
                                            // and only a null from it leaves the cell unset.
                                            object value = ValueOrDbNull(itemType.InvokeMember(columnName, bindingFlags, null, appointment, null));

                                            if (value == null)
                                                continue;

                                            IList<string> strings;
                                            // The checks that follow flatten Exchange types into
                                            // values the schema converter accepts: string lists
                                            // become arrays, time zones become their Id, and
                                            // attendees and mailboxes become e-mail addresses.
                                            if ((strings = value as IList<string>) != null)
                                            {
                                                newRow[dataSchemaItem.ColumnName] = DataSchemaTypeConverter.ConvertTo(strings.ToArray(), dataSchemaItem.DataType);
                                                continue;
                                            }

                                            TimeZoneDefinition timeZone;
                                            if ((timeZone = value as TimeZoneDefinition) != null)
                                            {
                                                newRow[dataSchemaItem.ColumnName] = DataSchemaTypeConverter.ConvertTo(timeZone.Id, dataSchemaItem.DataType);
                                                continue;
                                            }

                                            Attendee attendee;
                                            if ((attendee = value as Attendee) != null)
                                            {
                                                newRow[dataSchemaItem.ColumnName] = DataSchemaTypeConverter.ConvertTo(attendee.Mailbox.EmailAddress, dataSchemaItem.DataType);
                                                continue;
                                            }

                                            IList<Attendee> attendees;
                                            if ((attendees = value as IList<Attendee>) != null)
                                            {
                                                // Each attendee contributes its e-mail address, or
                                                // its display name when the address is null. An
                                                // empty list leaves the cell unset.
                                                string[] toCvt = attendees.Select(p => p.Mailbox?.EmailAddress ?? p.Mailbox?.OriginalDisplayName).ToArray();
                                                if (toCvt.Length > 0)
                                                {
                                                    newRow[dataSchemaItem.ColumnName] = DataSchemaTypeConverter.ConvertTo(toCvt, dataSchemaItem.DataType);
                                                    continue;
                                                }
                                                continue;
                                            }

                                            Mailbox mailboxValue;
                                            if ((mailboxValue = (value as Mailbox)) != null)
                                            {
                                                newRow[dataSchemaItem.ColumnName] = DataSchemaTypeConverter.ConvertTo(mailboxValue.EmailAddress, dataSchemaItem.DataType);
                                                continue;
                                            }

                                            IList<Mailbox> mailboxes;
                                            if ((mailboxes = value as IList<Mailbox>) != null)
                                            {
                                                // Mailbox lists use the same fallback: address
                                                // first, then display name. An empty list writes
                                                // nothing.
                                                string[] toCvt = mailboxes.Select(p => p.EmailAddress ?? p.OriginalDisplayName).ToArray();
                                                if (toCvt.Length > 0)
                                                {
                                                    newRow[dataSchemaItem.ColumnName] = DataSchemaTypeConverter.ConvertTo(toCvt, dataSchemaItem.DataType);
                                                    continue;
                                                }
                                                continue;
                                            }

                                            // Any remaining value is handed to the converter
                                            // unchanged.
                                            newRow[dataSchemaItem.ColumnName] = DataSchemaTypeConverter.ConvertTo(value, dataSchemaItem.DataType);
                                        }

                                        tempTable.Rows.Add(newRow);

                                        // When ContinueLoad returns false, reading stops: no
                                        // later chunks or mailboxes are read.
                                        if (dt.ContinueLoad != null)
                                        {
                                            // ContinueLoad sees the count of staged rows, before
                                            // RowFilter has removed any.
                                            if (dt.ContinueLoad(tempTable.Rows.Count) == false)
                                            {
                                                loadStopped = true;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }

                            // The loop stops once a chunk reaches endDate or the load was
                            // stopped. Otherwise the next chunk starts where this one ended.
                            if (loadStopped || iterationEndDate >= endDate)
                                break;

                            startDate = iterationEndDate;
                            iterationEndDate = iterationEndDate.AddDays(90);
                        }
                    }
                }
                catch (ServiceRequestException ex)
                {
                    // Name-resolution misses are ignored entirely. Other faults are logged with
                    // the mailbox; if FailOnMailboxAccessError is set, they stop the whole load.
                    // Otherwise the next mailbox is read, and rows already staged from this
                    // mailbox stay.
                    if (ex.FaultCode != "ErrorNameResolutionNoResults")
                    {
                        LogEvent(LogSeverity.Error, "ExchangeCalendarDataSourceReader", ex.Message, ex.ToString(), mailbox);
                        if (FailOnMailboxAccessError) throw new ApplicationException(string.Format("Error accessing the Mailbox '{0}'\r\n\r\n{1}\r\n", mailbox, ex.FaultString), ex);
                    }
                }
                catch (Exception ex)
                {
                    // Any other error is logged and follows the same FailOnMailboxAccessError
                    // rule. This includes the ArgumentException that GetResponse throws when no
                    // calendar folder is found.
                    LogEvent(LogSeverity.Error, "ExchangeCalendarDataSourceReader", ex.Message, ex.ToString(), mailbox);
                    if (FailOnMailboxAccessError) throw new ApplicationException(string.Format("Error accessing the Mailbox '{0}'\r\n", mailbox), ex);
                }
            }

            // RowFilter and Sort apply to all mailboxes together, so the sort order spans every
            // mailbox rather than each one separately.
            var view = tempTable.DefaultView;

            view.RowFilter = RowFilter;
            view.Sort = Sort;

            foreach (DataRowView rowView in view)
            {
                DataTableStoreRow row = dt.NewRow();
                foreach (DataColumn dataColumn in tempTable.Columns)
                {
                    row[dataColumn.ColumnName] = rowView[dataColumn.ColumnName];
                }

                // Stops copying as soon as the store reports ABORT from Rows.Add. The remaining
                // filtered rows are dropped.
                if (dt.Rows.Add(row) == DataTableStore.ABORT)
                    break;
            }

            return dt;
        }

        private IList<Item> GetResponse(Service service, IList<PropertyPath> pCol, ResolveNamesResponse resolveNames, DateTime startDate, DateTime endDate)
        {
            // Uses only the first resolution for the name, then asks for that mailbox's calendar
            // folder.
            Mailbox mailbox = resolveNames.Resolutions[0].Mailbox;
            var targetFolderIds = new List<FolderId> { new StandardFolderId(StandardFolder.Calendar, mailbox) };

            IList<FolderInfoResponse> infoResponses = service.GetFolders(targetFolderIds);

            // An empty response and an empty folder list both throw ArgumentException, which the
            // caller logs per mailbox.
            if (infoResponses.Count == 0)
                throw new ArgumentException("Mailbox returns no folders of type StandardFolder.Calendar");

            IList<Folder> folders = infoResponses[0].Folders;

            if (folders.Count == 0)
                throw new ArgumentException("Mailbox returns no folders of type StandardFolder.Calendar");

            FolderId calendarFolder = folders[0].FolderId;

            FindItemResponse response = null;

            // When ByCategory is set, a restriction replaces the calendar view. Items must start
            // at or after startDate, end at or before endDate, and carry the category.
            if (!string.IsNullOrEmpty(this.ByCategory))
            {
                var and = new And(
                        new IsGreaterThanOrEqualTo(AppointmentPropertyPath.StartTime, startDate),
                        new IsLessThanOrEqualTo(AppointmentPropertyPath.EndTime, endDate),
                        new IsEqualTo(ItemPropertyPath.Categories, this.ByCategory)
                    );

                response = this.ExchangeRetryAction(() => service.FindItem(calendarFolder, pCol, and));
            }
            else
            {
                // Without a category, a CalendarView bounded by the chunk dates is used.
                var calendarView = new CalendarView(startDate, endDate);
                response = this.ExchangeRetryAction(() => service.FindItem(calendarFolder, pCol, calendarView));
            }

            // The items carry only the properties in pCol, which GetDataTable sets to ItemId.
            return response.Items;
        }

        public override void Initialize(List<ProviderParameter> parameters)
        {
            var unused = new List<ProviderParameter>();
            foreach (var p in parameters)
            {
                switch (p.Name)
                {
                    case "DaysBackToReturn":
                        {
                            int v;
                            // A value that does not parse as an integer leaves the current setting
                            // unchanged.
                            if (int.TryParse(p.Value, out v))
                                DaysBackToReturn = v;
                        }
                        break;
                    case "DaysForwardToReturn":
                        {
                            int v;
                            if (int.TryParse(p.Value, out v))
                                DaysForwardToReturn = v;
                        }
                        break;
                    // Sort and RowFilter are taken verbatim; they are only evaluated when the
                    // DataView applies them in GetDataTable.
                    case "Sort":
                        Sort = p.Value;
                        break;
                    case "RowFilter":
                        RowFilter = p.Value;
                        break;
                    default:
                        unused.Add(p);
                        break;
                }
            }
            // The full list, including the calendar keys, is still passed to the base reader for
            // its own settings.
            base.Initialize(parameters);
        }

        public override List<ProviderParameter> GetInitializationParameters()
        {
            // Appends the four calendar settings under the same names that Initialize reads, so
            // saved parameters restore the reader.
            List<ProviderParameter> parameters = base.GetInitializationParameters();
            parameters.Add(new ProviderParameter("DaysBackToReturn", DaysBackToReturn.ToString(), GetConfigKey("DaysBackToReturn")));
            parameters.Add(new ProviderParameter("DaysForwardToReturn", DaysForwardToReturn.ToString(), GetConfigKey("DaysForwardToReturn")));
            parameters.Add(new ProviderParameter("Sort", Sort, GetConfigKey("Sort")));
            parameters.Add(new ProviderParameter("RowFilter", RowFilter, GetConfigKey("RowFilter")));
            return parameters;
        }
    }
}
