/*
 * Builds a new schema that pairs source columns with target columns by comparing a limited sample
 * of both sides' data. Each source column gets a ColumnMapper over every target candidate and adds
 * at most one item to the result. A pairing is kept only when no mapper holds a candidate for the
 * same target column with a higher ComputeKey.
 */
using System.Collections.Generic;
using System.Linq;
using Belverel.DataSync;
using Belverel.DataSync.Interfaces;

internal sealed partial class DataSchemaMerger
{
  public DataSchemaMerger()
  {
  }

  public static DataSchema MergeSchemas(
    IDataSourceReader sourceReader,
    DataSchema sourceSchema,
    IDataSourceReader targetReader,
    DataSchema targetSchema,
    ToggleState options)
  {
    DataSchema result = new DataSchema();
    using (DataTableStore sourceStore = sourceSchema.GetDataTable())
    {
      using (DataTableStore targetStore = targetSchema.GetDataTable())
      {
        // ContinueLoad returns true only for counts below 1000: 999 continues and 1000 does not.
        // This caps how much each store loads.
        sourceStore.ContinueLoad = count => count < 1000;
        targetStore.ContinueLoad = count => count < 1000;
        sourceReader.SchemaMap = sourceSchema;
        targetReader.SchemaMap = targetSchema;
        DataTableStore sourceTable = sourceReader.GetDataTable(sourceStore);
        DataTableStore targetTable = targetReader.GetDataTable(targetStore);
        List<ColumnMatchCandidate> sourceCandidates = sourceSchema.Map.Select(item => new ColumnMatchCandidate(item, sourceTable)).ToList();
        List<ColumnMatchCandidate> targetCandidates = targetSchema.Map.Select(item => new ColumnMatchCandidate(item, targetTable)).ToList();

        List<ColumnMapper> mappers = sourceCandidates.Select(candidate => new ColumnMapper(candidate, targetCandidates)).ToList();
        foreach (ColumnMapper mapper in mappers)
        {
          // Unless the first option flag is set, source columns with no sampled values are
          // skipped. Unless the second is set, so are columns whose ValueCounts has one entry or
          // none.
          if (options.GetFirstFlag() || mapper.GetOwner().HasValues())
          {
            if (options.GetSecondFlag() || mapper.GetOwner().ValueCounts().Count > 1)
            {
              foreach (SchemaItemInfo match in mapper.GetItems())
              {
                // Candidates already used as a ColumnDisplayNameB in the result are passed over.
                // The first unused one ends the search through the break, whether it is added or
                // not.
                if (!result.Map.Exists(existing => existing.ColumnDisplayNameB == match.SchemaItem().ColumnDisplayNameA))
                {
                  if (CanAddWithoutConflict(mappers, match, match.ComputeKey()))
                  {
                    result.Map.Add(new DataSchemaItem(mapper.GetOwner().SchemaItem().ColumnName, mapper.GetOwner().SchemaItem().ColumnDisplayNameA, match.SchemaItem().ColumnDisplayNameA, match.SchemaItem().DataType, mapper.GetOwner().IsUsable(), false, match.SchemaItem().AllowNull, match.SchemaItem().Length));
                  }
                  break;
                }
              }
            }
          }
        }
      }
    }

    return result;
  }

  /// <summary>
  /// Fails when any mapper, the calling one included, holds a candidate for the same target column
  /// with a larger ComputeKey; ties pass. Example: keys 5 and 8 for one target mean only the column
  /// holding 8 can take it, and the other source column gets no item.
  /// </summary>
  private static bool CanAddWithoutConflict(IEnumerable<ColumnMapper> mappers, SchemaItemInfo item, int key)
  {
    foreach (SchemaItemInfo conflict in EnumerateConflicts(mappers, item))
    {
      if (conflict.ComputeKey() > key)
      {
        return false;
      }
    }

    return true;
  }

  /// <summary>
  /// Lazily yields every candidate across all mappers whose ColumnDisplayNameA equals the given
  /// item's, the item itself included.
  /// </summary>
  private static IEnumerable<SchemaItemInfo> EnumerateConflicts(IEnumerable<ColumnMapper> mappers, SchemaItemInfo item)
  {
    foreach (ColumnMapper mapper in mappers)
    {
      foreach (SchemaItemInfo mapped in mapper.GetItems())
      {
        if (mapped.SchemaItem().ColumnDisplayNameA == item.SchemaItem().ColumnDisplayNameA)
        {
          yield return mapped;
        }
      }
    }
  }
}
