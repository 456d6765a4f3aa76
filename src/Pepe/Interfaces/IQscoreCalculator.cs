using SequencingFiles;

namespace Pepe.Interfaces
{
    /// <summary>
    /// Interface for Qscore calculator
    /// </summary>
    public interface IQscoreCalculator
    {
        /// <summary>
        /// Returns a quality score for the variant, which LowFrequencyPostProcessor compares
        /// against QscoreThreshold.
        /// </summary>
        double Calculate(VcfVariant variant);
    }
}
