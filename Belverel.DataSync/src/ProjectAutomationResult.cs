/*
 * Holds the outcome of a run as it is passed to the End hook: whether it succeeded, whether the
 * compare found changes, the error count and the compare result. Each value is a plain settable
 * slot, and the class does not check that HasChanges agrees with CompareResult.HasChanges.
 */
namespace Belverel.DataSync
{
    public class ProjectAutomationResult
    {
        private bool _success;

        private bool _hasChanges;

        private int _totalErrors;

        private ProjectAutomationCompareResult _compareResult;

        public bool Success
        {
            get
            {
                return this._success;
            }
            set
            {
                this._success = value;
            }
        }

        public bool HasChanges
        {
            get
            {
                return this._hasChanges;
            }
            set
            {
                this._hasChanges = value;
            }
        }

        public int TotalErrors
        {
            get
            {
                return this._totalErrors;
            }
            set
            {
                this._totalErrors = value;
            }
        }

        /// <summary>
        /// This may reference a compare result that owns a DataCompare, so its table and change
        /// data are readable only until that result is disposed.
        /// </summary>
        public ProjectAutomationCompareResult CompareResult
        {
            get
            {
                return this._compareResult;
            }
            set
            {
                this._compareResult = value;
            }
        }

        public ProjectAutomationResult()
        {
        }
    }
}
