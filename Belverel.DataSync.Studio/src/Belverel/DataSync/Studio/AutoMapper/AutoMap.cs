/*
 * Suggests a source-to-target column map. It samples both data sources, profiles every column as
 * an AutoMapColumn, scores each source column against every target column with AutoMapScoreCard,
 * then assigns each source to its best target in turn. A target is assigned at most once, and a
 * source is left unmapped when another source scores higher on its top remaining target.
 */
using System.Collections.Generic;
using System.Linq;
using Belverel.DataSync.Interfaces;

namespace Belverel.DataSync.Studio.AutoMapper
{
    internal class AutoMap
    {
        public static DataSchema GetAutoMappedSchema(IDataSourceReader source, DataSchema sourceSchema, IDataSourceReader target, DataSchema targetSchema, AutoMapOptions options)
        {
            var scoreList = new DataSchema();

            using (var sourceStore = sourceSchema.GetDataTable())
            using (var targetStore = targetSchema.GetDataTable())
            {
                //Limit the amount of data we load during analysis to 1000 records
                sourceStore.ContinueLoad = count => count < 1000;
                targetStore.ContinueLoad = count => count < 1000;

                source.SchemaMap = sourceSchema;
                target.SchemaMap = targetSchema;

                DataTableStore s = source.GetDataTable(sourceStore);
                DataTableStore t = target.GetDataTable(targetStore);

                //Analyze the data
                var sourceColumnList = sourceSchema.Map.Select(p => new AutoMapColumn(p, s)).ToList();
                var autoMapColumnTargetList = targetSchema.Map.Select(p => new AutoMapColumn(p, t)).ToList();

                var autoMapColumnScoreCardList = sourceColumnList.Select(column => new AutoMapScoreCard(column, autoMapColumnTargetList)).ToList();

                foreach (AutoMapScoreCard autoMapScoreCard in autoMapColumnScoreCardList)
                {
                    // Columns with no non-empty values, or with at most one distinct value (which
                    // also covers empty ones), are skipped unless the matching option is set.
                    if (!options.IncludeNullColumns && autoMapScoreCard.Column.HasValues == false)
                        continue;

                    if (!options.IncludeSameDataColumns && autoMapScoreCard.Column.Values.Count <= 1)
                        continue;

                    // Candidates arrive highest score first, and a target already taken by an
                    // earlier source is passed over for the next candidate.
                    foreach (AutoMapColumnScoreCard card in autoMapScoreCard.ScoreCard)
                    {
                        if (scoreList.Map.Exists(p => p.ColumnDisplayNameB == card.Column.ColumnDisplayNameA))
                            continue;

                        // If any source has a strictly higher score on this target, this source
                        // gets no mapping at all rather than trying a lower candidate. On a tie,
                        // the source reached first takes the target.
                        if (IsBestMatch(autoMapColumnScoreCardList, card, card.TotalScore) == false)
                            break;

                        // The entry keeps the source's name and display name, takes the target's
                        // display name as its destination, and copies the target's data type, null
                        // setting and length.
                        scoreList.Map.Add(new DataSchemaItem(autoMapScoreCard.Column.Column.ColumnName, autoMapScoreCard.Column.Column.ColumnDisplayNameA, card.Column.ColumnDisplayNameA, card.Column.DataType, autoMapScoreCard.Column.IsUniqueKeyCandidate, false, card.Column.AllowNull, card.Column.Length));
                        break;
                    }
                }
            }

            return scoreList;
        }

        private static bool IsBestMatch(IEnumerable<AutoMapScoreCard> scorecards, AutoMapColumnScoreCard card, int score)
        {
            foreach (AutoMapColumnScoreCard sc in GetMatchingSColumnScoreCards(scorecards, card))
            {
                if (sc.TotalScore > score)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Yields every card, across all source columns, that scores the same target display name
        /// (ordinal, case-sensitive), including the caller's own card.
        /// </summary>
        private static IEnumerable<AutoMapColumnScoreCard> GetMatchingSColumnScoreCards(IEnumerable<AutoMapScoreCard> scorecards, AutoMapColumnScoreCard card)
        {
            foreach (AutoMapScoreCard sc in scorecards)
            {
                foreach (AutoMapColumnScoreCard columnScoreCard in sc.ScoreCard)
                {
                    if (columnScoreCard.Column.ColumnDisplayNameA == card.Column.ColumnDisplayNameA)
                    {
                        yield return columnScoreCard;
                    }
                }
            }
        }
    }
}
