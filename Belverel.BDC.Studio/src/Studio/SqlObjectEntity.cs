/*
 * Holds one SqlObject in a settable property. The constructor stores the given object as it is.
 */
using DatabaseSchema.SqlSchemaNavigator;

namespace Belverel.BDC.Studio
{
    /// <summary>
    /// Wrapper to a SqlObject
    /// </summary>
    class SqlObjectEntity
    {
        private SqlObject _theObject;

        public SqlObject TheObject
        {
            get { return _theObject; }
            set { _theObject = value; }
        }

        public SqlObjectEntity(SqlObject obj)
        {
            this.TheObject = obj;
        }
    }
}
