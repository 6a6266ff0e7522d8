/*
 * Orders database objects so that objects referred to come before the objects that refer to them.
 * GetOrderedCollection splits the input into tables and all other objects, keeping their relative
 * order, and sorts the two arrays in place at the same time on thread-pool threads. It returns the
 * tables first, followed by the others. Tables are ordered by their foreign key relationships, and
 * other objects by whether another object's name appears as a whole word in their create script.
 * Both sorts work by repeated swapping with a cap on passes, so circular references end in some
 * order instead of looping forever.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Belverel.SQLTools.Common;

namespace Belverel.SQLTools.Tasks
{
    internal class DependsHelper
    {
        /// <summary>
        /// Shared signature of the two in-place sorters, so each can be started with BeginInvoke
        /// and awaited with EndInvoke.
        /// </summary>
        private delegate void ProccessTablesDelegate<T>(T[] objects);

        /// <summary>
        /// Holds, for one object name, the names of the other objects found in that object's create
        /// script.
        /// </summary>
        public class DependsIndex
        {
            public string Name;
            public List<string> Indexes = new List<string>();

            public DependsIndex(string name)
            {
                Name = name;
            }

        }

        /// <summary>
        /// Copies the collection into an array first, since the sorters swap array elements in
        /// place.
        /// </summary>
        public SqlObjectCollection GetOrderedCollection(SqlObjectCollection objects)
        {
            return GetOrderedCollection(GetArray(objects));
        }

        public SqlObjectCollection GetOrderedCollection(SqlObject[] objects)
        {
            int tableCount = 0;
            int otherCount = 0;

            // This first pass only counts, so both arrays can be sized exactly before they are
            // filled.
            foreach (SqlObject o in objects)
            {
                if (o is SqlTable)
                    tableCount++;
                else
                    otherCount++;
            }

            SqlTable[] tableObjects = new SqlTable[tableCount];
            SqlObject[] otherObjects = new SqlObject[otherCount];

            int tableIndex = 0;
            int otherIndex = 0;

            foreach (SqlObject o in objects)
            {
                if (o is SqlTable)
                {
                    tableObjects[tableIndex] = (SqlTable) o;
                    tableIndex++;
                }
                else
                {
                    otherObjects[otherIndex] = o;
                    otherIndex++;
                }
            }

            ProccessTablesDelegate<SqlTable> sortTables = new ProccessTablesDelegate<SqlTable>(ProccessTables);
            ProccessTablesDelegate<SqlObject> sortOthers = new ProccessTablesDelegate<SqlObject>(ProccessOther);
            // Each sort only swaps within its own array, so the two can run at the same time.
            IAsyncResult tablesSorted = sortTables.BeginInvoke(tableObjects, null, null);
            IAsyncResult othersSorted = sortOthers.BeginInvoke(otherObjects, null, null);

            try
            {
                // EndInvoke blocks until the sort ends and rethrows any exception it raised. The
                // nested finally still waits for the second sort and closes both wait handles when
                // the first one threw.
                sortTables.EndInvoke(tablesSorted);
            }
            finally
            {
                try
                {
                    sortOthers.EndInvoke(othersSorted);
                }
                finally
                {
                    tablesSorted.AsyncWaitHandle.Close();
                    othersSorted.AsyncWaitHandle.Close();
                }
            }

            // Tables go before all other objects in the result.
            SqlObjectCollection col = new SqlObjectCollection();

            foreach (SqlTable t in tableObjects)
            {
                col.Add(t);
            }

            foreach (SqlObject o in otherObjects)
            {
                col.Add(o);
            }
                
            return col;
        }
        
        /// <summary>
        /// When a table lists a later table of the same Type as ForeignKeyTable in its
        /// relationships, the two swap, so the named table moves earlier; self-references are
        /// ignored. Passes repeat until one makes no swap, up to 100 passes. Example: [Orders,
        /// Customers] where Orders has a key naming Customers: at i=0, x=1 matches and the swap
        /// gives [Customers, Orders]; the next pass finds nothing and stops.
        /// </summary>
        private void ProccessTables(SqlTable[] objects)
        {
            bool swapAgain = false;
            int passesLeft = 100;

            do
            {
                passesLeft--;
                swapAgain = false;

                for (int i = 0; i < (objects.Length - 1); i++)
                {    
                    if (DatabaseDifference.ObjectValidForDepends(objects[i]))
                    {  
                        for (int x = i + 1; x < objects.Length; x++)
                        {
                            if (objects[i].Type == objects[x].Type)
                            {
                                // After a swap, objects[i] holds the table that was at x, and the
                                // x loop goes on comparing that table with the rest; break only
                                // leaves the relationship loop.
                                foreach (SqlForeignKey f in objects[i].Relationships)
                                {
                                    if (f.ForeignKeyTable == objects[x].Name && f.ForeignKeyTable != objects[i].Name)
                                    {
                                        SqlTable s = objects[i];
                                        objects[i] = objects[x];
                                        objects[x] = s;
                                        swapAgain = true;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            } while (swapAgain && passesLeft > 0);
        }

        /// <summary>
        /// Orders non-table objects by text references. It first builds a whole-word regex for each
        /// distinct valid name, then records for each valid object which other names match its
        /// create script. Last, it swaps objects so that a mentioned object is moved ahead of the
        /// object that mentions it.
        /// </summary>
        private void ProccessOther(SqlObject[] objects)
        {
            List<string> names = new List<string>();
            Hashtable regx = new Hashtable();

            foreach (SqlObject o in objects)
            {
                // The name is escaped for the regex. Objects that share a name (a procedure and a
                // function, or two schemas) share one entry.
                if (DatabaseDifference.ObjectValidForDepends(o) && !regx.ContainsKey(o.Name))
                {
                    names.Add(o.Name);
                    regx.Add(o.Name, new Regex(string.Format(@"\b{0}\b", Regex.Escape(o.Name))));
                }
            }

            // conv maps an object name to its DependsIndex; a later object with the same name
            // replaces the earlier entry.
            Hashtable conv = new Hashtable();

            foreach (SqlObject o in objects)
            {
                if (DatabaseDifference.ObjectValidForDepends(o))
                {
                    if (DatabaseDifference.ObjectValidForDepends(o))
                    {
                        DependsIndex dependsIndex = new DependsIndex(o.Name);

                        // The whole create script is searched, so a name that appears only in a
                        // comment or a string literal also counts as a dependency.
                        string s = o.ScriptCreate();

                        foreach (string n in names)
                        {
                            // An object's own name is skipped, so it never depends on itself.
                            if (n != o.Name)
                            {
                                Regex r = (Regex) regx[n];

                                if (r.IsMatch(s))
                                {
                                    dependsIndex.Indexes.Add(n);
                                }
                            }
                        }

                        conv[o.Name] = dependsIndex;
                    }
                }
            }

            bool swapAgain = false;
            int count = 100;
            int place = -1;

            do
            {
                count--;
                swapAgain = false;

                // Each pass moves the first object that has a dependency later in the array to the
                // place of its furthest dependency, then starts the pass again. Without a cycle a
                // place needs fewer swaps than there are objects, so each new place gets that many
                // passes, and cyclic references end unresolved rather than hanging.
                for (int i = 0; i < (objects.Length - 1); i++)
                {
                    if (DatabaseDifference.ObjectValidForDepends(objects[i]))
                    {
                        DependsIndex dependsIndex = (DependsIndex)conv[objects[i].Name];

                        if (dependsIndex != null && dependsIndex.Indexes.Count > 0)
                        {
                            int highestIndex = -1;

                            foreach (string s in dependsIndex.Indexes)
                            {
                                // Names of objects not valid for dependencies give -1 and so never
                                // cause a move; with duplicate names, the first position counts.
                                int t = GetIndexOfObject(objects, s);

                                if (t > highestIndex)
                                    highestIndex = t;
                            }

                            // Example: [ViewA, ViewB] where ViewA's script names ViewB:
                            // highestIndex is 1 > 0, so the two swap to [ViewB, ViewA] and the
                            // pass restarts; ViewB has no later dependency, so the next pass ends
                            // the loop.
                            if (highestIndex > -1 && highestIndex > i)
                            {
                                swapAgain = true;
                                if (i != place) { place = i; count = objects.Length; }

                                SqlObject s = objects[i];
                                objects[i] = objects[highestIndex];
                                objects[highestIndex] = s;

                                break;
                            }
                        }

                    }
                }
            } while (swapAgain && count > 0);

        }

        /// <summary>
        /// Returns the first position of a valid object with the given name, or -1.
        /// </summary>
        private int GetIndexOfObject(SqlObject[] objects, string name)
        {
            for (int i = 0; i < objects.Length; i++)
            {
                if(DatabaseDifference.ObjectValidForDepends(objects[i]))
                    if (objects[i].Name == name)
                    {
                        return i;
                    }
            }

            return -1;
        }

        /// <summary>
        /// Same search as GetIndexOfObject, but returns the last matching position, or -1.
        /// </summary>
        private int GetLastIndexOfObject(SqlObject[] objects, string name)
        {
            int lastIndex = -1;

            for (int i = 0; i < objects.Length; i++)
            {
                if(DatabaseDifference.ObjectValidForDepends(objects[i]))
                    if (objects[i].Name == name)
                    {
                        lastIndex = i;
                    }
            }

            return lastIndex;
        }

        /// <summary>
        /// Wraps the array into a new collection in array order.
        /// </summary>
        private SqlObjectCollection GetCollection(SqlObject[] objects)
        {
            SqlObjectCollection items = new SqlObjectCollection();

            foreach (SqlObject o in objects)
            {
                items.Add(o);
            }

            return items;
        }

        /// <summary>
        /// Copies the collection into a new array in index order.
        /// </summary>
        private SqlObject[] GetArray(SqlObjectCollection collection)
        {
            SqlObject[] items = new SqlObject[collection.Count];

            for (int i = 0; i < collection.Count; i++)
            {
                items[i] = collection[i];
            }

            return items;
        }
    }
}
