/*
 * Writes synchronization changes to an OData service over HTTP. Execute must run first: it stores
 * the reader, builds the schema mapping, the binding lookup and the entity URL format, then runs
 * adds, updates and deletes in that order. Each item goes through the automation hooks and is
 * turned into a dictionary that is sent as JSON by POST or PATCH, or removed by DELETE. Bound
 * columns become "@odata.bind" reference URLs, and Date values become yyyy-MM-dd strings. Headers
 * live on the shared request helper, so the If-Match header is set or removed before every write,
 * and progress is reported after every item.
 */
namespace Belverel.DataSync.Providers.OData
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using Engine;
    using Interfaces;

    public class ODataDefaultDataSourceWriter : DataWriterProviderBase
    {
        /// <summary>
        /// Set or removed on the shared request helper before each write, so an ETag from one item
        /// never carries over to the next request.
        /// </summary>
        private const string ETAG_IF_MATCH = "If-Match";

        /// <summary>
        /// Assigned by Execute and null when the reader is not an ODataDataSourceReader; every
        /// write method dereferences it, so Execute must have run first.
        /// </summary>
        public ODataDataSourceReader DataSourceReader { get; private set; }

        private DataSchemaMapping Mapping { get; set; }

        /// <summary>
        /// Built in Execute from the reader's bindings and keyed by column name, compared without
        /// regard to case.
        /// </summary>
        private Dictionary<string, ODataColumnBinding> BindingMapping { get; set; }

        /// <summary>
        /// Headers added or removed through this helper persist across items because the helper
        /// belongs to the reader.
        /// </summary>
        private HttpWebRequestHelper RequestHelper => DataSourceReader.WebRequestService;

        /// <summary>
        /// The entity URL convention with "entity" replaced by 0 and "key" by 1, ready for
        /// string.Format; for example "{entity}({key})" becomes "{0}({1})".
        /// </summary>
        private string EntityUrlConventionFormat { get; set; }

        /// <summary>
        /// Add Items to the Data Source
        /// </summary>
        /// <param name="items"></param>
        /// <param name="status"></param>
        public override void AddItems(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {
            if (items == null)
                return;

            var stepCounter = 0;

            // The collection URL is ServiceUrl combined with the entity set name, or with
            // ServiceAppendUrl after its {entity} placeholder is filled in.
            var targetUrl = RequestHelper.CombinePaths(new[]
                                                       {
                                                           DataSourceReader.ServiceUrl,
                                                           ExpandServiceAppendUrl(DataSourceReader.ServiceAppendUrl, DataSourceReader.Entity)
                                                       });

            // Kept without the query string so ParseEntityIdValue can strip exactly this prefix
            // from the OData-EntityId response header.
            var entityIdUrl = targetUrl;

            if (DataSourceReader.IncludeUriAdditionalParameterInWrite &&
                !string.IsNullOrEmpty(DataSourceReader.UriAdditionalParameter))
            {
                targetUrl = $"{targetUrl}?{DataSourceReader.UriAdditionalParameter}";
            }

            foreach (var item in items)
            {
                if (!status.ContinueProcessing)
                    break;

                // Credentials are reapplied for every item before any request is made.
                DataSourceReader.ApplyCredentials();

                // The wrapper goes to the hooks and the mapping, while ClearSyncStatus receives
                // the original item.
                var current = new DataCompareItemInvariant(item);

                try
                {
                    //Allow Prevent and Handle Events
                    Automation?.BeforeAddItem(this, current, null);

                    // BeforeAddItem can clear Sync to skip the item, and a skipped item still
                    // advances progress in the finally block.
                    if (current.Sync)
                    {
                        var currentItemObject = new Dictionary<string, object>();

                        ProcessAddItem(Mapping, current, (dcci, columnName, value) =>
                        {
                            if (BindingMapping.ContainsKey(columnName))
                            {
                                if (value != null)
                                {
                                    var targetPropertyName = BindingMapping[columnName].ColumnTargetProperty;

                                    if (string.IsNullOrEmpty(targetPropertyName))
                                    {
                                        targetPropertyName = columnName; //Fallback to Column Name
                                    }

                                    currentItemObject[$"{ApplyODataBind(targetPropertyName)}"] = RequestHelper.CombinePaths(new[]
                                                                                            {
                                                                                                DataSourceReader.ServiceUrl,
                                                                                                string.Format(EntityUrlConventionFormat,BindingMapping[columnName].ColumnNavigationProperty,value)
                                                                                            });

                                }
                                return;
                            }

                            // Date values are written date-only with the invariant culture, so the
                            // output does not depend on the machine's locale.
                            if (value != null && value is Date date)
                            {
                                currentItemObject[columnName] = date.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                                return;
                            }

                            currentItemObject[columnName] = value;
                        });

                        // When no column produced an entry, nothing is posted and AfterAddItem and
                        // ClearSyncStatus are skipped, so the item keeps its sync status.
                        if (currentItemObject.Keys.Any())
                        {
                            // A create sends no If-Match, so any ETag left over from an earlier
                            // update or delete is cleared here.
                            RequestHelper.RemoveRequestHeader(ETAG_IF_MATCH);

                            RequestHelper.PostRequestAsString(RequestHelper.ToJsonString(currentItemObject),
                                "application/json",
                                targetUrl);

                            object generatedKey = null;

                            // The header holds the new entity's URL, which is reduced to the bare
                            // key and converted to the reader's key type. For example, entityIdUrl
                            // U with a header of U(42) gives "42". Without the header,
                            // AfterAddItem receives a null key.
                            if (RequestHelper.ResponseHeaders.TryGetValue("OData-EntityId", out var possibleKey))
                            {
                                //OData-EntityId gives us the Generated ID Does not work for compound keys.
                                generatedKey = DataSchemaTypeConverter.ConvertTo(ParseEntityIdValue(entityIdUrl, possibleKey), DataTypeConverter.GetType(DataSourceReader.EntityKeyTypeName));
                            }

                            Automation?.AfterAddItem(this, current, generatedKey);
                            ClearSyncStatus(item);
                        }
                    }
                }
                catch (WebException e)
                {
                    // The hook runs first, then HandleError either rethrows or logs the response
                    // body.
                    Automation?.ErrorItem(this, current, null, e);
                    HandleError(status, e);
                }
                catch (Exception e)
                {
                    Automation?.ErrorItem(this, current, null, e);
                    // Any other failure is logged and the loop moves on when FailOnError is false;
                    // otherwise it is rethrown after the hook has run.
                    if (!status.FailOnError)
                    {
                        status.LogMessage(e.Message);
                    }

                    if (status.FailOnError)
                        throw;
                }
                finally
                {
                    // Runs in finally, so skipped, failed and written items each advance the
                    // counter.
                    status.Progress(items.Count, ++stepCounter);
                }
            }

            // Reports completion with the full count even when the loop stopped early.
            status.Progress(items.Count, items.Count);
        }

        /// <summary>
        /// Update Items in the Data Source
        /// </summary>
        /// <param name="items"></param>
        /// <param name="status"></param>
        public override void UpdateItems(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {
            if (items == null)
                return;

            var stepCounter = 0;

            foreach (var item in items)
            {
                if (!status.ContinueProcessing)
                    break;

                DataSourceReader.ApplyCredentials();

                var current = new DataCompareItemInvariant(item);
                // Target identifier 0 is the entity key used in URLs; identifier 1, read below, is
                // the ETag.
                var key = current.GetTargetIdentifier<string>();

                try
                {
                    //Allow Prevent and Handle Events
                    Automation?.BeforeUpdateItem(this, current, null);

                    if (current.Sync)
                    {
                        var currentItemObject = new Dictionary<string, object>();

                        ProcessUpdateItem(Mapping, current, (dcci, columnName, value) =>
                        {
                            // The key column is never sent in the PATCH body because the key is
                            // part of the URL; this comparison is case-sensitive, unlike the
                            // binding lookup.
                            if (columnName.Equals(DataSourceReader.EntityKey))
                                return;

                            if (BindingMapping.ContainsKey(columnName))
                            {
                                var targetPropertyName = BindingMapping[columnName].ColumnTargetProperty;

                                if (string.IsNullOrEmpty(targetPropertyName))
                                {
                                    targetPropertyName = columnName; //Fallback to Column Name
                                }

                                // A null bound value removes the link at once with a DELETE on the
                                // navigation property's $ref, before any PATCH of the remaining
                                // columns. If-Match is cleared first so the item's ETag is not
                                // sent with that request.
                                if (value == null)
                                {
                                    RequestHelper.RemoveRequestHeader(ETAG_IF_MATCH);
                                    DeleteRelationship(key,targetPropertyName);
                                    return;
                                }

                                currentItemObject[$"{ApplyODataBind(targetPropertyName)}"] = RequestHelper.CombinePaths(new[]
                                    {
                                        DataSourceReader.ServiceUrl,
                                        string.Format(EntityUrlConventionFormat,BindingMapping[columnName].ColumnNavigationProperty,value)
                                    });
                                return;
                            }

                            if (value != null && value is Date date)
                            {
                                currentItemObject[columnName] = date.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                                return;
                            }

                            currentItemObject[columnName] = value;
                        });

                        // The PATCH is skipped when nothing is left to send, but unlike adds,
                        // AfterUpdateItem and ClearSyncStatus still run below.
                        if (currentItemObject.Keys.Any())
                        {
                            var targetUrl = RequestHelper.CombinePaths(new[]
                                                                       {
                                                                           DataSourceReader.ServiceUrl,
                                                                           ExpandServiceAppendUrl(DataSourceReader.ServiceAppendUrl, GetEntityUrlPart(key))
                                                                       });

                            if (DataSourceReader.IncludeUriAdditionalParameterInWrite &&
                                !string.IsNullOrEmpty(DataSourceReader.UriAdditionalParameter))
                            {
                                targetUrl = $"{targetUrl}?{DataSourceReader.UriAdditionalParameter}";
                            }

                            var payload = RequestHelper.ToJsonString(currentItemObject);

                            // When the item carries an ETag, it is sent as If-Match so the server
                            // can refuse the change if the entity changed since it was read.
                            var etag = current.GetTargetIdentifier<string>(1);

                            if (!string.IsNullOrEmpty(etag))
                            {
                                RequestHelper.AddRequestHeader(ETAG_IF_MATCH, etag);
                            }
                            else
                            {
                                RequestHelper.RemoveRequestHeader(ETAG_IF_MATCH);
                            }

                            RequestHelper.PatchRequestAsString(payload, "application/json", targetUrl);
                        }

                        Automation?.AfterUpdateItem(this, current, null);
                        ClearSyncStatus(item);
                    }
                }
                catch (WebException e)
                {
                    // Unlike adds, the error hook here receives the item's key.
                    Automation?.ErrorItem(this, current, key, e);
                    HandleError(status, e);
                }
                catch (Exception e)
                {
                    Automation?.ErrorItem(this, current, key, e);
                    if (!status.FailOnError)
                    {
                        status.LogMessage(e.Message);
                    }

                    if (status.FailOnError)
                        throw;
                }
                finally
                {
                    status.Progress(items.Count, ++stepCounter);
                }
            }

            status.Progress(items.Count, items.Count);
        }

        public override void DeleteItems(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {
            if (items == null)
                return;

            var stepCounter = 0;

            foreach (var item in items)
            {
                if (!status.ContinueProcessing)
                    break;

                DataSourceReader.ApplyCredentials();

                var current = new DataCompareItemInvariant(item);
                var key = current.GetTargetIdentifier<string>();

                try
                {
                    //Allow Prevent and Handle Events
                    Automation?.BeforeDeleteItem(this, current, null);

                    if (current.Sync)
                    {
                        var targetUrl = RequestHelper.CombinePaths(new[]
                                                                   {
                                                                       DataSourceReader.ServiceUrl,
                                                                       ExpandServiceAppendUrl(DataSourceReader.ServiceAppendUrl, GetEntityUrlPart(key))
                                                                   });

                        if (DataSourceReader.IncludeUriAdditionalParameterInWrite &&
                            !string.IsNullOrEmpty(DataSourceReader.UriAdditionalParameter))
                        {
                            targetUrl = $"{targetUrl}?{DataSourceReader.UriAdditionalParameter}";
                        }

                        // The same ETag rule as in updates: a non-empty identifier 1 becomes
                        // If-Match, otherwise the header is cleared.
                        var etag = current.GetTargetIdentifier<string>(1);

                        if (!string.IsNullOrEmpty(etag))
                        {
                            RequestHelper.AddRequestHeader(ETAG_IF_MATCH, etag);
                        }
                        else
                        {
                            RequestHelper.RemoveRequestHeader(ETAG_IF_MATCH);
                        }

                        // The DELETE carries no body and targets the single entity URL built from
                        // the key.
                        RequestHelper.DeleteRequestAsString((string)null, "application/json", targetUrl);

                        Automation?.AfterDeleteItem(this, current, null);
                        ClearSyncStatus(item);
                    }
                }
                catch (WebException e)
                {
                    Automation?.ErrorItem(this, current, key, e);
                    HandleError(status, e);
                }
                catch (Exception e)
                {
                    Automation?.ErrorItem(this, current, key, e);
                    if (!status.FailOnError)
                    {
                        status.LogMessage(e.Message);
                    }

                    if (status.FailOnError)
                        throw;
                }
                finally
                {
                    status.Progress(items.Count, ++stepCounter);
                }
            }

            status.Progress(items.Count, items.Count);
        }

        /// <summary>
        /// Builds ServiceUrl plus the entity URL for the key, the relationship name and "$ref", the
        /// OData reference endpoint, so only the link is deleted and not the related entity. The
        /// request uses whatever headers are on the helper, so callers clear If-Match first.
        /// </summary>
        public void DeleteRelationship(object key, string relationship)
        {
            var targetUrl = RequestHelper.CombinePaths(new[]
                                                       {
                                                           DataSourceReader.ServiceUrl,
                                                           ExpandServiceAppendUrl(DataSourceReader.ServiceAppendUrl, GetEntityUrlPart(key)),
                                                            relationship,
                                                            "$ref"
                                                       });

            RequestHelper.DeleteRequestAsString((string)null, "application/json", targetUrl);
        }

        /// <summary>
        /// Running this again on its own result is harmless, because a name that already ends with
        /// the suffix is returned unchanged, and null is returned as null.
        /// </summary>
        public string ApplyODataBind(string name)
        {
            if (name == null) return name;
            if (name.EndsWith("@odata.bind")) return name;
            return name + "@odata.bind";
        }

        /// <summary>
        /// Provider is the entry point
        /// </summary>
        /// <param name="addItems"></param>
        /// <param name="updateItems"></param>
        /// <param name="deleteItems"></param>
        /// <param name="reader"></param>
        /// <param name="status"></param>
        public override void Execute(List<DataCompareItem> addItems, List<DataCompareItem> updateItems, List<DataCompareItem> deleteItems, IDataSourceReader reader, IDataSynchronizationStatus status)
        {
            // When the reader is not an OData reader, the whole method does nothing.
            DataSourceReader = reader as ODataDataSourceReader;

            if (DataSourceReader != null)
            {
                Mapping = new DataSchemaMapping(SchemaMap, DataCompare);

                // ToDictionary throws if two bindings share a column name, ignoring case.
                BindingMapping = DataSourceReader.Bindings.ToDictionary(k => k.ColumnName, StringComparer.OrdinalIgnoreCase);

                EntityUrlConventionFormat = DataSourceReader.EntityUrlItemConvention;

                //Turn the entity and key placeholders into format indexes
                EntityUrlConventionFormat = EntityUrlConventionFormat.Replace("entity", "0");
                EntityUrlConventionFormat = EntityUrlConventionFormat.Replace("key", "1");

                // Each phase checks ContinueProcessing, so a stop requested during adds also skips
                // updates and deletes.
                if (addItems != null && status.ContinueProcessing)
                    AddItems(addItems, status);

                if (updateItems != null && status.ContinueProcessing)
                    UpdateItems(updateItems, status);

                if (deleteItems != null && status.ContinueProcessing)
                    DeleteItems(deleteItems, status);
            }
        }

        /// <summary>
        /// Strips the request url and surrounding brackets from an entity id value.
        /// </summary>
        /// <param name="requestUrlSegment"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        private string ParseEntityIdValue(string requestUrlSegment, string value)
        {
            // Recursively strips the request URL prefix, then leading "(" and trailing ")" one at
            // a time. For example, U(42) becomes (42), then 42), then 42. A quoted key such as
            // ('abc') ends as 'abc'.
            if (string.IsNullOrEmpty(value))
                return value;

            if (value.StartsWith(requestUrlSegment))
                return ParseEntityIdValue(requestUrlSegment, value.Substring(requestUrlSegment.Length));

            if (value.StartsWith("("))
                return ParseEntityIdValue(requestUrlSegment, value.Substring(1));

            if (value.EndsWith(")"))
                return ParseEntityIdValue(requestUrlSegment, value.Substring(0, value.Length - 1));

            return value;
        }

        private string GetEntityUrlPart(object value)
        {
            // Fills {0} with the entity set name and {1} with the key, using the format prepared
            // in Execute.
            return string.Format(EntityUrlConventionFormat, DataSourceReader.Entity, value);
        }

        private string ExpandServiceAppendUrl(string serviceAppendUrl, string entity)
        {
            // For example, the template "api/{entity}" with "Customers(5)" gives
            // "api/Customers(5)"; a template without the placeholder is returned unchanged.
            if (!string.IsNullOrEmpty(serviceAppendUrl))
            {
                return serviceAppendUrl.Replace("{entity}", entity);
            }
            return entity;
        }

        private void HandleError(IDataSynchronizationStatus status, WebException e)
        {
            // With FailOnError set, the exception propagates to the caller and ends the batch.
            if (status.FailOnError)
                throw e;

            // When there is a response, the message is logged together with the response body, and
            // only when that body is non-empty.
            if (e.Response != null)
            {
                using (Stream stream = e.Response.GetResponseStream())
                {
                    if (stream != null)
                    {
                        using (var sr = new StreamReader(stream))
                        {
                            var text = sr.ReadToEnd();
                            if (!string.IsNullOrEmpty(text))
                            {
                                status.LogMessage(e.Message + Environment.NewLine + text);
                            }
                        }
                    }
                }
            }
            else
            {
                if (!status.FailOnError)
                {
                    status.LogMessage(e.Message);
                }
            }
        }
    }
}
