/*
 * Settings for the baseline-only processor: the minimum qscore before flagging.
 */
namespace Pepe.Logic
{
    public class BaselineOnlyPostProcessorConfig
    {
        public int QscoreThreshold { get; set; }
    }
}
