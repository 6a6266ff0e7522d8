/*
 * Exposes the two data source readers of ProjectAutomationBase, cast to the types A and B.
 */
namespace Belverel.DataSync
{
    public class ProjectAutomation<A,B> : ProjectAutomationBase
    {
        public A DataSourceA
        {
            get { return (A) this._dataSourceA; }
        }

        public B DataSourceB
        {
            get { return (B) this._dataSourceB; }
        }
    }
}
