/*
 * Scores each candidate column against a target column and lazily yields the scored items whose
 * combined key is at least 3; no comparison runs until the result is enumerated.
 */
using System.Collections.Generic;

internal sealed partial class ColumnMapper
{
    private static IEnumerable<SchemaItemInfo> BuildItems(ColumnMatchCandidate target, IEnumerable<ColumnMatchCandidate> candidates)
    {
        foreach (ColumnMatchCandidate candidate in candidates)
        {
            SchemaItemInfo info = new SchemaItemInfo(candidate.SchemaItem());
            info.SetPosition(candidate.CompareNames(target));
            info.SetDepth(candidate.CountSharedValues(target));
            // Rank is 1 only when both the candidate and the target hold unique values.
            info.SetRank(candidate.HasUniqueValues() && target.HasUniqueValues() ? 1 : 0);
            info.SetLength(candidate.CompareTypes(target));
            info.SetWeight(candidate.ScoreSimilarity(target));
            if (info.ComputeKey() >= 3)
            {
                yield return info;
            }
        }
    }
}
