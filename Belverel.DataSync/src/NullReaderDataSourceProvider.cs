using System;
using System.Linq;
using Belverel.DataSync.Engine;
using Belverel.DataSync.Interfaces;

namespace Belverel.DataSync
{
    /// <summary>
    /// A Null Data Source Provider where no data is returned.
    /// </summary>
	public class NullReaderDataSourceProvider : DataReaderProviderBase
    {
        #region Constructors

        /// <summary>
        /// Reader that returns no rows; useful as a source when only the schema matters.
        /// </summary>
        public NullReaderDataSourceProvider() { }

        #endregion

        #region Public Methods

        /// <summary>
        /// Get the DataTable from the Provider. Returns a empty DataTable with the Schema, no Data.
        /// </summary>
        /// <returns>a empty DataTable with the Schema, no Data.</returns>
        public override DataTableStore GetDataTable(DataTableStore dt)
        {
            // The table passed in is returned unchanged, so the caller's schema stays and no rows
            // are added.
            return dt;
        }

        /// <summary>
        /// Generates a default Schema Map
        /// </summary>
        /// <returns>A Default Schema Map</returns>
        public override DataSchema GetDefaultDataSchema()
        {
            // Id is an Int32 key with length -1; RowIdentifier is a String of up to 260
            // characters.
            return new DataSchema()
            {
                Map =
                {
                    new DataSchemaItem ("Id", typeof (System.Int32), true, false, false, -1),
                    new DataSchemaItem ("RowIdentifier", typeof (System.String), false, false, true, 260)
                }
            };
        }

        /// <summary>
        /// Creates a Data Writer associated with this Provider.
        /// </summary>
        /// <returns>A Data Writer</returns>
        public override IDataSourceWriter GetWriter()
        {
            // The writer shares this reader's schema map so both sides agree on the columns.
            return new NullWriterDataSourceProvider() { SchemaMap = SchemaMap };
        }
        #endregion
    }
}
