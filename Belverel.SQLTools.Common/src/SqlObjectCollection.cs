/*
 * Holds SqlObject items in a non-generic CollectionBase list and finds them by position, by name,
 * or by owner and name, or filters them by object type into a new collection. Name lookups scan in
 * insertion order, so when two objects share a name only the earlier one is reachable by name.
 * Sort reorders the stored items in place, which changes what later index and name lookups see.
 * WriteXml wraps each element's own XML in one SqlObjects element, and ToXmlString renders that
 * through an in-memory UTF-8 stream and reads it back as text.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using System.Data.SqlTypes;

namespace Belverel.SQLTools.Common
{
    public class SqlObjectCollection : CollectionBase
    {
        public SqlObject this[int index]
        {
            // Every item comes in through Add as a SqlObject, so this cast holds; an index outside
            // 0 to Count-1 throws from the underlying list.
            get { return (SqlObject)List[index]; }
        }

        /// <summary>
        /// Case-insensitive linear lookup; the first match wins and a miss returns null.
        /// </summary>
        public SqlObject this[string objectName]
        {
            get
            {
                foreach (SqlObject obj in List)
                {
                    // The third argument makes the comparison ignore case, so looking up "orders"
                    // finds an object named "Orders".
                    if (String.Compare(obj.Name, objectName, true) == 0)
                    {
                        return obj;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Only owner-aware objects are considered; both owner and name match case-insensitively.
        /// </summary>
        public SqlOwnerObject this[string objectOwner, string objectName]
        {
            get
            {
                foreach (SqlObject obj in List)
                {
                    if (obj is SqlOwnerObject)
                    {
                        if (String.Compare(obj.Name, objectName, true) == 0)
                        {
                            // The owner is tested only after the name matches, so an owned object
                            // under another owner is skipped and the scan continues.
                            if (String.Compare(((SqlOwnerObject)obj).Owner, objectOwner, true) == 0)
                            {
                                return (SqlOwnerObject)obj;
                            }
                        }
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Returns a new collection; the objects themselves are shared, not copied.
        /// </summary>
        public SqlObjectCollection this[SqlObject.SqlObjectType type]
        {
            get
            {
                SqlObjectCollection coll = new SqlObjectCollection();
                foreach (SqlObject obj in List)
                {
                    if (obj.Type == type)
                    {
                        coll.Add(obj);
                    }
                }

                return coll;
            }
        }

        public SqlObjectCollection()
        {
        }

        /// <summary>
        /// Enumerates the objects typed, so "foreach (var o in collection)" gives SqlObject.
        /// </summary>
        public new IEnumerator<SqlObject> GetEnumerator()
        {
            foreach (SqlObject obj in List)
            {
                yield return obj;
            }
        }

        /// <summary>
        /// Returns the object just added, for chaining.
        /// </summary>
        public SqlObject Add(SqlObject table)
        {
            // List.Add returns the position where the object was stored; reading that position
            // back returns the same reference that was passed in.
            int i = List.Add(table);

            return List[i] as SqlObject;
        }

        public void Remove(SqlObject table)
        {
            List.Remove(table);
        }

        public void Sort(IComparer sort)
        {
            // InnerList is the underlying ArrayList, so the comparer is handed SqlObject items and
            // the collection is reordered in place.
            InnerList.Sort(sort);
        }

        /// <summary>
        /// Each element writes itself, so owner objects add their owner attribute.
        /// </summary>
        public virtual void WriteXml(XmlWriter w)
        {
            w.WriteStartElement("SqlObjects");
            foreach (SqlObject obj in List)
            {
                obj.WriteXml(w);
            }
            w.WriteEndElement();
        }

        public virtual void ReadXml(string Name, XmlReader r)
        {
        }

        public string ToXmlString()
        {
            string xml = string.Empty;
            using (MemoryStream ms = new MemoryStream())
            {
                XmlTextWriter tw = new XmlTextWriter(ms, new System.Text.UTF8Encoding());
                tw.Formatting = Formatting.Indented;
                this.WriteXml(tw);
                tw.Flush();
                // Writing leaves the stream positioned at its end; without rewinding to 0,
                // ReadToEnd would return an empty string.
                ms.Position = 0;
                using (StreamReader sr = new StreamReader(ms, new System.Text.UTF8Encoding()))
                {
                    xml = sr.ReadToEnd();
                    sr.Close();
                }
                tw.Close();
                ms.Close();
            }
            return xml;
        }
    }
}
