/*
 * Each row runs one call at position 103, with DP=500 and VF 0.2, through Program.Main and checks
 * the FILTER column of the single output line. Rows vary whether a prior exists at 103, the ALT
 * allele, the four UMI counts and any extra options. Writing the priors at position 50 leaves 103
 * without a prior.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace Pepe.Tests
{
    /// <summary>
    /// The prior, de novo and reference branches of the low-frequency filters that the job test leaves
    /// </summary>
    public class LowFrequencyPostProcessorTests
    {
        /// <summary>
        /// Columns are: prior at 103, ALT, UMI counts, expected filter, then options. With a prior,
        /// counts 0,1,0,0 give LowSupport while 1,0,0,0 pass. A -qscoreThreshold of 21 turns
        /// 5,0,0,0 into LowAQ, because its AQ of 20.846 is below 21. Rows with ALT '.' are
        /// reference calls: DP 500 passes by default but fails with -depthThreshold 501.
        /// </summary>
        [Theory]
        [InlineData(true, "C", "0,1,0,0", "LowSupport")]
        [InlineData(true, "C", "1,0,0,0", "PASS")]
        [InlineData(true, "C", "0,0,2,0", "PASS")]
        [InlineData(true, "C", "0,0,0,3", "PASS", "-weightedScoreFactors", "0,0,0,1")]
        [InlineData(true, "C", "0,0,0,3", "LowSupport", "-weightedScoreThreshold", "5", "-weightedScoreFactors", "0,0,0,1")]
        [InlineData(true, "C", "0,0,2,0", "LowSupport", "-totalFamilySupportThreshold", "3")]
        [InlineData(true, "C", "5,0,0,0", "LowAQ", "-qscoreThreshold", "21")]
        [InlineData(false, "C", "2,0,0,0", "LowSupport", "-denovoCrossFamilySupportThreshold", "3")]
        [InlineData(true, "C", "1,0,0,0", "LowSupport", "-priorsCrossFamilySupportThreshold", "2")]
        [InlineData(false, ".", "0,0,0,0", "PASS")]
        [InlineData(false, ".", "0,0,0,0", "LowDP", "-depthThreshold", "501")]
        public void Filter(bool prior, string alt, string umiStatistics, string expected, params string[] options)
        {
            using (var folder = new TestFolder())
            {
                var vcf = folder.WriteVcf("a.vcf", TestFolder.Call(103, alt, "PASS", "DP=500", "0/1:0.2:" + umiStatistics));
                var output = Path.Combine(folder.Root, "out");
                var priors = prior ? folder.WritePriors(103) : folder.WritePriors(50);

                Program.Main(new[] { "-vcfFiles", vcf, "-baselineFile", folder.WriteBaseline(103), "-priorFiles", priors, "-outputFolder", output }.Concat(options).ToArray());

                Assert.Equal(expected, TestFolder.Column(TestFolder.DataLines(Path.Combine(output, "a.vcf"))[0], 6));
            }
        }
    }
}
