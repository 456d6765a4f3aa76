/*
 * Splits a tab-separated VCF data line into its fixed columns, an INFO dictionary and one
 * dictionary per sample keyed by the FORMAT tags, and ToString rebuilds the line from those parts.
 * ID, REF and QUAL are kept only as private strings so they can be written back as read. ToString
 * relies on the collections that Parse sets, so Parse has to run first.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SequencingFiles
{
    /// <summary>
    /// One VCF data line: the fixed columns, INFO as key to value (null for a flag) and one key-to-value dictionary per sample column
    /// </summary>
    public class VcfVariant
    {
        private const char _delimiter = '\t';

        private string _identifier;
        private string _referenceAllele;
        private string _quality;

        public string ReferenceName { get; set; }

        public int ReferencePosition { get; set; }

        public string[] VariantAlleles { get; set; }

        public string Filters { get; set; }

        public Dictionary<string, string> InfoFields { get; set; }

        public string[] GenotypeTagOrder { get; set; }

        public List<Dictionary<string, string>> Genotypes { get; set; }

        /// <summary>
        /// Fills this variant from a tab-separated VCF data line
        /// </summary>
        internal void Parse(string line, bool requireGenotypes)
        {
            var columns = line.Split(_delimiter);
            // Eight fixed columns are the minimum; with requireGenotypes the FORMAT column and at
            // least one sample column are also needed, which makes ten.
            if (columns.Length < 8 || (requireGenotypes && columns.Length < 10))
            {
                throw new InvalidDataException(string.Format("Too few columns in VCF line: {0}", line));
            }

            ReferenceName = columns[0];
            ReferencePosition = int.Parse(columns[1]);
            _identifier = columns[2];
            _referenceAllele = columns[3];
            VariantAlleles = columns[4].Split(',');
            _quality = columns[5];
            Filters = columns[6];

            InfoFields = new Dictionary<string, string>();
            if (columns[7] != ".")
            {
                foreach (var field in columns[7].Split(';'))
                {
                    // A count of 2 keeps any further '=' inside the value; a field with no '=' is
                    // a flag stored as null, and a repeated key keeps its last value.
                    var keyValue = field.Split('=', 2);
                    InfoFields[keyValue[0]] = keyValue.Length > 1 ? keyValue[1] : null;
                }
            }

            // With no FORMAT column the tag order is empty, so no sample values are kept.
            GenotypeTagOrder = columns.Length > 8 ? columns[8].Split(':') : new string[0];
            Genotypes = new List<Dictionary<string, string>>();
            for (var i = 9; i < columns.Length; i++)
            {
                var values = columns[i].Split(':');
                var genotype = new Dictionary<string, string>();
                // Values beyond the tag count are dropped, and a sample with fewer values leaves
                // the later tags absent; for example, './.' under GT:VF:US keeps only GT.
                for (var j = 0; j < values.Length && j < GenotypeTagOrder.Length; j++)
                {
                    genotype[GenotypeTagOrder[j]] = values[j];
                }

                Genotypes.Add(genotype);
            }
        }

        /// <summary>
        /// The tab-separated VCF data line
        /// </summary>
        public override string ToString()
        {
            // An empty INFO dictionary is written as '.', which is the same value that Parse reads
            // as empty.
            var info = InfoFields.Count == 0 ? "." : string.Join(";", InfoFields.Select(f => f.Value == null ? f.Key : f.Key + "=" + f.Value));
            var columns = new List<string> { ReferenceName, ReferencePosition.ToString(), _identifier, _referenceAllele, string.Join(",", VariantAlleles), _quality, Filters, info };
            if (GenotypeTagOrder.Length > 0)
            {
                columns.Add(string.Join(":", GenotypeTagOrder));
                // TakeWhile stops at the first tag a sample lacks, so a sample that had only GT is
                // written as its GT value alone, with no trailing colons.
                columns.AddRange(Genotypes.Select(genotype => string.Join(":", GenotypeTagOrder.TakeWhile(genotype.ContainsKey).Select(tag => genotype[tag]))));
            }

            return string.Join(_delimiter, columns);
        }
    }
}
