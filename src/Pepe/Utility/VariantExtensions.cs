/*
 * Extension methods over VcfVariant that detect reference calls and read depth, variant frequency
 * and UMI statistics. Depth comes from the INFO fields, and frequency and UMI statistics come from
 * the first sample's genotype fields. AddField appends a new field to that same first genotype and
 * to the tag order.
 */
using System;
using System.Collections.Generic;
using SequencingFiles;

namespace Pepe.Utility
{
    public static class VariantExtensions
    {
        private const string DepthInfoField = "DP";
        private const string UmiStatsInfoField = "US";
        private const string FrequencyInfoField = "VF";
        private const char Delimiter = ',';

        public static bool IsReferenceCall(this VcfVariant variant)
        {
            // A variant with no alternate alleles, or with '.' as its first alternate, counts as a
            // reference call.
            return (variant.VariantAlleles.Length == 0) || (variant.VariantAlleles[0] == ".");
        }

        public static float GetDepth(this VcfVariant variant)
        {
            return float.Parse(variant.InfoFields[DepthInfoField]);
        }

        public static float GetFrequency(this VcfVariant variant)
        {
            return float.Parse(variant.Genotypes[0][FrequencyInfoField]);
        }

        public static int[] GetUmiStatistics(this VcfVariant variant)
        {
            // Expects at least four comma-separated integers, e.g. '5,3,2,1' gives [5,3,2,1].
            // Extra values are ignored. Fewer or non-numeric values raise an exception naming the
            // raw field and the position.
            var umiStatsField = variant.Genotypes[0][UmiStatsInfoField];

            try
            {
                var fields = umiStatsField.Split(Delimiter);

                var umiStats = new int[4];
                for (var i = 0; i < umiStats.Length; i++)
                {
                    umiStats[i] = int.Parse(fields[i]);
                }

                return umiStats;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Unable to parse UMI stats field '{0}' for variant at position {1}.", umiStatsField, variant.ReferencePosition), ex);
            }
        }

        public static void AddField(this VcfVariant variant, string fieldName, string fieldValue)
        {
            // The tag order is rebuilt as a new array with the name appended at the end, so it
            // stays in step with the value added to the first genotype.
            var genotypeTags = new List<string>();
            genotypeTags.AddRange(variant.GenotypeTagOrder);
            genotypeTags.Add(fieldName);
            variant.GenotypeTagOrder = genotypeTags.ToArray();
            variant.Genotypes[0].Add(fieldName, fieldValue);
        }
    }
}
