/*
 * Holds every command-line setting for the post processor, with defaults set in the constructor,
 * and Validate checks them and normalizes some before use. Validate must run before the options
 * are consumed. It turns an input folder into the list of its .vcf files, replaces a missing
 * prior-file list with an empty array in low-frequency mode, and caps the thread count at the
 * processor count. The checks written here throw ArgumentException describing the problem.
 */
using System;
using System.IO;
using System.Linq;
using Pepe.Utility;
using Pisces.Domain.Utility;

namespace Pepe
{
    public class ApplicationOptions
    {
        public Mode Mode { get; set; }

        public string VcfInputFolder { get; set; }

        public string[] VcfInputFiles { get; set; }

        public string OutputFolder { get; set; }

        public string[] PriorFiles { get; set; }

        public string BaselineFile { get; set; }

        public int DepthThreshold { get; set; }

        public int QscoreThreshold { get; set; }

        public int PriorsCrossFamilySupportThreshold { get; set; }

        public int DenovoCrossFamilySupportThreshold { get; set; }

        public int TotalFamilySupportThreshold { get; set; }

        public float WeightedScoreThreshold { get; set; }

        public float[] WeightedScoreFactors { get; set; }

        public int BaselineNeighborhoodSize { get; set; }

        public BaselineMethod BaselineMethod { get; set; }

        public bool SumBaseline { get; set; }

        public int MaxThreads { get; set; }

        /// <summary>
        /// Defaults cover the thresholds, mode and baseline method; input, output, baseline and
        /// prior file paths stay null, and SumBaseline stays false.
        /// </summary>
        public ApplicationOptions()
        {
            Mode = Mode.LowFrequency;
            MaxThreads = 20;
            DepthThreshold = 500;
            QscoreThreshold = 10;
            PriorsCrossFamilySupportThreshold = 1;
            DenovoCrossFamilySupportThreshold = 2;
            TotalFamilySupportThreshold = 2;
            WeightedScoreThreshold = 0.5f;
            // Validate requires exactly four factors. The usage text gives their order as cross
            // family stitched, cross family non stitched, single family stitched and single family
            // non stitched.
            WeightedScoreFactors = new[] { 1.0f, 0.7f, 0.7f, 0.1f };
            BaselineNeighborhoodSize = 3;
            BaselineMethod = BaselineMethod.KS;
        }

        public void Validate()
        {
            // Exactly one of an input file list or an input folder must be given; a
            // whitespace-only folder counts as absent.
            var hasInputFiles = VcfInputFiles != null && VcfInputFiles.Length > 0;
            var hasInputFolder = !string.IsNullOrWhiteSpace(VcfInputFolder);

            if (!hasInputFiles && !hasInputFolder)
            {
                throw new ArgumentException("No input files or input folder");
            }

            if (hasInputFiles && hasInputFolder)
            {
                throw new ArgumentException("Only specify either input files or input folder, not both");
            }

            if (hasInputFiles)
            {
                if (VcfInputFiles.Length > 96)
                {
                    throw new ArgumentException("Number of input files specified exceeds maximum of 96.");
                }

                // Distinct compares paths as exact strings, so the same file written two different
                // ways passes this check.
                if (VcfInputFiles.Distinct().Count() != VcfInputFiles.Count())
                {
                    throw new ArgumentException("Duplicate input files detected.");
                }

                foreach (var file in VcfInputFiles)
                {
                    if (!File.Exists(file))
                    {
                        throw new ArgumentException(string.Format("File '{0}' does not exist.", file));
                    }
                }
            }

            if (hasInputFolder && !Directory.Exists(VcfInputFolder))
            {
                throw new ArgumentException(string.Format("Folder {0} not found", VcfInputFolder));
            }

            if (string.IsNullOrEmpty(BaselineFile))
            {
                throw new ArgumentException("No baseline file provided");
            }

            if (!File.Exists(BaselineFile))
            {
                throw new ArgumentException(string.Format("Baseline file '{0}' does not exist.", BaselineFile));
            }

            // Prior files are checked only in low-frequency mode. An absent list becomes an empty
            // array so Factory.LoadPriors can iterate it, which then yields an empty priors map.
            if (Mode == Mode.LowFrequency)
            {
                if (PriorFiles == null || PriorFiles.Length == 0)
                {
                    PriorFiles = new string[0];
                }

                foreach (var priorFile in PriorFiles)
                {
                    if (!File.Exists(priorFile))
                    {
                        throw new ArgumentException(string.Format("Priors file '{0}' does not exist.", priorFile));
                    }
                }
            }

            // The four factors are read by index below, so any other count is rejected here first.
            if (WeightedScoreFactors.Length != 4)
            {
                throw new ArgumentException("Weighted score factors should contain four factors.");
            }

            // Each value is checked against the lower and upper bounds passed in; the neighborhood
            // size has the tightest bounds, 0 to 10.
            ValidationHelper.VerifyRange(DepthThreshold, 1, int.MaxValue, "Depth threshold");
            ValidationHelper.VerifyRange(QscoreThreshold, 0, int.MaxValue, "Baseline qscore threshold");
            ValidationHelper.VerifyRange(PriorsCrossFamilySupportThreshold, 0, int.MaxValue, "Priors ross family support threshold");
            ValidationHelper.VerifyRange(DenovoCrossFamilySupportThreshold, 0, int.MaxValue, "Denovo cross family support threshold");
            ValidationHelper.VerifyRange(TotalFamilySupportThreshold, 0f, int.MaxValue, "Total family support threshold");
            ValidationHelper.VerifyRange(WeightedScoreThreshold, 0f, int.MaxValue, "Weighted score threshold");
            ValidationHelper.VerifyRange(WeightedScoreFactors[0], 0f, int.MaxValue, "Weighted score factor");
            ValidationHelper.VerifyRange(WeightedScoreFactors[1], 0f, int.MaxValue, "Weighted score factor");
            ValidationHelper.VerifyRange(WeightedScoreFactors[2], 0f, int.MaxValue, "Weighted score factor");
            ValidationHelper.VerifyRange(WeightedScoreFactors[3], 0f, int.MaxValue, "Weighted score factor");
            ValidationHelper.VerifyRange(BaselineNeighborhoodSize, 0, 10, "Baseline neighborhood size");

            var numCpu = Environment.ProcessorCount;

            // A zero or negative MaxThreads is left unchanged; otherwise it is capped, e.g. 20 on
            // an 8-processor machine becomes 8.
            if (MaxThreads > 0)
            {
                MaxThreads = Math.Min(numCpu, MaxThreads);
            }

            // This runs after the folder's existence check. VcfInputFiles is then filled from the
            // folder's top-level *.vcf files, and a folder with none is an error.
            if (!string.IsNullOrEmpty(VcfInputFolder))
            {
                VcfInputFiles = Directory.GetFiles(VcfInputFolder, "*.vcf");
                if (!VcfInputFiles.Any())
                {
                    throw new ArgumentException(string.Format("No files found in {0}", VcfInputFolder));
                }
            }
        }
    }
}
