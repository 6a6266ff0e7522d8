using System;
using System.Collections.Generic;
using System.Text;
using Belverel.SQLTools.Common;
using Belverel.SQLTools.Explorer;

namespace Belverel.SQLTools.Tasks
{
    /// <summary>
    /// Compares the objects of two databases. Database A is the model and database B the one to
    /// change: each difference's change script brings B in line with A. Comparing with no B
    /// makes every object of A missing from B, so the change scripts form a create script of A.
    /// </summary>
    /// <remarks>
    /// Built into both the SQL Tools Explorer and the NAnt tasks (each with its own
    /// IProgressUpdate and DependsHelper).
    /// </remarks>
    internal class DatabaseDifference
    {
        public enum DIFFERENCE
        {
            EQUAL,
            DIFF,
            MISSING_A,
            MISSING_B
        }

        /// <summary>
        /// One compared object. TheObject is A's object, or B's when A lacks it; TheOriginalObject
        /// is B's object, or null when B lacks it.
        /// </summary>
        public class DatabaseDifferenceObject
        {
            private readonly SqlObject _theObject;
            private readonly SqlObject _theOriginalObject;
            private readonly DIFFERENCE _theDifference;

            public DatabaseDifferenceObject(SqlObject theObject, SqlObject theOriginalObject, DIFFERENCE theDifference)
            {
                _theObject = theObject;
                _theOriginalObject = theOriginalObject;
                _theDifference = theDifference;
            }

            public SqlObject TheObject
            {
                get { return _theObject; }
            }

            public SqlObject TheOriginalObject
            {
                get { return _theOriginalObject; }
            }

            public DIFFERENCE TheDifference
            {
                get { return _theDifference; }
            }

            public string Key
            {
                get { return _theObject.Key(); }
            }

            /// <summary>
            /// The script that brings B in line with A for this object: create what B lacks, drop
            /// what only B has, drop and re-create what differs.
            /// </summary>
            public string GetChangeScript()
            {
                switch (_theDifference)
                {
                    case DIFFERENCE.MISSING_B:
                        return _theObject.ScriptCreate();
                    case DIFFERENCE.MISSING_A:
                        return _theOriginalObject.ScriptDrop();
                    case DIFFERENCE.DIFF:
                        return _theOriginalObject.ScriptDrop() + _theObject.ScriptCreate();
                }
                return string.Empty;
            }
        }

        public delegate void DifferenceEventHander(object sender, DatabaseDifferenceObject o, EventArgs e);

        /// <summary>
        /// Raised for every compared object, equal ones included, as soon as it is compared.
        /// </summary>
        public event DifferenceEventHander ObjectDifferent;

        public bool Ignore_Key_Names = false;
        public bool Calculate_Object_Dependencies = true;

        private Dictionary<string, DatabaseDifferenceObject> _differences = new Dictionary<string, DatabaseDifferenceObject>();
        private List<DatabaseDifferenceObject> _differencesOrdered = new List<DatabaseDifferenceObject>();

        /// <summary>
        /// Every compared object by key, equal ones included.
        /// </summary>
        public Dictionary<string, DatabaseDifferenceObject> Differences
        {
            get { return _differences; }
        }

        /// <summary>
        /// The objects that differ, in the order their change scripts must run: drops first
        /// (dependants before what they use), then creates and changes (what is used before its
        /// dependants).
        /// </summary>
        public List<DatabaseDifferenceObject> DifferencesOrdered
        {
            get { return _differencesOrdered; }
        }

        /// <summary>
        /// Tables, views, procedures, functions, triggers and synonyms that belong to the user
        /// take part in comparing and ordering; system objects, columns, keys and the like do not.
        /// </summary>
        public static bool ObjectValidForDepends(SqlObject o)
        {
            if (!(o is SqlOwnerObject))
                return false;

            switch (o.Type)
            {
                case SqlObject.SqlObjectType.SystemTable:
                case SqlObject.SqlObjectType.SystemView:
                case SqlObject.SqlObjectType.SystemStoredProcedure:
                case SqlObject.SqlObjectType.SystemFunction:
                case SqlObject.SqlObjectType.ExtendedProcedure:
                    return false;
            }
            return true;
        }

