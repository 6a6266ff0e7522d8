/*
 * Writes a SQL Server routine parameter as an SqlParameter XML element with no children, whose
 * attributes hold its database id, id, name, object type, data type name, length and nullability;
 * the constructors only forward to the base class.
 */
using System.Xml;
using Belverel.SQLTools.Common;

namespace Belverel.SQLTools.MsSql
{
    public class MsSqlParameter : SqlParameter
    {
        public MsSqlParameter(SqlDatabase database) : base(database) { }

        /// <summary>
        /// This overload takes nullability as an int and no object type, while the next takes a
        /// bool and an SqlObjectType.
        /// </summary>
        public MsSqlParameter(SqlDatabase database, int id, string name, string datatypename, int nullable, int length) : base(database, id, name, datatypename, nullable, length) { }

        public MsSqlParameter(SqlDatabase database, int id, string name, SqlObjectType type, string datatypename, bool nullable, int length)
            : base(database, id, name, type, datatypename, nullable, length) { }        

        public override void WriteXml(XmlWriter w)
        {
            w.WriteStartElement("SqlParameter");

            w.WriteAttributeString("db", Database.Id.ToString());
            w.WriteAttributeString("id", Id.ToString());
            w.WriteAttributeString("name", Name);
            w.WriteAttributeString("type", Type.ToString());
            w.WriteAttributeString("typename", DataTypeName);
            w.WriteAttributeString("length", Length.ToString());
            w.WriteAttributeString("nullable", Nullable.ToString());

            w.WriteEndElement();
        }
    }
}
