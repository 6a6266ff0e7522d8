/*
 * Builds Entity models from a .NET type found by reflection or from a database object read through
 * a schema provider. The SqlObject overload checks the runtime type and passes tables, views and
 * procedures to their own overloads; any other type gives null. Each overload sets the name,
 * source name, system type and datasource, then fills Columns through EntityColumnAdapter. Tables
 * also get identifiers from primary keys and a title column. Procedures and SQL text get their
 * columns from the DataTable returned by the provider's GetSchemaDataTable.
 */
using System;
using System.Data;
using DatabaseSchema.SqlSchemaNavigator;
using System.Reflection;

namespace Belverel.BDC.Common
{
    public class EntityAdapter
    {
        public EntityAdapter()
        {
        }

        /// <summary>
        /// Treats each public property of the type as a column. Keys are chosen by name: a property
        /// called id in any letter case, or one that starts with the entity name and ends in ID.
        /// For type Customer, CustomerID and Id become keys and OrderID does not.
        /// </summary>
        public Entity CreateFrom(Type type)
        {
            EntityColumnAdapter  columnAdapter = new EntityColumnAdapter();
            MethodHelper helper = new MethodHelper();

            Entity e = new Entity();

            // Only the first segment of the full name is kept. Full name A.B.Customer gives the
            // datasource "A.Customer, A" and the array form "A.Customer[], A".
            string namespaceName = type.FullName.Split('.')[0];

            e.Name = FixObjectName(type.Name);
            e.SourceObjectName = type.Name;
            e.SystemType = Entity.EntitySystemType.WebService;
            e.DatasourceName = string.Format("{0}.{1}, {0}", namespaceName, type.Name);
            e.DatasourceNameArray = string.Format("{0}.{1}[], {0}", namespaceName, type.Name);

            foreach (PropertyInfo info in type.GetProperties())
            {
                e.Columns.Add(new EntityColumn(info.Name, info.PropertyType.ToString(), false));

            }

            foreach (EntityColumn c in e.Columns)
            {
                if ((c.OriginalName.StartsWith(e.Name) && c.OriginalName.EndsWith("ID")) || String.Compare(c.OriginalName, "id", true) == 0)
                {
                    c.IsKey = true;
                }
            }

            // Identifiers receive the same column objects as Columns, the result
            // Entity.RecalculateIdentifiers would also produce.
            foreach (EntityColumn c in e.Columns)
            {
                if (c.IsKey)
                {
                    e.Identifiers.Add(c);
                }
            }

            return e;
        }

        /// <summary>
        /// Tests SqlTable, then SqlView, then SqlProcedure. Any other object gives null, so callers
        /// must check the result.
        /// </summary>
        public Entity CreateFrom(SqlObject theObject)
        {
            if (theObject is SqlTable)
            {
                return CreateFrom((SqlTable) theObject);
            }

            if (theObject is SqlView)
            {
                return CreateFrom((SqlView) theObject);
            }

            if (theObject is SqlProcedure)
            {
                return CreateFrom((SqlProcedure) theObject);
            }

            return null;
        }

        public Entity CreateFrom(SqlTable table)
        {
            EntityColumnAdapter columnAdapter = new EntityColumnAdapter();
            MethodHelper helper = new MethodHelper(table.Provider);

            Entity e = new Entity();

            e.Name = FixObjectName(table.Name);
            e.SourceObjectName = table.ToQualifiedName();
            e.SystemType = Entity.EntitySystemType.Database;
            e.DatasourceName = table.Provider.GetDatabaseName();

            foreach (SqlColumn c in table.Columns)
            {
                e.Columns.Add(columnAdapter.CreateFrom(c));
            }

            // Keys here come from the schema's PrimaryKey flag, not from column names.
            foreach (SqlColumn c in table.Columns)
            {
                if (c.PrimaryKey)
                {
                    e.Identifiers.Add(columnAdapter.CreateFrom(c));
                }
            }

            // The first column in Columns with IsKey set becomes the title. If no column is a key,
            // no title is set.
            foreach (EntityColumn c in e.Columns)
            {
                if (c.IsKey)
                {
                    c.IsTitle = true;
                    break;
                }
            }

            return e;
        }

