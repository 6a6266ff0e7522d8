/*
 * Bundles a comparison with its schema and snapshot reader and writer. HasResults is true only
 * when a comparison exists and found added, changed or missing rows.
 */
using System;
using Belverel.DataSync.Engine;
using Belverel.DataSync.Interfaces;

namespace Belverel.DataSync.Run
{
    class DataCompareWrapper
    {
        public DataCompare DC { get; set; }
        public DataSchema Schema { get; set; }
        public IDataSourceReader SnapshotReader { get; set; }
        public IDataSourceWriter SnapshotWriter { get; set; }
        public Boolean HasResults { get { return DC != null && (DC.Added.Count > 0 || DC.Changed.Count > 0 || DC.Missing.Count > 0); } }
    }
}
