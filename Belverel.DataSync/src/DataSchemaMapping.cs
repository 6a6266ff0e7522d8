/*
 * Maps a schema's shared column names to the column names of one chosen side, A or B. The names
 * are held in a case-insensitive dictionary. Compare and schema items are then resolved through
 * that dictionary by their ColumnName.
 */
namespace Belverel.DataSync
{
    using Belverel.DataSync.Engine;
    using System;
    using System.Collections.Generic;

    public class DataSchemaMapping
    {
        private readonly Dictionary<string, string> _mapping = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private DataSchemaSide _side;

        public DataSchemaMapping(DataSchema schema, DataCompare compare)
        {
            // Only a compare running from A into B maps to side B names. Any other pairing,
            // including B into A, maps to side A.
            if ((compare.SourceObject.Side == DataSchemaSide.DataSourceA) && (compare.DestObject.Side == DataSchemaSide.DataSourceB))
            {
                this.Init(schema, DataSchemaSide.DataSourceB);
            }
            else
            {
                this.Init(schema, DataSchemaSide.DataSourceA);
            }
        }

        public DataSchemaMapping(DataSchema schema, DataSchemaSide side)
        {
            this.Init(schema, side);
        }

        private void Init(DataSchemaSide side)
        {
            this._side = side;
        }

        private void Init(DataSchema schema, DataSchemaSide side)
        {
            this.Init(side);
            foreach (DataSchemaItem item in schema.GetIncludedColumns())
            {
                string key = (side == DataSchemaSide.DataSourceB) ? item.ColumnNameB : item.ColumnNameA;
                // Columns with no name on the chosen side are left out, so ColumnMapsToDestination
                // returns false for them. Keys differing only in case collide, and the later
                // column wins.
                if (!string.IsNullOrEmpty(key))
                {
                    this._mapping[item.ColumnName] = key;
                }
            }
        }

        public bool ColumnMapsToDestination(DataCompareColumnItem item) => 
            ((item != null) && this._mapping.ContainsKey(item.ColumnName));

        public string MapColumnToDestination(DataCompareColumnItem item) => 
            this.MapInternal(item?.ColumnName);

        private string MapInternal(string columnName)
        {
            string str;
            // A null name returns null before the lookup, because a Dictionary rejects null keys.
            return ((columnName != null) && this._mapping.TryGetValue(columnName, out str) ? str : null);
        }

        public string MapColumnToDestination(DataSchemaItem item) => 
            this.MapInternal(item?.ColumnName);

        public DataSchemaSide Side =>
            this._side;
    }
}
