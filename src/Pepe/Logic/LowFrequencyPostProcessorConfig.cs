namespace Pepe.Logic
{
    /// <summary>
    /// Config object for Post Processor for low frequency variants
    /// </summary>
    public class LowFrequencyPostProcessorConfig
    {
        public int DepthThreshold { get; set; }
        public int QscoreThreshold { get; set; }
        public int PriorsCrossFamilySupportThreshold { get; set; }
        public int DenovoCrossFamilySupportThreshold { get; set; }
        public int TotalFamilySupportThreshold { get; set; }
        public float WeightedScoreThreshold { get; set; }
        /// <summary>
        /// One weight per UMI statistic, in UmiStatsType order. It must not be longer than the
        /// statistics array.
        /// </summary>
        public float[] WeightedScoreFactors { get; set; }
    }
}
