/*
 * Counts the non-empty values of one column in a table store and offers scores comparing this
 * column with another candidate. Values are counted case-insensitively once, in the constructor,
 * which also fixes HasUniqueValues. The scores cover equal names, name similarity, shared values
 * and type compatibility. IsUsable needs both the schema's Unique flag and the uniqueness found in
 * the data.
 */
using System;
using System.Collections.Generic;
using Belverel.DataSync;

internal sealed class ColumnMatchCandidate
{
    public ColumnMatchCandidate(DataSchemaItem schemaItem, DataTableStore store)
    {
        SchemaItem = schemaItem;
        ValueCounts = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

        // Each row's cell is converted to a string, and null or empty results are skipped. The
        // case-insensitive comparer merges values that differ only in case.
        foreach (DataTableStoreRow row in store.Rows)
        {
            string value = DataSchemaTypeConverter.ConvertTo<string>(row[schemaItem.ColumnName]);
            if (string.IsNullOrEmpty(value))
            {
                continue;
            }

            if (ValueCounts.ContainsKey(value))
            {
                ValueCounts[value] = ValueCounts[value] + 1;
            }
            else
            {
                ValueCounts[value] = 1;
            }
        }

        // True only when every row gave a distinct non-empty value. Rows "a", "A" and "b" yield
        // two keys against three rows, so the result is false. Any empty cell also makes it false,
        // and so does an empty store.
        HasUniqueValues = store.Rows.Count > 0 && store.Rows.Count == ValueCounts.Count;
    }

    public DataSchemaItem SchemaItem { get; private set; }

    public Dictionary<string, int> ValueCounts { get; private set; }

    public bool HasValues
    {
        get { return ValueCounts.Count > 0; }
    }

    public bool HasUniqueValues { get; set; }

    public bool IsUsable
    {
        get { return SchemaItem.Unique && HasUniqueValues; }
    }

    /// <summary>
    /// Returns 1 for display names that are equal ignoring case, else 0.
    /// </summary>
    public int CompareNames(ColumnMatchCandidate other)
    {
        return SchemaItem.ColumnDisplayNameA.Equals(other.SchemaItem.ColumnDisplayNameA, StringComparison.OrdinalIgnoreCase) ? 1 : 0;
    }

    /// <summary>
    /// The score is case-sensitive: the shared prefix length, plus each name's length when the
    /// other name contains it. "Id" against "CustomerId" scores 0 + 2 = 2.
    /// </summary>
    public int ScoreSimilarity(ColumnMatchCandidate other)
    {
        int score = CommonPrefixLength(other.SchemaItem.ColumnDisplayNameA, SchemaItem.ColumnDisplayNameA);

        if (other.SchemaItem.ColumnDisplayNameA.Contains(SchemaItem.ColumnDisplayNameA))
        {
            score += SchemaItem.ColumnDisplayNameA.Length;
        }

        if (SchemaItem.ColumnDisplayNameA.Contains(other.SchemaItem.ColumnDisplayNameA))
        {
            score += other.SchemaItem.ColumnDisplayNameA.Length;
        }

        return score;
    }

    public int CountSharedValues(ColumnMatchCandidate other)
    {
        int count = 0;
        foreach (string value in other.ValueCounts.Keys)
        {
            if (ValueCounts.ContainsKey(value))
            {
                count++;
            }
        }
        return count;
    }

    /// <summary>
    /// Returns 1 when the types match or when this column is a string, whatever the other's type.
    /// So a.CompareTypes(b) can differ from b.CompareTypes(a).
    /// </summary>
    public int CompareTypes(ColumnMatchCandidate other)
    {
        if (SchemaItem.DataType == other.SchemaItem.DataType)
        {
            return 1;
        }

        if (SchemaItem.DataType == typeof(string))
        {
            return 1;
        }

        return 0;
    }

    /// <summary>
    /// Compares prefixes of second, longest first, with every prefix of first using ordinal
    /// matching. "Customer" and "Custom" give 6.
    /// </summary>
    private static int CommonPrefixLength(string first, string second)
    {
        if (string.IsNullOrEmpty(first) || string.IsNullOrEmpty(second))
        {
            return 0;
        }

        var prefixes = new List<string>();
        for (int length = first.Length; length > 0; length--)
        {
            prefixes.Add(first.Substring(0, length));
        }

        for (int length = second.Length; length > 0; length--)
        {
            string candidate = second.Substring(0, length);
            foreach (string prefix in prefixes)
            {
                if (candidate.Equals(prefix))
                {
                    return prefix.Length;
                }
            }
        }

        return 0;
    }
}
