/*
 * Ranks all target columns for one source column. Every target is scored, those under 3 are
 * dropped, and the rest are kept in descending score order for AutoMap to walk.
 */
using System.Collections.Generic;
using System.Linq;

namespace Belverel.DataSync.Studio.AutoMapper
{
    internal class AutoMapScoreCard
    {
        //For each source column 
        public IEnumerable<AutoMapColumnScoreCard> ScoreCard { get; private set; }
        public AutoMapColumn Column { get; private set; }

        public AutoMapScoreCard(AutoMapColumn column, IEnumerable<AutoMapColumn> scoreList)
        {
            Column = column;
            // ToList runs the lazy scoring once, since AutoMap enumerates ScoreCard repeatedly;
            // the sort is stable, so equal totals keep target order.
            ScoreCard = CalculateScores(column, scoreList).OrderByDescending(p => p.TotalScore).ToList();
        }

        private IEnumerable<AutoMapColumnScoreCard> CalculateScores(AutoMapColumn column, IEnumerable<AutoMapColumn> scoreList)
        {
            foreach (var player in scoreList)
            {
                var playerScore = new AutoMapColumnScoreCard(player.Column)
                                      {
                                          ExactNameMatch = player.IsExactMatch(column),
                                          DataMatch = player.IsDataMatch(column),
                                          UniqueValues = ((player.IsUniqueValues) && (column.IsUniqueValues)) ? 1 : 0,
                                          DataTypeMatch = player.IsDataTypeMatch(column),
                                          FuzzyNameMatch = player.IsNameLikleyMatch(column),
                                      };


                // A string target that shares one value and has no name overlap scores 1 + 1 = 2
                // and is discarded.
                if (playerScore.TotalScore >= 3)
                {
                    yield return playerScore;
                }
            }
        }
    }
}
