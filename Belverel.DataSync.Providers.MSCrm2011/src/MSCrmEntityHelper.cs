/*
 * Creates a custom entity in a Dynamics CRM 2011 organization from a destination data schema, then
 * adds one attribute and one main-form row for each mapped column. CreateEntity first loads the
 * private connection fields through InitializeFromRegistryItem, builds a service proxy, and
 * deletes any existing entity of the same logical name only when asked to. It then creates the
 * entity with a text primary attribute and issues one create-attribute request per remaining
 * column, choosing the metadata type from the column's .NET type name. While doing so it gathers
 * detached row XML from CreateRowNode, which UpdateCrmForm appends to the entity's main form once
 * every attribute exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Client;
using Microsoft.Xrm.Sdk.Metadata;
using Microsoft.Xrm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Query;
using Belverel.DataSync;
using Belverel.DataSync.Interfaces;

// ReSharper disable once CheckNamespace
namespace Belverel.DataSync.Providers.MSCrm2011
{
    /// <summary>
    /// Holds connection settings in instance fields between calls, so an instance carries whatever
    /// the last registry item supplied.
    /// </summary>
    public class MSCrmEntityHelper
    {
        /// <summary>
        /// Set by InitializeFromRegistryItem by parsing the "CrmAuthenticationProvider" parameter
        /// as an enum name.
        /// </summary>
        private MsCrmAuthProvider _crmAuthenticationProvider;
        /// <summary>
        /// Raw parameter values; the password stays as stored and is only passed through
        /// securityService.DecyptValue when the server configuration is built.
        /// </summary>
        private string _crmServerUrl, _domain, _organisation, _password, _username;
       
        /// <summary>
        /// Returns the entityName argument unchanged, not the prefixed logical name. Throws
        /// ApplicationException when the entity exists and deleteBeforeCreate is false. Labels are
        /// all created with language code 1033.
        /// </summary>
        public string CreateEntity(IDataSourceSecurityService securityService, ConnectionRegistryItem connectionItem, DataSchema destinationSchema, string schemaName, string entityName, string entityPluralName, string primaryAttributeName, bool deleteBeforeCreate)
        {
            // Range applied to every attribute built from System.Decimal or System.Double columns.
            const long maxDecimalValue = 100000000000;
            const long minDecimalValue = -100000000000;

            // Must run before the configuration is built, because that call reads the fields this
            // fills.
            InitializeFromRegistryItem(connectionItem);
            
            var config = MSCrmServerConnection.GetServerConfiguration(_username, _domain, securityService.DecyptValue(_password), _crmServerUrl, _crmAuthenticationProvider, _organisation);
            // For example, schemaName "new" and entityName "Invoice" give "new_invoice", which is
            // used for the existence check, the delete and the form update.
            var entityLogical = string.Format("{0}_{1}", schemaName, entityName).ToLower();

            // This one proxy is shared by the delete, entity, attribute and form requests below.
            var proxy = new OrganizationServiceProxy(config.OrganizationUri, config.HomeRealmUri, config.Credentials, config.DeviceCredentials) {Timeout = config.Timeout};
           
            // The existence test is an exact, case-sensitive match against the entity list, so it
            // relies on the lower-cased logical name built above.
            var exists = MSCrmSchemaHelper.GetEntites(new MsCrmConnection(() => config, () => _crmServerUrl, () => _organisation)).Contains(entityLogical);

            // Refuses to overwrite: an existing entity is only replaced when the caller asked for
            // deletion first.
            if (!deleteBeforeCreate & exists)
            {
                throw new ApplicationException(string.Format("The entity {0} already exists in the target CRM Org and you have chosen not to delete it first.", entityLogical));
            } 

            if (deleteBeforeCreate)
            {
                // When deletion is requested but the entity is absent, the code goes straight to
                // creation.
                if (exists)
                {
                    var delete = new DeleteEntityRequest
                    {
                        LogicalName = entityLogical
                    };
                    MsCrmRetry.ExecuteQueryWithIncrementalRetry(proxy, delete);
                }
            }

            // The primary attribute's schema name is prefixed ("new_name" for schemaName "new" and
            // primaryAttributeName "name") while its logical name is left as given. Its display
            // name comes from the schema item for that column, so the schema must contain
            // primaryAttributeName.
            var createRequest = new CreateEntityRequest
            {
                Entity = new EntityMetadata
                {
                    SchemaName = entityLogical,
                    DisplayName = new Label(entityName, 1033),
                    DisplayCollectionName = new Label(entityPluralName, 1033),
                    OwnershipType = OwnershipTypes.UserOwned,
                    IsActivity = false
                },
                PrimaryAttribute = new StringAttributeMetadata
                {
                    LogicalName = primaryAttributeName,
                    SchemaName = string.Format("{0}_{1}", schemaName, primaryAttributeName),
                    RequiredLevel = new AttributeRequiredLevelManagedProperty(AttributeRequiredLevel.None),
                    MaxLength = 100,
                    Format = StringFormat.Text,
                    DisplayName = new Label(destinationSchema.GetDataSchemaItem(primaryAttributeName).ColumnDisplayNameA, 1033)
                }
            };

            // The entity must exist before any CreateAttributeRequest below can target it.
            var response = MsCrmRetry.ExecuteQueryWithIncrementalRetry(proxy, createRequest);

            //Build Form Control Layout
            var rowElements = new List<XmlElement>();

            // Each qualifying column yields one attribute request, sent immediately, and one form
            // row collected for later.
            foreach (var dataSchemaItem in destinationSchema.Map)
            {
                // Skips the primary attribute (already created), the column named "<entityName>id"
                // compared case-insensitively (for "Invoice" that is "InvoiceId" or "invoiceid"),
                // and every Guid-typed column.
                if (dataSchemaItem.ColumnNameA != primaryAttributeName
                    && dataSchemaItem.ColumnNameA.ToLower() != string.Format("{0}id", entityName).ToLower()
                    && dataSchemaItem.DataType.FullName != "System.Guid")
                {

                    // Same target name as entityLogical, rebuilt from the same parts.
                    var createAttributeRequest = new CreateAttributeRequest
                    {
                        EntityName = string.Format("{0}_{1}", schemaName, entityName).ToLower(),
                    };

                    // Dispatches on the full .NET type name; any name not listed falls to the
                    // string/memo branch in default.
                    switch (dataSchemaItem.DataType.FullName)
                    {
                        // Booleans become a two-option set with "No" = 0 and "Yes" = 1 and no
                        // default value.
                        case "System.Boolean":
                            createAttributeRequest.Attribute = new BooleanAttributeMetadata
                            {
                                // Set base properties
                                LogicalName = dataSchemaItem.ColumnNameA,
                                SchemaName = string.Format("{0}_{1}", schemaName, dataSchemaItem.ColumnNameA),
                                DisplayName = new Label(dataSchemaItem.ColumnNameA, 1033),
                                RequiredLevel = new
                                    AttributeRequiredLevelManagedProperty(AttributeRequiredLevel.None),
                                IsAuditEnabled = new BooleanManagedProperty(false),
                                // Set extended properties
                                OptionSet = new BooleanOptionSetMetadata(
                                    new OptionMetadata(new Label("No", 1033), 0),
                                    new OptionMetadata(new Label("Yes", 1033), 1))
                                {
                                },
                                DefaultValue = null
                            };

                            // Every branch adds a row with a fresh random GUID as the cell id and
                            // a control class id string specific to that attribute type.
                            rowElements.Add(CreateRowNode(Guid.NewGuid(), dataSchemaItem.ColumnNameA, schemaName,
                                dataSchemaItem.ColumnNameA, "{67FAC785-CD58-4f9f-ABB3-4B7DDC6ED5ED}"));

                            break;

                        // Date columns are created date-only, so any time part is not kept by the
                        // attribute.
                        case "System.DateTime":
                            createAttributeRequest.Attribute = new DateTimeAttributeMetadata
                            {
                                // Set base properties
                                LogicalName = dataSchemaItem.ColumnNameA,
                                SchemaName = string.Format("{0}_{1}", schemaName, dataSchemaItem.ColumnNameA),
                                DisplayName = new Label(dataSchemaItem.ColumnNameA, 1033),
                                RequiredLevel = new
                                    AttributeRequiredLevelManagedProperty(AttributeRequiredLevel.None),
                                IsAuditEnabled = new BooleanManagedProperty(false),
                                // Set extended properties
                                Format = DateTimeFormat.DateOnly,
                                ImeMode = ImeMode.Disabled
                            };

                            rowElements.Add(CreateRowNode(Guid.NewGuid(), dataSchemaItem.ColumnNameA, schemaName, dataSchemaItem.ColumnNameA, "{5B773807-9FB2-42db-97C3-7A91EFF8ADFF}"));
                            break;

                        // All listed integer type names share one integer attribute; its range
                        // runs from -2147483647 to int.MaxValue.
                        case "System.Int8":
                        case "System.Int16":
                        case "System.Int32":
                            createAttributeRequest.Attribute = new IntegerAttributeMetadata
                            {
                                // Set base properties
                                LogicalName = dataSchemaItem.ColumnNameA,
                                SchemaName = string.Format("{0}_{1}", schemaName, dataSchemaItem.ColumnNameA),
                                DisplayName = new Label(dataSchemaItem.ColumnNameA, 1033),
                                RequiredLevel = new
                                    AttributeRequiredLevelManagedProperty(AttributeRequiredLevel.None),
                                IsAuditEnabled = new BooleanManagedProperty(false),
                                // Set extended properties
                                Format = IntegerFormat.None,
                                MaxValue = int.MaxValue,
                                MinValue = -2147483647
                            };

                            rowElements.Add(CreateRowNode(Guid.NewGuid(), dataSchemaItem.ColumnNameA, schemaName, dataSchemaItem.ColumnNameA, "{C6D124CA-7EDA-4a60-AEA9-7FB8D318B68F}"));
                            break;

                        // Both decimal and double columns become CRM decimal attributes limited to
                        // ±100000000000 with precision 8.
                        case "System.Decimal":
                        case "System.Double":
                            createAttributeRequest.Attribute = new DecimalAttributeMetadata
                            {
                                // Set base properties
                                LogicalName = dataSchemaItem.ColumnNameA,
                                SchemaName = string.Format("{0}_{1}", schemaName, dataSchemaItem.ColumnNameA),
                                DisplayName = new Label(dataSchemaItem.ColumnNameA, 1033),
                                RequiredLevel = new AttributeRequiredLevelManagedProperty(AttributeRequiredLevel.None),
                                IsAuditEnabled = new BooleanManagedProperty(false),
                                // Set extended properties
                                MaxValue = maxDecimalValue,
                                MinValue = minDecimalValue,
                                Precision = 8
                            };

                            rowElements.Add(CreateRowNode(Guid.NewGuid(), dataSchemaItem.ColumnNameA, schemaName, dataSchemaItem.ColumnNameA, "{C3EFE0C3-0EC6-42be-8349-CBD9079DFD8E}"));
                            break;

                        // Every other type name becomes text, with the column's Length choosing
                        // the kind.
                        default:

                            // Lengths over 4000 become a multi-line memo whose MaxLength is the
                            // column length itself, e.g. 10000 stays 10000.
                            if (dataSchemaItem.Length > 4000)
                            {

                                createAttributeRequest.Attribute = new MemoAttributeMetadata
                                {
                                    // Set base properties
                                    LogicalName = dataSchemaItem.ColumnNameA,
                                    SchemaName = string.Format("{0}_{1}", schemaName, dataSchemaItem.ColumnNameA),
                                    DisplayName = new Label(dataSchemaItem.ColumnNameA, 1033),
                                    RequiredLevel = new
                                        AttributeRequiredLevelManagedProperty(AttributeRequiredLevel.None),
                                    IsAuditEnabled = new BooleanManagedProperty(false),
                                    // Set extended properties
                                    Format = StringFormat.TextArea,
                                    ImeMode = ImeMode.Disabled,
                                    MaxLength = dataSchemaItem.Length
                                };

                                rowElements.Add(CreateRowNode(Guid.NewGuid(), dataSchemaItem.ColumnNameA, schemaName, dataSchemaItem.ColumnNameA, "{06375649-c143-495e-a496-c962e5b4488e}"));

                                // Leaves the switch here so the single-line string attribute below
                                // is not also built.
                                break;
                            }

                            // Length -1 maps to 255; any other value is used as given, so 50 gives
                            // MaxLength 50.
                            createAttributeRequest.Attribute = new StringAttributeMetadata
                            {
                                // Set base properties
                                LogicalName = dataSchemaItem.ColumnNameA,
                                SchemaName = string.Format("{0}_{1}", schemaName, dataSchemaItem.ColumnNameA),
                                DisplayName = new Label(dataSchemaItem.ColumnNameA, 1033),
                                RequiredLevel =
                                    new AttributeRequiredLevelManagedProperty(AttributeRequiredLevel.None),
                                // Set extended properties
                                MaxLength = dataSchemaItem.Length == -1 ? 255 : dataSchemaItem.Length,
                                IsAuditEnabled = new BooleanManagedProperty(false)
                            };

                            rowElements.Add(CreateRowNode(Guid.NewGuid(), dataSchemaItem.ColumnNameA, schemaName, dataSchemaItem.ColumnNameA, "{4273EDBD-AC1D-40d3-9FB2-095C621B552D}"));
                            break;

                    }

                    // Sent once per column inside the loop, so a failure here stops the remaining
                    // columns and leaves the earlier attributes in place.
                    MsCrmRetry.ExecuteQueryWithIncrementalRetry(proxy, createAttributeRequest);
                }
            }

            // Runs only after all attributes are created, since each form control points at an
            // attribute by its data field name.
            UpdateCrmForm(entityLogical, rowElements, proxy);

            return entityName;
        }

        /// <summary>
        /// Looks up the entity's object type code, finds its main form, appends one row per element
        /// under the form XML's "rows" node, then writes the revised XML back. When the metadata
        /// has no object type code, nothing is changed.
        /// </summary>
        public void UpdateCrmForm(string entityName, List<XmlElement> rowElements, OrganizationServiceProxy proxy)
        {
            string formXml = "";
            Guid formId;
            var retrieveEntityRequest = new RetrieveEntityRequest()
            {
                EntityFilters = EntityFilters.Entity,
                LogicalName = entityName
            };
            // Only the entity-level metadata is requested; the type code is all this method needs
            // from it.
            var retrieveAccountEntityResponse =
                (RetrieveEntityResponse)MsCrmRetry.ExecuteQueryWithIncrementalRetry(proxy, retrieveEntityRequest);
            if (retrieveAccountEntityResponse.EntityMetadata.ObjectTypeCode != null)
            {
                int objectTypeCode =
                    retrieveAccountEntityResponse.EntityMetadata.ObjectTypeCode.Value;
                //query for the main form of the entity
                //(type = 2 specifies a main form, objecttypecode specifies the entity)
                QueryExpression qe = new QueryExpression("systemform");
                qe.ColumnSet = new ColumnSet("formxml");
                // Type 2 restricts the form query to main forms, and the next condition ties it to
                // this entity's type code.
                qe.Criteria.AddCondition(new ConditionExpression("type", ConditionOperator.Equal, 2));
                qe.Criteria.AddCondition(new ConditionExpression("objecttypecode", ConditionOperator.Equal, objectTypeCode));
                
                RetrieveMultipleRequest retrieveMultipleRequest = new RetrieveMultipleRequest()
                {
                    Query = qe
                };
                EntityCollection retrieveMultipleResponse = ((RetrieveMultipleResponse) MsCrmRetry.ExecuteQueryWithIncrementalRetry(proxy, retrieveMultipleRequest)).EntityCollection;
                // Takes the first matching form; any other main forms for the entity are left
                // untouched.
                Entity mainForm = retrieveMultipleResponse.Entities.FirstOrDefault();
                formXml = mainForm.Attributes["formxml"].ToString();
                formId = Guid.Parse(mainForm.Attributes["formid"].ToString());
                // Create an XML document for the form XML.
                XmlDocument accountFormDoc = new XmlDocument();
                // Parses the stored form definition so rows can be appended in place.
                accountFormDoc.LoadXml(formXml);

                // Find the XML data that represents the row layout.
                XmlNode columnLayoutNode = accountFormDoc.SelectSingleNode("//rows");
                // Rows are appended after any rows already in the first "rows" element, in the
                // order the schema columns were processed.
                foreach (var rowElement in rowElements)
                {
                    // A new element is made in this document and filled from InnerXml, because the
                    // elements from CreateRowNode belong to other XmlDocument instances; only the
                    // row's children are copied, and CreateRowNode puts no attributes on the row
                    // itself.
                    XmlElement newNode = accountFormDoc.CreateElement("row");
                    newNode.InnerXml = rowElement.InnerXml;
                    columnLayoutNode.AppendChild(newNode);
                }
 
                // Get revised XML as string
                var revisedFromXml = accountFormDoc.InnerXml;

      
                // update the main form in the system with that on which
                // we just performed the change
                Entity updatedMainForm = new Entity("systemform");
                // Only formxml is fetched and changed, so the update touches no other form fields.
                ColumnSet columnSet = new ColumnSet("formxml");
                // Re-reads the form by id and updates it directly on the proxy, outside the retry
                // helper used for the other requests.
                updatedMainForm = proxy.Retrieve(updatedMainForm.LogicalName, formId, columnSet);
                updatedMainForm["formxml"] = revisedFromXml;
                proxy.Update(updatedMainForm);
            }
        }

        /// <summary>
        /// Copies recognized parameter names into the private fields. Names are matched exactly and
        /// unknown ones are ignored; a repeated name keeps its last value, and a missing one leaves
        /// the field's previous value. The provider name is parsed case-insensitively, and
        /// Enum.Parse throws on an unrecognized name.
        /// </summary>
        public void InitializeFromRegistryItem(ConnectionRegistryItem registryItem)
        {
            foreach (ProviderParameter p in registryItem.Parameters)
            {
                switch (p.Name)
                {
                    case "CrmServerUrl":
                        _crmServerUrl = p.Value;
                        break;
                    case "Organisation":
                        _organisation = p.Value;
                        break;
                    case "CrmAuthenticationProvider":
                        _crmAuthenticationProvider = (MsCrmAuthProvider)Enum.Parse(typeof(MsCrmAuthProvider), p.Value, true);
                        break;
                    case "Username":
                        _username = p.Value;
                        break;
                    case "Domain":
                        _domain = p.Value;
                        break;
                    case "Password":
                        _password = p.Value;
                        break;
                }
            }
        }

        /// <summary>
        /// Builds a detached row: row &gt; cell (id, showlabel, locklevel) &gt; labels &gt; label
        /// (description, languagecode), plus a control (id, classid, datafieldname) inside the
        /// cell. Each call uses its own new XmlDocument, so UpdateCrmForm must copy the content
        /// rather than append the returned element.
        /// </summary>
        public XmlElement CreateRowNode(Guid rowid, string label, string schemaName, string columnName, string typeClassId)
        {
            // Control id and data field name are the lower-cased prefixed column, e.g. "new" and
            // "Amount" give "new_amount", matching the attribute schema name CreateEntity builds.
            string dataFieldName = string.Format("{0}_{1}", schemaName, columnName).ToLower();

            XmlDocument doc = new XmlDocument();
            XmlElement row = doc.CreateElement("row");
            XmlElement cell = doc.CreateElement("cell");

            XmlAttribute rowID = doc.CreateAttribute("id");
            // The doubled braces are escapes, so the GUID is written wrapped in single braces,
            // e.g. "{xxxxxxxx-...}".
            rowID.Value = string.Format("{{{0}}}", rowid);
            XmlAttribute showLabel = doc.CreateAttribute("showlabel");
            showLabel.Value = "true";
            XmlAttribute locklevel = doc.CreateAttribute("locklevel");
            locklevel.Value = "0";

            cell.Attributes.Append(rowID);
            cell.Attributes.Append(showLabel);
            cell.Attributes.Append(locklevel);

            XmlElement labels = doc.CreateElement("labels");
            XmlElement labelCell = doc.CreateElement("label");
            // The visible label text is columnName, in language code 1033.
            XmlAttribute labelCells = doc.CreateAttribute("description");
            labelCells.Value = columnName;
            XmlAttribute labelCode = doc.CreateAttribute("languagecode");
            labelCode.Value = "1033";
            labelCell.Attributes.Append(labelCells);
            labelCell.Attributes.Append(labelCode);

            XmlElement control = doc.CreateElement("control");
            XmlAttribute controlId = doc.CreateAttribute("id");
            controlId.Value = dataFieldName;
            XmlAttribute controlClassId = doc.CreateAttribute("classid");
            controlClassId.Value = typeClassId;
            XmlAttribute dataFieldNameX = doc.CreateAttribute("datafieldname");
            dataFieldNameX.Value = dataFieldName;
            control.Attributes.Append(controlId);
            control.Attributes.Append(controlClassId);
            control.Attributes.Append(dataFieldNameX);

            // Assembles the tree: the cell holds the labels block followed by the control.
            row.AppendChild(cell);
            cell.AppendChild(labels);
            labels.AppendChild(labelCell);
            cell.AppendChild(control);

            return row;
        }
        
    }
}
