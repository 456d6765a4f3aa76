/*
 * Streams variants from a source to a writer. Each non-reference call is scored with the qscore
 * calculator, and the score is recorded as a genotype field formatted to three decimals. A
 * low-quality filter is added when the score falls below the configured threshold. Reference calls
 * pass through unchanged. Source and writer are disposed when Execute ends, whether or not it
 * fails.
 */
using log4net;
using Pepe.Interfaces;
using Pepe.Utility;
using SequencingFiles;

namespace Pepe.Logic
{
    public class BaselineOnlyPostProcessor : IPostProcessor
    {
        private readonly IQscoreCalculator _calculator;
        private readonly BaselineOnlyPostProcessorConfig _config;
        private readonly ILog _logger;
        private readonly IVariantSource _source;
        private readonly IVcfWriter _writer;

        public BaselineOnlyPostProcessor(IVariantSource source, IVcfWriter writer, BaselineOnlyPostProcessorConfig config, IQscoreCalculator calculator)
        {
            _source = source;
            _writer = writer;
            _config = config;
            _calculator = calculator;
            _logger = LogManager.GetLogger(typeof (BaselineOnlyPostProcessor));
        }

        public void Execute()
        {
            try
            {
                VcfVariant variant;
                var count = 0;
                while ((variant = _source.GetNextVariant()) != null)
                {
                    // Progress is logged every 1000 variants, skipping zero. count holds the
                    // number already written, so the message names the variant about to be
                    // processed.
                    if (count > 0 && count % 1000 == 0)
                    {
                        _logger.DebugFormat("Processed {0} variants - currently at {1}:{2}", count, variant.ReferenceName, variant.ReferencePosition);
                    }

                    if (!variant.IsReferenceCall())
                    {
                        var qscore = _calculator.Calculate(variant);
                        variant.AddField(PostProcessorConstant.QualInfoField, qscore.ToString("0.000"));

                        // Example: with threshold 10, a qscore of 9.5 marks the variant. A PASS
                        // filter is replaced outright, while existing filters get the low-quality
                        // filter appended after a semicolon.
                        if (qscore < _config.QscoreThreshold)
                        {
                            if (variant.Filters == PostProcessorConstant.PassFilter)
                            {
                                variant.Filters = PostProcessorConstant.LowQualFilter;
                            }
                            else
                            {
                                variant.Filters += string.Format(";{0}", PostProcessorConstant.LowQualFilter);
                            }
                        }
                    }

                    _writer.Write(variant);

                    count++;
                }

                // Complete is reached only after every variant was written; on an exception the
                // writer is disposed without it.
                _writer.Complete();
            }
            finally
            {
                _source.Dispose();
                _writer.Dispose();
            }
        }
    }
}
