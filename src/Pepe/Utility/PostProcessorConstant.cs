namespace Pepe.Utility
{
    /// <summary>
    /// Constants used in Post Processor
    /// </summary>
    public static class PostProcessorConstant
    {
        /// <summary>
        /// Key for the Qscore added to each non-reference call, written with three decimals.
        /// </summary>
        public const string QualInfoField = "AQ";
        public const string PassFilter = "PASS";
        public const string LowQualFilter = "LowAQ";
    }
}
