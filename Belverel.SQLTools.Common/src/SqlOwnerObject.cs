/*
 * Adds an owner (schema) to an object. The owner is used for display names, escaped and plain
 * qualified names, XML output and the comparison key. Owner is null after the database-only
 * constructor, and the qualified-name helpers treat null and empty the same.
 */
using System;
using System.Xml;

namespace Belverel.SQLTools.Common
{
    public class SqlOwnerObject : SqlObject
    {
        protected string _owner;

        /// <summary>
        /// This hides SqlObject.Owner. The base getter casts back to this class and reads this
        /// value, so both views agree.
        /// </summary>
        public string Owner
        {
            get { return _owner; }
            set { _owner = value; }
        }

        public SqlOwnerObject(SqlDatabase database) : base(database)
        {
        }

        public SqlOwnerObject(SqlDatabase database, int id, string owner, string name)
            : base(database, id, name)
        {
            Owner = owner;
        }

        public SqlOwnerObject(SqlDatabase database, int id, string owner, string name, SqlObject.SqlObjectType type)
            : base(database, id, name, type)
        {
            Owner = owner;
        }

        public override void WriteXml(XmlWriter w)
        {
            w.WriteStartElement("SqlObject");
            w.WriteAttributeString("db", Database.Id.ToString());
            w.WriteAttributeString("id", Id.ToString());
            w.WriteAttributeString("owner", Owner);
            w.WriteAttributeString("name", Name);
            w.WriteAttributeString("type", Type.ToString());
            w.WriteEndElement();
        }

        public override string GetName()
        {
            // This uses Database.Name, unlike the base, which formats the Database object itself.
            return string.Format("{0}.{1}.{2}", Database.Name, Owner, Name);
        }

        /// <summary>
        /// This qualifies the given name, not this object's Name. Example: Owner "dbo" and name
        /// "Orders" give "[dbo].[Orders]"; an empty owner gives "[Orders]".
        /// </summary>
        public virtual string GetQualifiedName(string name)
        {
            if (Owner != null && Owner.Length > 0)
            {
                return string.Format("{0}.{1}", EscapeObject(Owner), EscapeObject(name));
            }
            else
            {
                return string.Format("{0}", EscapeObject(name));
            }
        }

        /// <summary>
        /// Same rule without brackets: "dbo.Orders" or just "Orders".
        /// </summary>
        public virtual string GetQualifiedNameUnEscape(string name)
        {
            if (Owner != null && Owner.Length > 0)
            {
                return string.Format("{0}.{1}", Owner, name);
            }
            else
            {
                return string.Format("{0}", name);
            }
        }

        protected virtual string EscapeObject(string name)
        {
            return string.Format("{0}{1}{2}", PREFIX, name, POSTFIX);
        }

        /// <summary>
        /// Example: a user table Orders owned by dbo gives "User Table-dbo-Orders".
        /// </summary>
        public override string Key()
        {
            return String.Format("{0}-{1}-{2}", this.TypeName, this.Owner, this.Name);
        }
    }
}
