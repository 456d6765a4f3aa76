/*
 * Passes each faulty command line to Program.Parse and then Validate, and checks that the
 * exception thrown carries the expected message fragment. Placeholders in the arguments are
 * replaced with real paths inside a fresh TestFolder. Each case therefore points at an existing
 * VCF, a baseline file and an empty folder, unless it names a path that is never created.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Pepe.Tests
{
    /// <summary>
    /// Each option error that parsing and validation stop on
    /// </summary>
    public class ApplicationOptionsTests
    {
        /// <summary>
        /// The cases that use none.vcf, none.txt or none under {root} depend on those paths never
        /// being written by the setup below.
        /// </summary>
        [Theory]
        [InlineData("Unknown argument '-foo'", "-vcfFiles", "{vcf}", "-foo", "1")]
        [InlineData("Unrecognized baseline method 't'", "-baselineMethod", "t")]
        [InlineData("No input files or input folder", "-baselineFile", "{baseline}")]
        [InlineData("not both", "-vcfFiles", "{vcf}", "-vcfFolder", "{root}")]
        [InlineData("Duplicate input files", "-vcfFiles", "{vcf},{vcf}")]
        [InlineData("does not exist", "-vcfFiles", "{root}/none.vcf")]
        [InlineData("not found", "-vcfFolder", "{root}/none")]
        [InlineData("No files found", "-vcfFolder", "{root}/empty", "-baselineFile", "{baseline}")]
        [InlineData("No baseline file provided", "-vcfFiles", "{vcf}")]
        [InlineData("Baseline file '", "-vcfFiles", "{vcf}", "-baselineFile", "{root}/none.txt")]
        [InlineData("Priors file '", "-vcfFiles", "{vcf}", "-baselineFile", "{baseline}", "-priorFiles", "{root}/none.vcf")]
        [InlineData("four factors", "-vcfFiles", "{vcf}", "-baselineFile", "{baseline}", "-weightedScoreFactors", "1,1,1")]
        [InlineData("Depth threshold", "-vcfFiles", "{vcf}", "-baselineFile", "{baseline}", "-depthThreshold", "0")]
        [InlineData("Baseline neighborhood size", "-vcfFiles", "{vcf}", "-baselineFile", "{baseline}", "-baselineNeighborhoodSize", "11")]
        public void ErrorStopsRun(string message, params string[] args)
        {
            using (var folder = new TestFolder())
            {
                var vcf = folder.WriteVcf("a.vcf");
                var baseline = folder.WriteBaseline(100);
                // Needed by the 'No files found' case, which requires a folder that exists but
                // holds no VCF.
                Directory.CreateDirectory(Path.Combine(folder.Root, "empty"));
                var arguments = args.Select(a => a.Replace("{vcf}", vcf).Replace("{baseline}", baseline).Replace("{root}", folder.Root)).ToArray();

                // ThrowsAny accepts any exception type, because only the message is checked.
                var error = Assert.ThrowsAny<Exception>(() => Program.Parse(arguments).Validate());

                Assert.Contains(message, error.Message);
            }
        }
    }
}
