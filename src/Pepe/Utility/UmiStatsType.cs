namespace Pepe.Utility
{
    /// <summary>
    /// UMI statistic record type
    /// </summary>
    public enum UmiStatsType
    {
        /// <summary>
        /// Values are indexes into the GetUmiStatistics array and into WeightedScoreFactors.
        /// </summary>
        CrossFamilyStitched = 0,
        CrossFamilyNonStitched = 1,
        SingleFamilyStitched = 2,
        SingleFamilyNonStitched = 3
    }
}
