/*
 * Streams variants from a source to a writer, resetting each filter to PASS and then setting at
 * most one failing filter. Reference calls below the depth threshold get LowDP. Other variants get
 * an AQ info field from the Qscore calculator and get LowAQ when the score is below threshold.
 * Otherwise they are checked for fragment support, with different rules for positions in the
 * priors map than for de-novo ones. Complete is reached only after the whole source has been
 * written; the finally block disposes both ends either way.
 */
using System.Collections.Generic;
using System.Linq;

using log4net;

using Pepe.Interfaces;
using Pepe.Utility;

using SequencingFiles;

namespace Pepe.Logic
{
    /// <summary>
    /// Post Processer for low frequency variants
    /// </summary>
    public class LowFrequencyPostProcessor : IPostProcessor
    {
        private readonly IVariantSource _source;
        private readonly IVcfWriter _writer;
        private readonly LowFrequencyPostProcessorConfig _config;
        private readonly IQscoreCalculator _calculator;

        private const string LowDpFilter = "LowDP";
        private const string LowSupport = "LowSupport";

        /// <summary>
        /// Chromosome name to a sorted list keyed by position; only the keys are consulted, by
        /// IsPrior.
        /// </summary>
        private readonly Dictionary<string, SortedList<int, int>> _priorPositionsByChr;

        private ILog _logger;

        public LowFrequencyPostProcessor(IVariantSource source, IVcfWriter writer, LowFrequencyPostProcessorConfig config, IQscoreCalculator calculator, Dictionary<string, SortedList<int, int>> priorPositionsByChr)
        {
            _source = source;
            _writer = writer;
            _config = config;
            _calculator = calculator;
            _priorPositionsByChr = priorPositionsByChr;

            _logger = LogManager.GetLogger(typeof(LowFrequencyPostProcessor));
        }

        /// <summary>
        /// Main entry point for Post Processor for low frequency variants
        /// </summary>
        public void Execute()
        {
            try
            {
                VcfVariant variant;
                int counter = 0;
                while ((variant = _source.GetNextVariant()) != null)
                {
                   
                    if (counter > 0 && counter % 1000 == 0)
                    {
                        _logger.DebugFormat("Processed {0} variants - currently at {1}:{2}", counter, variant.ReferenceName, variant.ReferencePosition);
                    }
                    // Any filter value read from input is overwritten.
                    variant.Filters = PostProcessorConstant.PassFilter;
                    if (variant.IsReferenceCall())
                    {
                        if (variant.GetDepth() < _config.DepthThreshold)
                        {
                            variant.Filters = LowDpFilter;
                        }
                    }
                    else
                    {
                        double qscore = _calculator.Calculate(variant);
                        variant.AddField(PostProcessorConstant.QualInfoField, qscore.ToString("0.000"));
                        // Entries are indexed by UmiStatsType, so index 0 is cross-family stitched
                        // support.
                        int[] umiStatistics = variant.GetUmiStatistics();
                        int crossFamilySuppCount = umiStatistics[(int)UmiStatsType.CrossFamilyStitched];
                        if (qscore < _config.QscoreThreshold)
                        {
                            variant.Filters = PostProcessorConstant.LowQualFilter;
                        }
                        else if (IsPrior(variant))
                        {
                            // A prior position fails when the weighted score is too low. Otherwise
                            // it fails only when both total support and cross-family support are
                            // below their thresholds.
                            if (GetWeightedScore(umiStatistics) < _config.WeightedScoreThreshold) { variant.Filters = LowSupport; }
                            else
                            {
                                if ((umiStatistics.Sum() < _config.TotalFamilySupportThreshold) &&
                                    (crossFamilySuppCount < _config.PriorsCrossFamilySupportThreshold))
                                { variant.Filters = LowSupport; }
                            }
                        }
                        else // De-novo
                        {
                            if (crossFamilySuppCount < _config.DenovoCrossFamilySupportThreshold) { variant.Filters = LowSupport; }
                        }


                    }
                    _writer.Write(variant);
                    counter++;
                }

                // Without this call the writer's Dispose discards the output, so an exception
                // while processing leaves no output file.
                _writer.Complete();
            }
            finally
            {
                _source.Dispose();
                _writer.Dispose();
            }
        }

        private bool IsPrior(VcfVariant variant)
        {
            SortedList<int, int> positions;
            return _priorPositionsByChr.TryGetValue(variant.ReferenceName, out positions) && positions.ContainsKey(variant.ReferencePosition);
        }

        /// <summary>
        /// Dot product of the configured factors with the leading statistics; e.g. factors 1, 0.5
        /// with statistics 2, 4 gives 4. Statistics beyond the factor count are ignored.
        /// </summary>
        private float GetWeightedScore(int[] statistics)
        {
            float ret = 0;
            for (int i = 0; i < _config.WeightedScoreFactors.Length; i++)
            {
                ret += statistics[i] * _config.WeightedScoreFactors[i];
            }
            return ret;
        }
    }
}
