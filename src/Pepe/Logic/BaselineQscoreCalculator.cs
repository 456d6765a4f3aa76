/*
 * Loads a tab-separated table of per-sample baseline values keyed by chromosome and position, then
 * scores each variant by how far its frequency stands out from the baselines found in a window of
 * positions around it. The constructor loads the table once into a nested dictionary. Calculate
 * gathers the window and collapses each sample's values to a sum or maximum. It then turns a
 * p-value into a Phred-style score, from either a Kolmogorov-Smirnov comparison of distances or a
 * Wilcoxon rank-sum test. A window with no baseline rows gives a score of 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using log4net;

using MathNet.Numerics.Distributions;

using Pepe.Interfaces;
using Pepe.Utility;

using SequencingFiles;

namespace Pepe.Logic
{
    /// <summary>
    /// Input data consists of a header line followed by rows of chromosome, position -> one baseline value for each sample
    /// </summary>
    public class BaselineQscoreCalculator : IQscoreCalculator
    {
        private const char _delimiter = '\t';

        /// <summary>
        /// Chromosome name, then position, then one value per sample in header column order; Load
        /// fills it once and later calls only read it.
        /// </summary>
        private readonly Dictionary<string, Dictionary<int, float[]>> _baselineLookup = new Dictionary<string, Dictionary<int, float[]>>();
        /// <summary>
        /// Half-width of the window: positions this far on either side of the variant are searched.
        /// </summary>
        private int _neighborhoodSize;
        private int _numSamples;
        private bool _useSum;
        private BaselineMethod _method;
        /// <summary>
        /// Stands in for a zero distance or a zero baseline, so the compared values are never
        /// exactly zero.
        /// </summary>
        private const float _minValue = 0.000001f;
        /// <summary>
        /// Marks a sample with no baseline in the window; any such entry makes GetBaselineQscore
        /// return 0.
        /// </summary>
        private const float _badValue = -1f;
        private readonly ILog _logger;

        public BaselineQscoreCalculator(string baselineFile, int neighborhoodSize, bool useSum = false, BaselineMethod method = BaselineMethod.KS)
        {
            _neighborhoodSize = neighborhoodSize;
            _useSum = useSum;
            _method = method;

            _logger = LogManager.GetLogger(typeof(BaselineQscoreCalculator));

            // Loading in the constructor means a bad file fails construction, not the first
            // Calculate.
            Load(baselineFile);
        }

        private void Load(string baselineFile)
        {
            try
            {
                using (var reader = new StreamReader(baselineFile))
                {
                    // The header fixes the sample count as its field count minus the chromosome
                    // and position columns, so "chr\tpos\tA\tB" gives 2. An empty file makes
                    // ReadLine return null and Trim throw, and the catch below reports that.
                    string line = reader.ReadLine().Trim();
                    _numSamples = line.Split(_delimiter).Length - 2;
                    if (_numSamples < 1) // There should be at least one sample
                    {
                        throw new Exception("Invalid file format");
                    }

                    line = reader.ReadLine();
                    while (line != null)
                    {
                        string[] lineData = line.Trim().Split(_delimiter);
                        // Every data row must have exactly as many fields as the header.
                        if (lineData.Length != _numSamples + 2)
                        {
                            throw new Exception(string.Format("Fields in line do not match column header: {0}", line));
                        }

                        string chromosome = lineData[0];
                        int position = int.Parse(lineData[1]);

                        var data = new float[_numSamples];
                        for (int i = 2; i < lineData.Length; i++)
                        {
                            data[i - 2] = float.Parse(lineData[i]);
                        }

                        Dictionary<int, float[]> positionLookup;
                        if (!_baselineLookup.TryGetValue(chromosome, out positionLookup))
                        {
                            positionLookup = new Dictionary<int, float[]>();
                            _baselineLookup[chromosome] = positionLookup;
                        }

                        // A repeated chromosome and position overwrites the earlier row.
                        positionLookup[position] = data;

                        line = reader.ReadLine();
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure, including number parse errors, is rethrown with the file name and
                // the original exception as inner.
                throw new Exception(string.Format("Unable to load baseline file '{0}'", baselineFile), e);
            }
        }

        /// <summary>
        /// Calculate the Qscore according to the loaded baseline values
        /// </summary>
        public double Calculate(VcfVariant variant)
        {
            float[] neighborhoodBaselines = GetBaselineForNeighborhood(variant.ReferenceName, variant.ReferencePosition);
            return GetBaselineQscore(variant.GetFrequency(), neighborhoodBaselines, _method);
        }

        public static double GetBaselineQscore(float variantFrequency, float[] baselines, BaselineMethod method)
        {
            // Baselines for a window come back either all set or all marked bad, so this returns 0
            // exactly when no row was found.
            if (Array.Exists(baselines, element => element == _badValue))
            {
                return 0;
            }
            double pvalue;
            if (method == BaselineMethod.Wilcox)
            {
                // Wilcoxon compares the raw frequency against the baselines themselves, so only a
                // frequency ranked above them yields a small p-value.
                pvalue = GetPValueWilcox(
                    new List<double> { variantFrequency },
                    baselines.Select(b => b == 0 ? (double)_minValue : b).ToList());
            }
            else
            {
                // KS compares how far the variant lies from each baseline with how far the
                // baselines lie from one another.
                List<double> testDistances = new List<double>();
                foreach (float baseline in baselines)
                {
                    testDistances.Add(GetDistance(variantFrequency, baseline));
                }

                // This gives n(n-1)/2 pairwise distances; with one sample it is empty, so n below
                // is 0, the p-value is 1 and the score is 0.
                List<double> baselineDistances = new List<double>();
                for (int i = 0; i < baselines.Length; i++)
                {
                    for (int j = i + 1; j < baselines.Length; j++)
                    {
                        baselineDistances.Add(GetDistance(baselines[i], baselines[j]));
                    }
                }

                pvalue = GetPValueKS(testDistances, baselineDistances);
            }
            // Phred scaling: p = 0.01 gives 20 and p = 1 gives 0.
            return -10 * Math.Log10(pvalue);
        }

        private static float GetDistance(float distance1, float distance2)
        {
            float delta = Math.Abs(distance1 - distance2);
            if (delta == 0)
            {
                delta = _minValue;
            }
            return delta;
        }

        /// <summary>
        /// Collects every loaded row in the window for each sample and collapses it with sum or
        /// max. For example, size 2 at position 100 reads rows 98 to 102, and at position 1 the
        /// window starts at 1.
        /// </summary>
        public float[] GetBaselineForNeighborhood(string chrName, int variantPosition)
        {
            Dictionary<int, float[]> positionLookup;
            List<float>[] expandedValues = new List<float>[_numSamples];
            if (!_baselineLookup.TryGetValue(chrName, out positionLookup))
            {
                // An unknown chromosome leaves every list null, so every returned value is the bad
                // marker.
                _logger.DebugFormat("Unable to find baseline values for {0}", chrName);
            }
            else
            {
                int startPosition = Math.Max(1, variantPosition - _neighborhoodSize);
                int endPosition = variantPosition + _neighborhoodSize;
                for (int i = startPosition; i <= endPosition; i++)
                {
                    float[] values;
                    if (positionLookup.TryGetValue(i, out values))
                    {
                        for (int j = 0; j < _numSamples; j++)
                        {
                            if (expandedValues[j] == null)
                            {
                                expandedValues[j] = new List<float>();
                            }
                            expandedValues[j].Add(values[j]);
                        }
                    }
                }
            }
            float[] baselines = new float[_numSamples];
            for (int i = 0; i < _numSamples; i++)
            {
                if (expandedValues[i] == null)
                {
                    baselines[i] = _badValue;
                }
                else
                {
                    baselines[i] = _useSum ? expandedValues[i].Sum() : expandedValues[i].Max();
                }
            }
            return baselines;
        }

        /// <summary>
        /// Computes the one-sided two-sample KS statistic D as the largest amount the baseline CDF
        /// exceeds the test CDF, and returns exp(-2·n·D²). For example, frequency 1 against
        /// baselines 0, 0.25, 0.5 gives test distances 1, 0.75, 0.5 and baseline distances 0.25,
        /// 0.5, 0.25. The running sums reach -2/3, so D = 2/3, n = 1.5, p ≈ 0.264 and the score is
        /// about 5.8.
        /// </summary>
        private static double GetPValueKS(List<double> testDistribution, List<double> baselineDistribution)
        {
            int lenBaseline = baselineDistribution.Count();
            int lenTest = testDistribution.Count();
            // Effective sample size n1·n2/(n1+n2) used in the asymptotic p-value.
            float n = (float) lenTest * lenBaseline / (lenTest + lenBaseline);

            List<KSStat> ksStats = new List<KSStat>();
            // Test values step the running sum up by 1/n1 and baseline values step it down by
            // 1/n2, so after all values it returns to about 0.
            ksStats.AddRange(testDistribution.Select(d => new KSStat(d, 1f / lenTest)));
            ksStats.AddRange(baselineDistribution.Select(d => new KSStat(d, -1f / lenBaseline)));
            ksStats.Sort((stat1, stat2) => stat1.Key.CompareTo(stat2.Key));

            double cumSum = 0;
            List<KSStat> filteredKSStats = new List<KSStat>();
            KSStat lastStat = null;
            foreach (KSStat ksStat in ksStats)
            {
                cumSum += ksStat.ZContribution;
                ksStat.ZCumSum = cumSum;
                // Only the last entry of each run of equal keys is kept, so the minimum is read
                // after a tie group is fully counted and does not depend on how Sort ordered the
                // tied entries.
                if (lastStat != null && ksStat.Key != lastStat.Key)
                {
                    filteredKSStats.Add(lastStat);
                }
                lastStat = ksStat;
            }
            filteredKSStats.Add(ksStats.Last());

            double maxZ = -1 * (filteredKSStats.Count != ksStats.Count ? filteredKSStats.Min(s => s.ZCumSum) : ksStats.Min(s => s.ZCumSum));
            double pValue = Math.Exp(-2 * n * Math.Pow(maxZ, 2));
            // Keeps the value in [0, 1] before the logarithm.
            pValue = Math.Min(1, Math.Max(0, pValue));

            return pValue;
        }

        /// <summary>
        /// Standardizes the Mann-Whitney U for the test values with a tie-corrected variance, and
        /// returns the upper-tail normal probability. For example, 0.5 against 0.1, 0.2, 0.3 ranks
        /// 4th, so U = 4 - 1 - 1.5 = 1.5, sd = √(0.25·5) ≈ 1.118, z ≈ 0.894 and p ≈ 0.186.
        /// </summary>
        private static double GetPValueWilcox(List<double> testDistribution, List<double> baselineDistribution)
        {
            List<double> values = new List<double>();
            values.AddRange(testDistribution);
            values.AddRange(baselineDistribution);
            int lenTest = testDistribution.Count;
            int lenBaseline = baselineDistribution.Count;

            Dictionary<double, RankStats> rankStats = GetRanks(values);

            // Calculate U as the sum of ranks for the variable related to the test distribution, minus so that the minimum value is 0
            double U = testDistribution.Sum(x => rankStats[x].Rank) - ((lenTest * (lenTest + 1)) / 2f) - ((lenTest * lenBaseline) / 2f);
            // Each tie group of size t adds t³ - t; with no ties the term is 0.
            double tieTerm = rankStats.Values.Sum(r => Math.Pow(r.Count, 3) - r.Count);
            double sdU = Math.Sqrt(((lenTest * lenBaseline) / 12f) * (lenTest + lenBaseline + 1 - (tieTerm / ((lenTest + lenBaseline) * (lenTest + lenBaseline - 1)))));

            U = (U - 0.5) / sdU; // Apply continuity adjustment and standardize
            Normal stdNormal = new Normal();
            return 1 - stdNormal.CumulativeDistribution(U);
        }

        private class RankStats
        {
            public double Key;
            public int Count;
            public float Rank;
        }

        private class KSStat
        {
            public double Key;
            public float ZContribution;
            public double ZCumSum;

            public KSStat(double key, float contribution)
            {
                Key = key;
                ZContribution = contribution;
            }
        }

        /// <summary>
        /// Sorts and groups equal values, giving each group the average of the consecutive ranks it
        /// occupies. For example, 0.2, 0.1, 0.2 gives rank 1 to 0.1 and rank 2.5 to 0.2.
        /// </summary>
        private static Dictionary<double, RankStats> GetRanks(List<double> values)
        {
            var tieGroups = (from x in values orderby x group x by x into g select new RankStats { Key = g.Key, Count = g.Count() });
            var ranksByValue = new Dictionary<double, RankStats>();
            int index = 0;
            foreach (RankStats tie in tieGroups)
            {
                int tieCount = tie.Count;
                int sum = 0;
                for (int i = 0; i < tieCount; i++)
                {
                    sum += ++index;
                }

                tie.Rank = (sum / (float)tieCount);
                ranksByValue.Add(tie.Key, tie);
            }
            return ranksByValue;
        }
    }
}
