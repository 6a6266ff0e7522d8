/*
 * Read-only data provider that loads the rows of a saved DataSync project and drops rows whose key
 * repeats. GetDataTable makes two passes over the project's rows: the first counts how often each
 * key appears, and the second copies rows into the caller's table, skipping duplicates according
 * to Mode. GetDefaultDataSchema presents the project's mapped A-side columns as this provider's
 * schema. GetInitializationParameters and Initialize round-trip the three settings as strings, and
 * DisplayConfigurationUI hosts a property grid for editing them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Globalization;
using System.Windows.Forms;
using Belverel.DataSync.Engine;
using Belverel.DataSync.Interfaces;
using Belverel.DataSync.Providers.Analysis.TypeEditors;
using Belverel.DataSync.Providers.UI;
using Belverel.DataSync.Synchronisation;

namespace Belverel.DataSync.Providers.Analysis
{
    /// <summary>
    /// Chooses which rows with a repeated key GetDataTable keeps, as traced in its second pass.
    /// </summary>
    public enum DuplicateRemovalMode
    {
        /// <summary>
        /// Remove all Duplicates
        /// </summary>
        All, 
        /// <summary>
        /// Remove duplicate rows but keep the first Record
        /// </summary>
        AllButFirst 
    }

    /// <summary>
    /// The provider only reads, so GetWriter returns null and GetReader returns the instance
    /// itself.
    /// </summary>
    [ProviderInfo(Name = "Duplicate Removal", Description = "Remove duplicate Items from your Data.")]
    public class DuplicateRemovalDataSourceReader : DataReadOnlyReaderProviderBase, IDataSourceSetup
    {
        /// <summary>
        /// Created on the first call to DisplayConfigurationUI and reused by later calls.
        /// </summary>
        private ConnectionInterface _connectionIf;

        /// <summary>
        /// Path of the .dsprj project whose rows are read; PathTypeEditor lets the grid pick it
        /// with a file dialog.
        /// </summary>
        [Category("Settings")]
        [Description("DataSync project to use as the source data.")]
        [Editor(typeof(PathTypeEditor), typeof(UITypeEditor))]
        public string FileName { get; set; }

        [Category("Settings")]
        [Description("Duplicate Removal mode to use.")]
        public DuplicateRemovalMode Mode { get; set; }

        [Category("Settings")]
        [Description("Log the rows that were removed.")]
        public bool LogRemovedRows { get; set; }

        /// <summary>
        /// Defaults: drop every row whose key is duplicated, and log nothing.
        /// </summary>
        public DuplicateRemovalDataSourceReader()
        {
            Mode = DuplicateRemovalMode.All;
            LogRemovedRows = false;
        }

        public override DataTableStore GetDataTable(DataTableStore dt)
        {
            // Translates this provider's column names to the project's column names when reading
            // source rows.
            var map = new DataSchemaMapping(this.SchemaMap, this.Side);

            // The project data is disposed when the using block ends, after both passes.
            using (var projectDataTable = SynchronisationProjectDataTableStore.LoadFrom(SynchronisationProject.Open(this.FileName)))
            {
                // Holds, per key, the number of occurrences minus one: the first sighting stores 0
                // and each repeat adds 1.
                var keyCount = new Dictionary<object, int>();

                foreach (DataTableStoreRow sourceRow in projectDataTable.Rows)
                {
                    var dtr = dt.NewRow();

                    // Only unique columns are filled here, since the key is all the first pass
                    // needs.
                    foreach (DataSchemaItem col in this.SchemaMap.GetUniqueColumns())
                    {
                        var colName = map.MapColumnToDestination(col);
                        dtr[col.ColumnName] = DataSchemaTypeConverter.ConvertTo(sourceRow[colName], col.DataType);
                    }

                    var key = dt.GetKey(dtr);

                    if (keyCount.ContainsKey(key))
                    {
                        keyCount[key] = keyCount[key] + 1;
                    }
                    else
                    {
                        keyCount[key] = 0;
                    }
                }

                // The second pass rebuilds each row with all included columns and decides whether
                // to keep it. Example: keys A, B, A, C, A give counts A=2, B=0, C=0; All mode
                // yields B and C, and AllButFirst yields A, B and C.
                foreach (DataTableStoreRow sourceRow in projectDataTable.Rows)
                {
                    var dtr = dt.NewRow();

                    foreach (DataSchemaItem col in this.SchemaMap.GetIncludedColumns())
                    {
                        var colName = map.MapColumnToDestination(col);
                        dtr[col.ColumnName] = DataSchemaTypeConverter.ConvertTo(sourceRow[colName], col.DataType);
                    }

                    // Remove duplicates
                    var key = dt.GetKey(dtr);

                    if (Mode == DuplicateRemovalMode.All)
                    {
                        // A count above zero means the key occurs at least twice, so every row
                        // with it is skipped, the first one included.
                        if (keyCount[key] > 0)
                        {
                            if (LogRemovedRows)
                                if (Log != null)
                                    Log.LogEvent(LogSeverity.Info, "DuplicateRemovalDataSourceReader", string.Format("Removed Record: {0}", key ?? "(null)"));
                            continue;
                        }
                    }
                    else if (Mode == DuplicateRemovalMode.AllButFirst)
                    {
                        // The target table's key index holds keys already added, so only the first
                        // row for each key gets through; keys already present in dt before this
                        // call are skipped as well.
                        if (dt.KeyIndex.ContainsKey(key))
                        {
                            if (LogRemovedRows)
                                if (Log != null)
                                    Log.LogEvent(LogSeverity.Info, "DuplicateRemovalDataSourceReader", string.Format("Removed Record: {0}", key ?? "(null)"));
                            continue;
                        }
                    }

                    // If we aborted then break
                    if (dt.Rows.Add(dtr) == DataTableStore.ABORT)
                        break;
                }
            }

            return dt;
        }

        /// <summary>
        /// Returns an empty schema when FileName is unset; otherwise one item per column in the
        /// project's map.
        /// </summary>
        public override DataSchema GetDefaultDataSchema()
        {
            var dataSchema = new DataSchema();

            if (!string.IsNullOrEmpty(FileName))
            {
                var project = SynchronisationProject.Open(FileName);
                var map = project.Map;
                // A project without a saved map gets one derived from its source reader's default
                // map, run through the project's own properties, calculated columns, lookups and
                // transform code.
                if (map == null || map.Map.Count == 0)
                {
                    var schema = project.SourceData.GetDefaultMap();
                    map = DataTransform.TransformSchema(new DataTransform.TransformSchemaOptions
                    {
                        Properties = project.Properties,
                        SourceSchema = schema,
                        CalculatedColumns = project.CalculatedColumns,
                        Lookups = project.Lookups,
                        ReaderA = project.SourceData,
                        ReaderB = project.DestData,
                        TransformCode = project.SourceTransform
                    });
                }

                foreach (var item in map.Map)
                {
                    // Each mapped column keeps its A-side name, display name, type, uniqueness,
                    // nullability and length.
                    dataSchema.Map.Add(new DataSchemaItem(item.ColumnNameA, item.ColumnDisplayNameA, item.DataType, item.Unique, false, item.AllowNull, item.Length));   
                }
            }

            return dataSchema;
        }

        /// <summary>
        /// Serialises each setting as a string: Mode becomes its enum name, and LogRemovedRows
        /// becomes True or False regardless of culture, which Initialize parses back.
        /// </summary>
        public override List<ProviderParameter> GetInitializationParameters()
        {
            return new List<ProviderParameter>
            {
                new ProviderParameter("FileName", FileName, base.GetConfigKey("FileName")),
                new ProviderParameter("Mode", Mode.ToString(), base.GetConfigKey("Mode")),
                new ProviderParameter("LogRemovedRows", LogRemovedRows.ToString(CultureInfo.InvariantCulture), base.GetConfigKey("LogRemovedRows")),
            };
        }

        public override void Initialize(List<ProviderParameter> parameters)
        {
            // Every parameter's config key is recorded, even for names the switch ignores.
            foreach (var p in parameters)
            {
                base.AddConfigKey(p.Name, p.ConfigKey);

                switch (p.Name)
                {
                    case "FileName":
                        this.FileName = p.Value;
                        break;
                    case "LogRemovedRows":
                        bool b;
                        // A value that does not parse as a boolean leaves LogRemovedRows
                        // unchanged.
                        if (Boolean.TryParse(p.Value, out b))
                            this.LogRemovedRows = b;
                        break;
                    case "Mode":
                        // Case-insensitive parse; a name that is not a DuplicateRemovalMode member
                        // makes Enum.Parse throw.
                        this.Mode = (DuplicateRemovalMode)Enum.Parse(typeof(DuplicateRemovalMode), p.Value, true);
                        break;
                }
            }
        }

        public override IDataSourceWriter GetWriter()
        {
            return null;
        }

        /// <summary>
        /// Turns the window handle into its control and fills it with a property grid bound to a
        /// DuplicateRemovalConnectionProperties wrapper around this reader.
        /// </summary>
        public void DisplayConfigurationUI(IntPtr parent)
        {
            var form = Control.FromHandle(parent);

            // Built once, so later calls re-dock the same grid rather than creating a new one.
            if (_connectionIf == null)
            {
                _connectionIf = new ConnectionInterface();
                _connectionIf.PropertyGrid.SelectedObject = new DuplicateRemovalConnectionProperties(this);
            }

            _connectionIf.Font = form.Font;
            _connectionIf.Size = new System.Drawing.Size(form.Width, form.Height);
            _connectionIf.Location = new System.Drawing.Point(0, 0);
            _connectionIf.Dock = DockStyle.Fill;
            form.Controls.Add(_connectionIf);
        }

        /// <summary>
        /// No checks are made, so the configuration is always accepted.
        /// </summary>
        public bool Validate()
        {
            return true;
        }

        public IDataSourceReader GetReader()
        {
            return this;
        }
    }
}
