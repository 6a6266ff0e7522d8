/*
 * Profiles one schema column from sampled rows and scores it against another column by name, data
 * and type; each comparison returns a small integer that AutoMapScoreCard adds into a total.
 */
using System;
using System.Collections.Generic;

namespace Belverel.DataSync.Studio.AutoMapper
{
    internal class AutoMapColumn
    {
        public DataSchemaItem Column { get; private set; }
        /// <summary>
        /// Counts each non-empty string value, with keys compared ignoring case, so "ABC" and "abc"
        /// share one entry.
        /// </summary>
        public Dictionary<string, int> Values { get; private set; }

        public bool HasValues
        {
            get { return (Values.Count > 0); }
        }

        public bool IsUniqueValues { get; set; }

        //Best candidate for Unique Key column
        public bool IsUniqueKeyCandidate
        {
            get { return Column.Unique && IsUniqueValues; }
        }

        public AutoMapColumn(DataSchemaItem item, DataTableStore store)
        {
            Column = item;
            Values = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

            foreach (DataTableStoreRow row in store.Rows)
            {
                string value = DataSchemaTypeConverter.ConvertTo<string>(row[item.ColumnName]);
                if (!string.IsNullOrEmpty(value))
                {
                    if (Values.ContainsKey(value))
                    {
                        Values[value] = Values[value] + 1;
                    }
                    else
                    {
                        Values[value] = 1;
                    }
                }
            }

            // True only when every row gave a distinct non-empty value: rows "a", "b", "" give 2
            // keys for 3 rows, so false; an empty store is also false.
            IsUniqueValues = ((store.Rows.Count > 0) && (store.Rows.Count) == Values.Count);
        }

        public int IsExactMatch(AutoMapColumn item)
        {
            return Column.ColumnDisplayNameA.Equals(item.Column.ColumnDisplayNameA, StringComparison.OrdinalIgnoreCase) ? 1 : 0;
        }

        /// <summary>
        /// Adds the longest common prefix to the length of either name when it is contained in the
        /// other. "Customer" against "CustomerId" gives 8 + 8 = 16, and two names "Id" give 2 + 2 +
        /// 2 = 6; prefix and containment checks are case-sensitive.
        /// </summary>
        public int IsNameLikleyMatch(AutoMapColumn item)
        {
            int score = CommonStringLength(item.Column.ColumnDisplayNameA, Column.ColumnDisplayNameA);

            if (item.Column.ColumnDisplayNameA.Contains(Column.ColumnDisplayNameA))
            {
                score += Column.ColumnDisplayNameA.Length;
            }

            if (Column.ColumnDisplayNameA.Contains(item.Column.ColumnDisplayNameA))
            {
                score += item.Column.ColumnDisplayNameA.Length;
            }

            return score;
        }

        /// <summary>
        /// Counts distinct shared values, not rows, matched ignoring case.
        /// </summary>
        public int IsDataMatch(AutoMapColumn item)
        {
            int score = 0;

            foreach (string key in item.Values.Keys)
            {
                if (Values.ContainsKey(key))
                {
                    score++;
                }
            }

            return score;
        }

        public int IsDataTypeMatch(AutoMapColumn item)
        {
            if (Column.DataType == item.Column.DataType)
            {
                return 1;
            }

            // A string-typed column accepts any type from the other side, so the result depends on
            // which column the method is called on.
            if (Column.DataType == typeof(string))
            {
                return 1;
            }

            return 0;
        }

        /// <summary>
        /// Returns the longest common prefix length by trying prefixes of both strings longest
        /// first; "OrderDate" and "OrderId" give 5, and strings whose first characters differ give
        /// 0.
        /// </summary>
        private static int CommonStringLength(string str1, string str2)
        {
            if (string.IsNullOrEmpty(str1) || string.IsNullOrEmpty(str2))
                return 0;

            List<string> segments = new List<string>();
            for (int i = str1.Length; i > 0; i--)
            {
                segments.Add(str1.Substring(0, i));
            }

            for (int i = str2.Length; i > 0; i--)
            {
                string r = str2.Substring(0, i);
                foreach (string s in segments)
                {
                    if (r.Equals(s))
                    {
                        return s.Length;
                    }
                }
            }

            return 0;
        }
    }
}
