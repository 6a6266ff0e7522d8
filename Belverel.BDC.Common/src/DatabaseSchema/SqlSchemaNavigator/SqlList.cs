/*
 * Adds lookups by name, or by schema and name, to a list of schema objects, using exact
 * case-sensitive comparison and returning the first match, or T's default when none matches.
 */
using System;
using System.Collections.Generic;

namespace DatabaseSchema.SqlSchemaNavigator
{
    public class SqlList<T> : List<T> where T : SqlObject
    {
        public T this[string name]
        {
            get
            {
                return Find(delegate(T t) { return t.Name == name; });
            }
        }

        public T this[String schema, String name]
        {
            get
            {
                return Find(delegate(T t) { return (t.Schema == schema) && (t.Name == name); });
            }
        }
    }
}
