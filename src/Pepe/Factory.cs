/*
 * Builds one post processor per VCF file from validated options. A single qscore calculator and,
 * in low-frequency mode, a priors map are created once in the constructor. CreatePostProcessor
 * reads the input file's header lines first. It then wires a variant source, a writer carrying
 * those headers and the mode's config into either the low-frequency or the baseline-only
 * processor. Every processor built by one factory shares the same calculator and priors instances.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Pepe.Interfaces;
using Pepe.Logic;
using SequencingFiles;

namespace Pepe
{
    public class Factory
    {
        private const char _delimiter = '\t';
        private readonly ApplicationOptions _options;
        private readonly IQscoreCalculator _calculator;

        /// <summary>
        /// Maps chromosome name to its prior positions; stays null in baseline-only mode.
        /// </summary>
        public Dictionary<string, SortedList<int, int>> Priors { get; private set; }

        public Factory(ApplicationOptions options)
        {
            _options = options;
            // The calculator is created once here and handed to every processor this factory
            // builds.
            _calculator = CreateCalculator();

            if (_options.Mode == Utility.Mode.LowFrequency)
            {
                Priors = LoadPriors();
            }
        }

        private IQscoreCalculator CreateCalculator()
        {
            return new BaselineQscoreCalculator(_options.BaselineFile, _options.BaselineNeighborhoodSize, _options.SumBaseline, _options.BaselineMethod);
        }

        public IPostProcessor CreatePostProcessor(string vcfFile, string outputVcfFile)
        {
            List<string> headerLines;

            // The header lines come from a separate reader that is closed before the source opens
            // the same file, so the writer can copy them into the output.
            using (var vcfReader = new VcfReader(vcfFile, true, false))
            {
                headerLines = vcfReader.HeaderLines;
            }

            var source = new VcfVariantSource(vcfFile);
            // Program sets outputVcfFile to a .tmp path beside the input when no output folder is
            // given.
            var writer = new VcfVariantWriter(outputVcfFile, _options.QscoreThreshold, headerLines);

            var processor = _options.Mode == Utility.Mode.LowFrequency
                ? (IPostProcessor)new LowFrequencyPostProcessor(
                    source,
                    writer,
                    new LowFrequencyPostProcessorConfig
                    {
                        DepthThreshold = _options.DepthThreshold,
                        QscoreThreshold = _options.QscoreThreshold,
                        DenovoCrossFamilySupportThreshold = _options.DenovoCrossFamilySupportThreshold,
                        PriorsCrossFamilySupportThreshold = _options.PriorsCrossFamilySupportThreshold,
                        TotalFamilySupportThreshold = _options.TotalFamilySupportThreshold,
                        WeightedScoreThreshold = _options.WeightedScoreThreshold,
                        WeightedScoreFactors = _options.WeightedScoreFactors
                    }, 
                    _calculator,
                    Priors)
                : new BaselineOnlyPostProcessor(
                    source,
                    writer,
                    new BaselineOnlyPostProcessorConfig
                    {
                        QscoreThreshold = _options.QscoreThreshold
                    },
                    _calculator);

            return processor;
        }

        public Dictionary<string, SortedList<int, int>> LoadPriors()
        {
            // Each position is keyed by itself in a SortedList, so positions stay ordered per
            // chromosome and a position listed in several files is stored once.
            var priors = new Dictionary<string, SortedList<int, int>>();

            foreach (var priorsFile in _options.PriorFiles)
            {
                using (var reader = new StreamReader(priorsFile))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        // Lines starting with # are skipped. Every other line needs at least two
                        // tab-separated columns with an integer in the second, or parsing throws.
                        if (line.StartsWith("#")) continue;

                        var columns = line.Split(_delimiter);
                        var chromosome = columns[0];
                        var position = int.Parse(columns[1]);

                        SortedList<int, int> positions;
                        if (!priors.TryGetValue(chromosome, out positions))
                        {
                            positions = new SortedList<int, int>();
                            priors[chromosome] = positions;
                        }

                        // For example, chr1 position 100 appearing in two prior files produces a
                        // single entry.
                        if (!positions.ContainsKey(position))
                        {
                            positions.Add(position, position);
                        }
                    }
                }
            }

            return priors;
        }
    }
}
