/*
 * Holds the row counts, per-operation change counts and success flag filled in during a run.
 * TotalCount sums the three change counts, so 2 adds, 3 updates and 1 delete give 6.
 */
namespace Belverel.DataSync
{ 
    public class SynchronisationOperationResult
    {
        public int SourceRowCount { get; set; }

        public int TargetRowCount { get; set; }

        public int AddCount { get; set; }

        public int UpdateCount { get; set; }

        public int DeleteCount { get; set; }

        public int TotalCount => AddCount + UpdateCount + DeleteCount;

        public bool CompletedSucessfully { get; set; }

        public SynchronisationOperationResult()
        {
        }
    }
}
