/*
 * Creates a uniquely named temporary folder, writes the VCF, baseline and priors files that tests
 * need into it, and deletes it with all its contents on Dispose. Static helpers build VCF data
 * lines with a fixed chr1, ref A, QUAL 100 and GT:VF:US format, and read data lines and columns
 * back from output. Test parallelization is disabled for the whole assembly, so tests run one at a
 * time.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Pepe.Tests
{
    /// <summary>
    /// A temporary folder for the VCF, baseline and priors files that a test writes and the program reads
    /// </summary>
    public sealed class TestFolder : IDisposable
    {
        /// <summary>
        /// The header ends with one sample column, S1, matching the one sample that Call writes;
        /// its lines are joined by \n into a single entry, so counting them means splitting on \n.
        /// </summary>
        public const string Header = "##fileformat=VCFv4.1\n"
            + "##FILTER=<ID=q30,Description=\"Quality score less than 30\">\n"
            + "##FORMAT=<ID=GT,Number=1,Type=String,Description=\"Genotype\">\n"
            + "##FORMAT=<ID=VF,Number=1,Type=Float,Description=\"Variant frequency\">\n"
            + "##FORMAT=<ID=US,Number=.,Type=String,Description=\"UMI counts\">\n"
            + "#CHROM\tPOS\tID\tREF\tALT\tQUAL\tFILTER\tINFO\tFORMAT\tS1";

        /// <summary>
        /// Four values, one for each baseline sample column s1 to s4.
        /// </summary>
        public const string BaselineValues = "0.001\t0.002\t0.0015\t0.001";

        public TestFolder()
        {
            Root = Path.Combine(Path.GetTempPath(), "pepe-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Root);
        }

        public string Root { get; private set; }

        /// <summary>
        /// Creates any subfolders in the name first, so names such as 'in/a.vcf' work; an existing
        /// file with the same name is overwritten.
        /// </summary>
        public string Write(string name, params string[] lines)
        {
            var file = Path.Combine(Root, name);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllLines(file, lines);
            return file;
        }

        public string WriteVcf(string name, params string[] dataLines)
        {
            return Write(name, new[] { Header }.Concat(dataLines).ToArray());
        }

        /// <summary>
        /// Four-sample baseline with BaselineValues at each chr1 position given
        /// </summary>
        public string WriteBaseline(params int[] positions)
        {
            // Each call writes to baseline.txt, so a second call in the same folder replaces the
            // first.
            return Write("baseline.txt", new[] { "chr\tpos\ts1\ts2\ts3\ts4" }.Concat(positions.Select(p => "chr1\t" + p + "\t" + BaselineValues)).ToArray());
        }

        public string WritePriors(params int[] positions)
        {
            // Priors are sites-only VCF lines, each an A to C change at the given chr1 position.
            return Write("priors.vcf", new[] { "#CHROM\tPOS\tID\tREF\tALT\tQUAL\tFILTER\tINFO" }.Concat(positions.Select(p => "chr1\t" + p + "\t.\tA\tC\t.\t.\t.")).ToArray());
        }

        public static string Call(int position, string alt, string filter, string info, string sample)
        {
            return string.Join("\t", "chr1", position, ".", "A", alt, "100", filter, info, "GT:VF:US", sample);
        }

        public static string[] DataLines(string file)
        {
            return File.ReadAllLines(file).Where(line => !line.StartsWith("#")).ToArray();
        }

        public static string Column(string line, int index)
        {
            return line.Split('\t')[index];
        }

        public void Dispose()
        {
            // The recursive delete removes everything that the test and the program wrote under
            // Root.
            Directory.Delete(Root, true);
        }
    }
}
