/*
 * Carries the two loaded tables and the compare settings that are passed to the BeforeCompare
 * hook.
 */
namespace Belverel.DataSync
{
    public class ProjectAutomationLoadResult
    {
        private DataTableStore _tableA;
        private DataTableStore _tableB;
        private DataCompareSettings _compareSettings;

        public DataTableStore TableA
        {
            get { return _tableA; }
            set { _tableA = value; }
        }

        public DataTableStore TableB
        {
            get { return _tableB; }
            set { _tableB = value; }
        }

        public DataCompareSettings CompareSettings
        {
            get { return _compareSettings; }
            set { _compareSettings = value; }
        }
    }
}
