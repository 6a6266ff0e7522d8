using Belverel.BDC.Common;
using DatabaseSchema.SqlSchemaNavigator;

namespace Belverel.BDC.Studio.Wizards.AddEntity
{
    /// <summary>
    /// What the entity wizard's pages share: the entity being built, its name, the source it is
    /// built from (schema object, web service method or SQL query).
    /// </summary>
    public class AddEntityController
    {
        private Entity _entity;
        private string _entityName;
        private string _sqlQuery;
        private SqlObject _theSqlObject;
        private WsObjectEntity _theWsObject;

        public Entity Entity
        {
            get { return _entity; }
            set { _entity = value; }
        }

        public string EntityName
        {
            get { return _entityName; }
            set { _entityName = value; }
        }

        public string SqlQuery
        {
            get { return _sqlQuery; }
            set { _sqlQuery = value; }
        }

        public SqlObject TheSqlObject
        {
            get { return _theSqlObject; }
            set { _theSqlObject = value; }
        }

        internal WsObjectEntity TheWsObject
        {
            get { return _theWsObject; }
            set { _theWsObject = value; }
        }
    }
}
