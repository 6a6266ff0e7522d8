using System.Collections.Generic;

internal sealed partial class DataSchemaMerger
{
    /// <summary>
    /// Yields every mapped item, from any mapper, whose ColumnDisplayNameA equals the given item's.
    /// </summary>
    private static IEnumerable<SchemaItemInfo> EnumerateConflicts(IEnumerable<ColumnMapper> mappers, SchemaItemInfo item)
    {
        foreach (ColumnMapper mapper in mappers)
        {
            foreach (SchemaItemInfo mapped in mapper.GetItems())
            {
                // Compares by display name only, so items sharing a name are all treated as
                // conflicts.
                if (mapped.SchemaItem().ColumnDisplayNameA == item.SchemaItem().ColumnDisplayNameA)
                {
                    yield return mapped;
                }
            }
        }
    }
}
