/*
 * Holds one target column's partial scores against a source column. The exact-name score is
 * weighted by 10000, so a case-insensitive name match ranks above other candidates unless the
 * remaining parts differ by 10000 or more.
 */
namespace Belverel.DataSync.Studio.AutoMapper
{
    internal class AutoMapColumnScoreCard
    {
        public DataSchemaItem Column { get; private set; }

        public int ExactNameMatch { get; set; }
        public int DataTypeMatch { get; set; }
        public int DataMatch { get; set; }
        public int UniqueValues { get; set; }
        public int FuzzyNameMatch { get; set; }

        public int TotalScore
        {
            get
            {
                return (ExactNameMatch * 10000 +
                        DataMatch +
                        DataTypeMatch +
                        UniqueValues +
                        FuzzyNameMatch);
            }
        }

        public AutoMapColumnScoreCard(DataSchemaItem column)
        {
            Column = column;
        }
    }
}