        /// <summary>
        /// Views get columns only; no identifiers or title are set here.
        /// </summary>
        public Entity CreateFrom(SqlView view)
        {
            EntityColumnAdapter columnAdapter = new EntityColumnAdapter();
            MethodHelper helper = new MethodHelper(view.Provider);

            Entity e = new Entity();

            e.Name = FixObjectName(view.Name);
            e.SourceObjectName = view.ToQualifiedName();
            e.SystemType = Entity.EntitySystemType.Database;
            e.DatasourceName = view.Provider.GetDatabaseName();

            foreach (SqlColumn c in view.Columns)
            {
                e.Columns.Add(columnAdapter.CreateFrom(c));
            }

            return e;
        }

        /// <summary>
        /// Columns come from the result of the statement built in AddReturnColumns, which also
        /// marks the title.
        /// </summary>
        public Entity CreateFrom(SqlProcedure procedure)
        {
            EntityColumnAdapter columnAdapter = new EntityColumnAdapter();
            MethodHelper helper = new MethodHelper(procedure.Provider);

            Entity e = new Entity();

            e.Name = FixObjectName(procedure.Name);
            e.SourceObjectName = procedure.ToQualifiedName();
            e.SystemType = Entity.EntitySystemType.Database;
            e.DatasourceName = procedure.Provider.GetDatabaseName();

            AddReturnColumns(procedure, e);

            return e;
        }

        /// <summary>
        /// The entity name comes from the caller rather than from a schema object, and the
        /// datasource is the database name. Identifiers are derived by RecalculateIdentifiers after
        /// all columns are added.
        /// </summary>
        public Entity CreateFrom(SqlDatabase database, string name, string sql)
        {
            EntityColumnAdapter columnAdapter = new EntityColumnAdapter();
            MethodHelper helper = new MethodHelper(database.Provider);

            Entity e = new Entity();

            e.Name = FixObjectName(name);
            e.SourceObjectName = name;
            e.SystemType = Entity.EntitySystemType.Database;
            e.DatasourceName = database.Name;

            DataTable t = database.Provider.GetSchemaDataTable(sql);

            EntityColumnAdapter c = new EntityColumnAdapter();

            foreach (DataColumn d in t.Columns)
            {
                e.Columns.Add(c.CreateFrom(d));
            }

            e.RecalculateIdentifiers();

            return e;
        }

        /// <summary>
        /// Only spaces are removed, so "Order Details" becomes "OrderDetails"; every other
        /// character passes through unchanged.
        /// </summary>
        private string FixObjectName(string name)
        {
            name = name.Replace(" ", "");

            return name;
        }


        /// <summary>
        /// Passes NULL for every parameter and adds one column per DataColumn in the provider's
        /// DataTable. With two parameters the text is "EXEC dbo.[P] NULL, NULL"; with none it is
        /// just "EXEC dbo.[P]".
        /// </summary>
        private void AddReturnColumns(SqlProcedure procedure, Entity e)
        {
            try
            {
                // first generate the procedure text from the collection of parameters
                string sql = "EXEC " + procedure.ToQualifiedName();
                bool hasComma = false;

                foreach (SqlParameter p in procedure.Parameters)
                {
                    // A comma goes before every NULL except the first.
                    if (hasComma)
                        sql += ",";

                    sql += " NULL";

                    hasComma = true;
                }

                // Add the result columns of the procedure to the entities collection of columns
                EntityColumnAdapter ea = new EntityColumnAdapter();
                DataTable t = procedure.Provider.GetSchemaDataTable(sql);

                foreach (DataColumn dc in t.Columns)
                {
                    e.Columns.Add(ea.CreateFrom(dc));
                }

                foreach (EntityColumn c in e.Columns)
                {
                    if (c.IsKey)
                    {
                        c.IsTitle = true;
                        break;
                    }
                }
            }
            catch
            {
                throw;
            }
        }
    }
}