        public int Compare(SqlDatabase databaseA, SqlDatabase databaseB)
        {
            return Compare(databaseA, databaseB, null);
        }

        /// <summary>
        /// Compares A with B (B may be null) and returns the number of objects that differ.
        /// </summary>
        public int Compare(SqlDatabase databaseA, SqlDatabase databaseB, IProgressUpdate progress)
        {
            _differences = new Dictionary<string, DatabaseDifferenceObject>();
            _differencesOrdered = new List<DatabaseDifferenceObject>();

            List<SqlObject> objectsA = ValidObjects(databaseA);
            List<SqlObject> objectsB = ValidObjects(databaseB);

            Dictionary<string, SqlObject> byKeyB = new Dictionary<string, SqlObject>(StringComparer.OrdinalIgnoreCase);
            foreach (SqlObject o in objectsB)
                byKeyB[o.Key()] = o;

            if (progress != null)
                progress.SetTitle("Comparing Objects");

            int max = objectsA.Count + objectsB.Count;
            int done = 0;
            int count = 0;

            List<SqlObject> creates = new List<SqlObject>();
            List<SqlObject> drops = new List<SqlObject>();

            foreach (SqlObject a in objectsA)
            {
                SqlObject b;
                DatabaseDifferenceObject d;
                if (byKeyB.TryGetValue(a.Key(), out b))
                {
                    byKeyB.Remove(a.Key());
                    d = new DatabaseDifferenceObject(a, b, a.CompareTo(Ignore_Key_Names, b) ? DIFFERENCE.EQUAL : DIFFERENCE.DIFF);
                }
                else
                {
                    d = new DatabaseDifferenceObject(a, null, DIFFERENCE.MISSING_B);
                }
                Add(d);
                if (d.TheDifference != DIFFERENCE.EQUAL)
                {
                    creates.Add(a);
                    count++;
                }
                done++;
                if (progress != null)
                    progress.Progress(0, max, done);
            }

            foreach (SqlObject b in objectsB)
            {
                done++;
                if (!byKeyB.ContainsKey(b.Key()))
                    continue;
                Add(new DatabaseDifferenceObject(b, b, DIFFERENCE.MISSING_A));
                drops.Add(b);
                count++;
                if (progress != null)
                    progress.Progress(0, max, done);
            }

            List<SqlObject> orderedDrops = Order(drops);
            orderedDrops.Reverse();
            foreach (SqlObject o in orderedDrops)
                _differencesOrdered.Add(_differences[o.Key()]);
            foreach (SqlObject o in Order(creates))
                _differencesOrdered.Add(_differences[o.Key()]);

            return count;
        }

        private void Add(DatabaseDifferenceObject d)
        {
            _differences[d.Key] = d;
            if (ObjectDifferent != null)
                ObjectDifferent(this, d, EventArgs.Empty);
        }

        private static List<SqlObject> ValidObjects(SqlDatabase database)
        {
            List<SqlObject> objects = new List<SqlObject>();
            if (database == null)
                return objects;
            foreach (SqlObject o in database.Objects)
            {
                if (ObjectValidForDepends(o))
                    objects.Add(o);
            }
            return objects;
        }

        /// <summary>
        /// Orders tables before other objects and each object after those it uses, when
        /// Calculate_Object_Dependencies is set; otherwise keeps the database's order.
        /// </summary>
        private List<SqlObject> Order(List<SqlObject> objects)
        {
            if (!Calculate_Object_Dependencies || objects.Count < 2)
                return objects;

            SqlObjectCollection collection = new SqlObjectCollection();
            foreach (SqlObject o in objects)
                collection.Add(o);

            List<SqlObject> ordered = new List<SqlObject>();
            foreach (SqlObject o in new DependsHelper().GetOrderedCollection(collection))
                ordered.Add(o);
            return ordered;
        }
    }
}
