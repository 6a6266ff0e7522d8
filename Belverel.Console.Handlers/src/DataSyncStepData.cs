/*
 * Holds a data sync step's configuration and builds its designer layout. In edit mode, GetLayout
 * offers a project attachment and a change-set choice. Once a project is attached, it adds
 * connection library dropdowns for side A, side B and each lookup, named from options.Prefix plus
 * the property path. Otherwise it loads provider metadata from DataSyncProviders.xml under
 * options.WebPath. It then builds a summary from the private helpers for data sources, lookups,
 * schema map and calculated columns, and adds code groups when they have content.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Belverel.Console.Library;
using Belverel.Console.Library.Designer;
using Belverel.Console.Library.Interfaces;
using Belverel.DataSync;
using ProviderParameter = Belverel.DataSync.Providers.ProviderParameter;

namespace Belverel.Console.Handlers
{
    /// <summary>
    /// Meets IStepDataLayout through GetLayout; the rest of the class is plain settings.
    /// </summary>
    public class DataSyncStepData : IStepDataLayout
    {
        /// <summary>
        /// Takes one of the values listed by DataSyncChangeSetConfigurationListItems ("Default",
        /// "Yes", "No"); the constructor sets "Default".
        /// </summary>
        [Designer(ControlType = DesignerControlType.ComboBox, Description = "Record Change Set Data", ListValuesDataSource = typeof(DataSyncChangeSetConfigurationListItems))]
        public string ChangeSetMode { get; set; }
        /// <summary>
        /// In edit mode, the Connections rows are built only when this is non-empty.
        /// </summary>
        [Designer(ControlType = DesignerControlType.Attachment, Description = "Data Sync Project", RequiredField = false, Extension = "dsprj", ContentType = "text/xml")]
        public string Project { get; set; }
        public string ProjectVersion { get; set; }
        public string SyncOption { get; set; }
        public bool SyncFailOnError { get; set; }
        public bool IgnoreCase { get; set; }
        public bool IgnoreWhiteSpace { get; set; }
        public bool IgnoreInvalidXmlChars { get; set; }
        public bool OverrideSSLCheck { get; set; }
        public bool EmptyStringAndNullAreEqual { get; set; }
        public string DuplicateKeyMode { get; set; }

        /// <summary>
        /// Shown in the summary as the source side; the constructor creates it with Side "A".
        /// </summary>
        public DataSyncDataSourceInfo DataSourceA { get; set; }
        /// <summary>
        /// Shown in the summary as the target side; the constructor creates it with Side "B".
        /// </summary>
        public DataSyncDataSourceInfo DataSourceB { get; set; }
        public List<DataSchemaItem> SchemaMap { get; set; }
        public List<DataCalculatedColumn> CalculatedColumns { get; set; }
        /// <summary>
        /// Each lookup's list index is built into its edit-mode control names, so reordering the
        /// list changes which lookup a named control refers to.
        /// </summary>
        public List<DataSyncLookupInfo> LookupColumns { get; set; }
        public string TransformCode { get; set; }
        public string AutomationSource { get; set; }
        public string InitializationData { get; set; }
        public bool IsNewUpload { get; set; }
        
        /// <summary>
        /// Creates both data sources and all three lists up front so GetLayout can read and
        /// enumerate them without null checks, unless a setter later replaces them.
        /// </summary>
        public DataSyncStepData()
        {
            ChangeSetMode = "Default";
            DataSourceA = new DataSyncDataSourceInfo() { Side = "A" };
            DataSourceB = new DataSyncDataSourceInfo() { Side = "B" };
            SchemaMap = new List<DataSchemaItem>();
            CalculatedColumns = new List<DataCalculatedColumn>();
            LookupColumns = new List<DataSyncLookupInfo>();
        }

        /// <summary>
        /// Unlike GetParameter, this compares names case-insensitively; the first match in list
        /// order wins, and null is returned on a miss.
        /// </summary>
        public DataSyncLookupInfo GetLookupByName(string name)
        {
            foreach (var ls in LookupColumns)
            {
                if (ls.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
                    return ls;
            }

            return null;
        }

        public DynamicLayoutGroupList GetLayout(IDataService dataService, DynamicLayoutOptions options)
        {
            // Edit mode returns editable connection controls; the else branch returns the
            // metadata-driven summary.
            if (options.EditMode)
            {
                // The first row always holds the project attachment (two thirds) and the
                // change-set dropdown (one third), even before a project is attached.
                DynamicLayoutRow r = DynamicLayoutRow.FromControls(

                    new DynamicLayoutControl("Project", Project)
                    {
                        ControlType = DesignerControlType.Attachment,
                        Description = "Data Sync Project",
                        RequiredField = false,
                        Span = DesignerLayoutSpanEnum.TwoThirds
                    },
                    new DynamicLayoutControl("ChangeSetMode", ChangeSetMode)
                    {
                        ControlType = DesignerControlType.ComboBox,
                        Description = "Record Change Set Data",
                        RequiredField = false,
                        ListValues = new DataSyncChangeSetConfigurationListItems(dataService),
                        Span = DesignerLayoutSpanEnum.OneThird
                    });

                List<DynamicLayoutRow> lookupControls = new List<DynamicLayoutRow>();

                // With no project, lookupControls stays empty and the Connections group below is
                // built with no rows.
                if(!string.IsNullOrEmpty(Project))
                {
                    // Names take the form "{Prefix}.DataSourceA.RegistryKey"; each dropdown lists
                    // only registry entries whose provider type groups with that side's type.
                    lookupControls.Add(DynamicLayoutRow.FromControls(

                        new DynamicLayoutControl(options.Prefix + ".DataSourceA.RegistryKey", DataSourceA.RegistryKey)
                        {
                            ControlType = DesignerControlType.ComboBox,
                            Description = "Datasource A Connection Library",
                            RequiredField = false,
                            ListValues = new DataSyncConnectionLibraryListItems(dataService, DataSourceA),
                            Span = DesignerLayoutSpanEnum.FiveOfTwelve
                        },
                        new DynamicLayoutControl(options.Prefix + ".DataSourceB.RegistryKey", DataSourceB.RegistryKey)
                        {
                            ControlType = DesignerControlType.ComboBox,
                            Description = "Datasource B Connection Library",
                            RequiredField = false,
                            ListValues = new DataSyncConnectionLibraryListItems(dataService, DataSourceB),
                            Span = DesignerLayoutSpanEnum.FiveOfTwelve
                        }));

                    // Adds one row per lookup; for example, with Prefix "step" and i = 2, the key
                    // control is named "step.LookupColumns[2].RegistryKey".
                    for (int i = 0; i < LookupColumns.Count; i++)
                    {
                        DataSyncLookupInfo lkup = LookupColumns[i];

                        lookupControls.Add(DynamicLayoutRow.FromControls(

                            new DynamicLayoutControl(string.Format("{0}.{1}[{2}].{3}", options.Prefix, "LookupColumns", i, "RegistryKey"), lkup.RegistryKey)
                            {
                                ControlType = DesignerControlType.ComboBox,
                                Description = lkup.Name + " Connection Library",
                                RequiredField = false,
                                ListValues = new DataSyncConnectionLibraryListItems(dataService, new DataSyncDataSourceInfo { RegistryKey = lkup.RegistryKey, ProviderType = lkup.ProviderType }),
                                Span = DesignerLayoutSpanEnum.FiveOfTwelve
                            },
                            new DynamicLayoutControl(string.Format("{0}.{1}[{2}].{3}", options.Prefix, "LookupColumns", i, "Name"), lkup.Name)
                            {
                                ControlType = DesignerControlType.Hidden,
                                RequiredField = false
                            }));
                    }
                }

                // Both groups are returned every time; Connections may be empty.
                var g = new DynamicLayoutGroupList(new DynamicLayoutGroup[] { new DynamicLayoutGroup(r) { Title = "Configuration", Description = "Starts a Data Synchronisation Studio Project" },
                    new DynamicLayoutGroup(lookupControls) { Title = "Connections", Description = "Mapped Datasource Connections" } });

                return g;
            }
            else
            {
                // Metadata supplies display names, parameter visibility and value transforms per
                // provider type; the XML file path is built from options.WebPath.
                DataSyncProjectMetadata metadata = new DataSyncProjectMetadata(new DataSyncProjectMetadataRepository() {

                    SourceXmlFile = Path.Combine(options.WebPath, "DataSyncProviders.xml")

                });

                // Summary of the step-wide settings, each control spanning the full width.
                DynamicLayoutRow r1 = DynamicLayoutRow.FromControls(

                    new DynamicLayoutControl("SyncOption", SyncOption)
                    {
                        ControlType = DesignerControlType.ComboBox,
                        Description = "Sync Mode",
                        Span = DesignerLayoutSpanEnum.Full
                    }, 
                    new DynamicLayoutControl("ProjectVersion", ProjectVersion)
                    {
                        ControlType = DesignerControlType.Text,
                        Description = "Data Sync Version",
                        Span = DesignerLayoutSpanEnum.Full
                    },
                    new DynamicLayoutControl("ChangeSetMode", ChangeSetMode)
                    {
                        ControlType = DesignerControlType.ComboBox,
                        Description = "Change Set Mode",
                        Span = DesignerLayoutSpanEnum.Full
                    }, 
                    new DynamicLayoutControl("DuplicateKeyMode", DuplicateKeyMode)
                    {
                        ControlType = DesignerControlType.ComboBox,
                        Description = "Duplicate Key Mode",
                        Span = DesignerLayoutSpanEnum.Full
                    });

                // Yes/no flags for the comparison settings and for failing on errors.
                DynamicLayoutRow r2 = DynamicLayoutRow.FromControls(

                    new DynamicLayoutControl("IgnoreCase", IgnoreCase)
                    {
                        ControlType = DesignerControlType.YesNo,
                        Description = "Ignore Case",
                        Span = DesignerLayoutSpanEnum.FiveOfTwelve
                    }, 
                    new DynamicLayoutControl("IgnoreWhiteSpace", IgnoreWhiteSpace)
                    {
                        ControlType = DesignerControlType.YesNo,
                        Description = "Ignore White Space",
                        Span = DesignerLayoutSpanEnum.FiveOfTwelve
                    },
                    new DynamicLayoutControl("EmptyStringAndNullAreEqual", EmptyStringAndNullAreEqual)
                    {
                        ControlType = DesignerControlType.YesNo,
                        Description = "Empty String and Null are Equal",
                        Span = DesignerLayoutSpanEnum.FiveOfTwelve
                    },
                    new DynamicLayoutControl("SyncFailOnError", SyncFailOnError)
                    {
                        ControlType = DesignerControlType.YesNo,
                        Description = "Sync Fail On Error",
                        Span = DesignerLayoutSpanEnum.FiveOfTwelve
                    });

                // Fixed group order: settings, side A, side A lookups, side B, schema map;
                // calculated columns and the code groups are added after these.
                DynamicLayoutGroupList p = new DynamicLayoutGroupList(new DynamicLayoutGroup[] {

                    new DynamicLayoutGroup(r1, r2) { Title = "Data Synchronisation Studio" },
                    new DynamicLayoutGroup(GetDataSourceLayoutView(DataSourceA, metadata)) { Title = "Data Source A (source)" },

                    new DynamicLayoutTableGroup(
                         "",
                         GetLookupColumnLayoutView(LookupColumns),
                         LookupColumns.Select(lookup => new DataSyncLookupInfo(lookup) {
                             ProviderType = metadata.GetDisplayName(lookup.ProviderType),
                             RegistryKey = string.IsNullOrEmpty(lookup.RegistryKey) ? "<NOT SET>" : lookup.RegistryKey
                         }).ToList()) { Title = "Data Source A Lookups" },
                    
                    new DynamicLayoutGroup(GetDataSourceLayoutView(DataSourceB, metadata)) { Title = "Data Source B (target)" },
                    new DynamicLayoutTableGroup(
                        "",
                        GetSchemaMapLayoutView(SchemaMap),
                        SchemaMap)
                    {
                        Title = "SchemaMap"
                    } })
                {
                    // Both action URLs keep a {0} placeholder; nothing in this method fills it in.
                    DefaultActionName = "Open DataSync Project",
                    DefaultActionUrl = "/datasync/open/{0}"
                };

                // The raw XML edit action is offered only when the options enable it.
                if (options.EnableDataSyncRawEditor)
                {
                    p.SecondaryActionName = "Edit DataSync Project XML";
                    p.SecondaryActionUrl = "/datasync/editraw/{0}";
                }

                // The null check covers a CalculatedColumns list replaced through the setter; an
                // empty list adds no group.
                if (CalculatedColumns != null && CalculatedColumns.Any())
                {
                    p.Add(new DynamicLayoutTableGroup(
                       "",
                       GetCalculatedColumnLayoutView(CalculatedColumns),
                       CalculatedColumns)
                       { Title = "Calculated Columns" });
                }

                // The code is shown trimmed, without a label, and only when there is text.
                if (!string.IsNullOrEmpty(TransformCode))
                {
                    p.Add(new DynamicLayoutGroup(DynamicLayoutRow.FromControls(

                        new DynamicLayoutControl("TransformCode", TransformCode?.Trim())
                        {
                            ControlType = DesignerControlType.Code,
                            Span = DesignerLayoutSpanEnum.Full,
                            ShowLabel = false
                        })) { Title = "Dynamic Columns" });
                }

                // Same handling as TransformCode: trimmed, unlabelled, and skipped when empty.
                if (!string.IsNullOrEmpty(AutomationSource))
                {
                    p.Add(new DynamicLayoutGroup(DynamicLayoutRow.FromControls(

                        new DynamicLayoutControl("AutomationSource", AutomationSource?.Trim())
                        {
                            ControlType = DesignerControlType.Code,
                            Span = DesignerLayoutSpanEnum.Full,
                            ShowLabel = false
                        })) { Title = "Project Automation" });
                }

                return p;
            }
        }

        /// <summary>
        /// Builds the rows in this order: connection type and library, one row per visible
        /// parameter, an empty row, a rule, the add/update/delete switches, and the filter when one
        /// is set.
        /// </summary>
        private List<DynamicLayoutRow> GetDataSourceLayoutView(DataSyncDataSourceInfo datasource, DataSyncProjectMetadata metadata)
        {
            List<DynamicLayoutRow> rows = new List<DynamicLayoutRow>(new DynamicLayoutRow[] {

                DynamicLayoutRow.FromControls(

                    new DynamicLayoutControl("ProviderType", metadata.GetDisplayName(datasource.ProviderType))
                    {
                        ControlType = DesignerControlType.ComboBox,
                        Description = "Connection Type",
                        Span = DesignerLayoutSpanEnum.FiveOfTwelve
                    }, 

                    new DynamicLayoutControl("RegistryKey", string.IsNullOrEmpty(datasource.RegistryKey) ? "<NOT SET>" : datasource.RegistryKey)
                    {
                        ControlType = DesignerControlType.ComboBox,
                        Description = "Connection Library",
                        Span = DesignerLayoutSpanEnum.FiveOfTwelve
                    })
            });

            DynamicLayoutRow del = new DynamicLayoutRow();

            foreach (ProviderParameter pi in datasource.Parameters)
            {
                // Metadata decides, from provider type, parameter name and value, which parameters
                // appear at all.
                if (metadata.ShowParameter(datasource.ProviderType, pi.Name, pi.Value))
                {
                    // Values longer than 150 characters get a multi-line box; a value of exactly
                    // 150 characters, or a null value, gets a single-line text control.
                    if (pi.Value != null && pi.Value.Length > 150)
                    {
                        rows.Add(DynamicLayoutRow.FromControls(
                            new DynamicLayoutControl("Value", metadata.ApplyTransform(datasource.ProviderType, pi.Name, pi.Value))
                            {
                                ControlType = DesignerControlType.TextArea,
                                Description = pi.Name,
                                Span = DesignerLayoutSpanEnum.Full
                            }));
                    }
                    else
                    {
                        rows.Add(DynamicLayoutRow.FromControls(
                            new DynamicLayoutControl("Value", metadata.ApplyTransform(datasource.ProviderType, pi.Name, pi.Value))
                            {
                                ControlType = DesignerControlType.Text,
                                Description = pi.Name,
                                Span = DesignerLayoutSpanEnum.Full
                            }));
                    }
                }
            }

            rows.Add(del);
            rows.Add(DynamicLayoutRow.HR());

            rows.Add(DynamicLayoutRow.FromControls(

                new DynamicLayoutControl("EnableAdd", datasource.EnableAdd) 
                {
                    ControlType = DesignerControlType.YesNo,
                    Description = "Add",
                    Span = DesignerLayoutSpanEnum.Third
                },

                new DynamicLayoutControl("EnableUpdate", datasource.EnableUpdate)
                {
                    ControlType = DesignerControlType.YesNo,
                    Description = "Update",
                    Span = DesignerLayoutSpanEnum.Third
                },

                new DynamicLayoutControl("EnableDelete", datasource.EnableDelete)
                {
                    ControlType = DesignerControlType.YesNo,
                    Description = "Delete",
                    Span = DesignerLayoutSpanEnum.Third
                }));

            // The rule and filter row are added only when a filter expression exists.
            if (!string.IsNullOrEmpty(datasource.FilterExpression))
            {
                rows.Add(DynamicLayoutRow.HR());

                rows.Add(DynamicLayoutRow.FromControls(

                    new DynamicLayoutControl("FilterExpression", datasource.FilterExpression)
                    {
                        ControlType = DesignerControlType.Text,
                        Description = "Filter Expression",
                        Span = DesignerLayoutSpanEnum.Full
                    }));
            }

            return rows;
        }

        /// <summary>
        /// A column template for the SchemaMap table: each control has a null value, because the
        /// SchemaMap rows passed next to it to DynamicLayoutTableGroup carry the data.
        /// </summary>
        private DynamicLayoutRow GetSchemaMapLayoutView(List<DataSchemaItem> schemaMap)
        {
            return DynamicLayoutRow.FromControls(

                new DynamicLayoutControl("ColumnDisplayNameA", null)
                {
                    ControlType = DesignerControlType.ComboBox,
                    Description = "Source Column",
                    Span = DesignerLayoutSpanEnum.QuarterThirteenths
                }, 
                new DynamicLayoutControl("Unique", null)
                {
                    ControlType = DesignerControlType.YesNo,
                    Description = "Key Column",
                    Span = DesignerLayoutSpanEnum.Third
                },
                new DynamicLayoutControl("DataType", null)
                {
                    ControlType = DesignerControlType.ComboBox,
                    Description = "Data Type",
                    Span = DesignerLayoutSpanEnum.OneThirteenth
                }, 
                new DynamicLayoutControl("AllowNull", null)
                {
                    ControlType = DesignerControlType.YesNo,
                    Description = "Allow Null",
                    Span = DesignerLayoutSpanEnum.Third
                }, 
                new DynamicLayoutControl("ColumnDisplayNameB", null)
                {
                    ControlType = DesignerControlType.ComboBox,
                    Description = "Target Column",
                    Span = DesignerLayoutSpanEnum.QuarterThirteenths
                });
        }

        /// <summary>
        /// A column template for the Calculated Columns table; values stay null for the same reason
        /// as in the schema map template.
        /// </summary>
        private DynamicLayoutRow GetCalculatedColumnLayoutView(List<DataCalculatedColumn> columns)
        {
            return DynamicLayoutRow.FromControls(

                new DynamicLayoutControl("Name", null)
                {
                    ControlType = DesignerControlType.Text,
                    Description = "Name",
                    Span = DesignerLayoutSpanEnum.OneThird
                },
                new DynamicLayoutControl("DataType", null)
                {
                    ControlType = DesignerControlType.ComboBox,
                    Description = "Data Type",
                    Span = DesignerLayoutSpanEnum.OneThirteenth
                }, 
                new DynamicLayoutControl("Expression", null)
                {
                    ControlType = DesignerControlType.Text,
                    Description = "Expression",
                    Span = DesignerLayoutSpanEnum.SixHalf
                });
        }

        /// <summary>
        /// A column template for the lookup table; its "Expression" column has the same name as
        /// DataSyncLookupInfo.Expression, which is built from DataType and the column display
        /// names.
        /// </summary>
        private DynamicLayoutRow GetLookupColumnLayoutView(List<DataSyncLookupInfo> columns)
        {
            return DynamicLayoutRow.FromControls(

                new DynamicLayoutControl("Name", null)
                {
                    ControlType = DesignerControlType.Text,
                    Description = "Name",
                    Span = DesignerLayoutSpanEnum.OneThirteenth
                },

                new DynamicLayoutControl("ProviderType", null)
                {
                    ControlType = DesignerControlType.ComboBox,
                    Description = "Connection Type",
                    Span = DesignerLayoutSpanEnum.OneThirteenth
                },

                new DynamicLayoutControl("RegistryKey", null)
                {
                    ControlType = DesignerControlType.ComboBox,
                    Description = "Connection Library",
                    Span = DesignerLayoutSpanEnum.OneThirteenth
                },

                new DynamicLayoutControl("Expression", null)
                {
                    ControlType = DesignerControlType.Text,
                    Description = "Expression",
                    Span = DesignerLayoutSpanEnum.FiveOfTwelve
                });
        }
    }
}
