/*
 * Runs the whole program through Program.Main, or as a separate dotnet process, on VCF, baseline
 * and priors files written into a TestFolder, then checks the output files line by line. The cases
 * cover the usage text, low-frequency filtering, baseline-only mode, the baseline method and
 * neighbourhood options, in-place rewriting of a VCF folder, a failing file among parallel ones,
 * an option error and the log file. Expected AQ values are exact strings such as 20.846, so any
 * change to scoring or rounding shows up as a mismatch.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace Pepe.Tests
{
    /// <summary>
    /// One test a job, each run through Program.Main as a user's command line
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// A heterozygous call with VF 0.2 and UMI counts 5,1,1,1; against the standard baseline,
        /// several tests expect it to get AQ 20.846.
        /// </summary>
        private const string Strong = "0/1:0.2:5,1,1,1";

        /// <summary>
        /// Both an empty argument list and -help must print the usage text.
        /// </summary>
        [Theory]
        [InlineData]
        [InlineData("-help")]
        public void UsagePrintsOptions(params string[] args)
        {
            // Console output is redirected so the usage text can be read back, and the finally
            // block puts the real writer back even if Main throws.
            var original = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try
            {
                Program.Main(args);
            }
            finally
            {
                Console.SetOut(original);
            }

            var text = output.ToString();
            Assert.StartsWith("Version ", text);
            Assert.Contains("Required options:", text);
            Assert.Contains(" -vcfFiles ", text);
            Assert.Contains("Optional options:", text);
            Assert.Contains(" -baselineMethod ", text);
        }

        [Fact]
        public void LowFrequencySetsAqAndFilters()
        {
            using (var folder = new TestFolder())
            {
                var vcf = folder.WriteVcf(
                    "a.vcf",
                    TestFolder.Call(100, "C", "q30", "DP=1000", Strong),
                    TestFolder.Call(101, ".", "PASS", "DP=100;SOMATIC", "0/0:0.0:0,0,0,0"),
                    TestFolder.Call(102, "T", "PASS", "DP=1000", "0/1:0.0001:5,1,1,1"),
                    TestFolder.Call(103, "T", "PASS", "DP=1000", "0/1:0.2:0,0,0,1"),
                    TestFolder.Call(104, "T", "PASS", "DP=1000", "0/1:0.2:1,0,0,0"));
                var output = Path.Combine(folder.Root, "out");

                // No -mode option is given here, yet the LowDP, LowAQ and LowSupport filters are
                // applied; the baseline covers 100, 102, 103 and 104, and the only prior is at
                // 103.
                Program.Main(new[] { "-vcfFiles", vcf, "-baselineFile", folder.WriteBaseline(100, 102, 103, 104), "-priorFiles", folder.WritePriors(103), "-outputFolder", output });

                var result = Path.Combine(output, "a.vcf");
                var lines = TestFolder.DataLines(result);
                // Position 100 ends as PASS even though its input filter was q30; 101 is a
                // reference call with DP=100 and gets LowDP; 102 has VF 0.0001 and gets AQ 9.265,
                // which is below 10, so LowAQ; 103 and 104 score 20.846 but have too little UMI
                // support.
                Assert.Equal(new[] { "PASS", "LowDP", "LowAQ", "LowSupport", "LowSupport" }, lines.Select(l => TestFolder.Column(l, 6)));
                // The q30 filter is replaced by PASS, and AQ is appended as a fourth FORMAT tag
                // and value.
                Assert.Equal("chr1\t100\t.\tA\tC\t100\tPASS\tDP=1000\tGT:VF:US:AQ\t" + Strong + ":20.846", lines[0]);
                // The reference call gets no AQ and keeps its sample unchanged.
                Assert.Equal(TestFolder.Call(101, ".", "LowDP", "DP=100;SOMATIC", "0/0:0.0:0,0,0,0"), lines[1]);
                Assert.EndsWith(":9.265", lines[2]);
                Assert.All(new[] { lines[3], lines[4] }, l => Assert.EndsWith(":20.846", l));

                var header = File.ReadAllLines(result).TakeWhile(l => l.StartsWith("#")).ToArray();
                // Exactly three header lines are added: the two FILTER lines and the AQ FORMAT
                // line checked below.
                Assert.Equal(TestFolder.Header.Split('\n').Length + 3, header.Length);
                Assert.Contains("##FILTER=<ID=LowAQ,Description=\"Variant artifact adjusted quality score less than 10\">", header);
                Assert.Contains("##FILTER=<ID=LowSupport,Description=\"Variant is supported by too few fragments\">", header);
                Assert.Contains("##FORMAT=<ID=AQ,Number=1,Type=Float,Description=\"Variant artifact adjusted quality score\">", header);
            }
        }

        [Fact]
        public void BaselineOnlyAddsLowAqToFilters()
        {
            using (var folder = new TestFolder())
            {
                // A reference call at 103, which has no baseline entry, must come out identical to
                // its input.
                var reference = TestFolder.Call(103, ".", "q30", "DP=100", "0/0:0.0:0,0,0,0");
                var vcf = folder.WriteVcf(
                    "a.vcf",
                    TestFolder.Call(100, "C", "PASS", "DP=1000", "0/1:0.0001:5,1,1,1"),
                    TestFolder.Call(101, "C", "q30", "DP=1000", "0/1:0.0001:5,1,1,1"),
                    TestFolder.Call(102, "C", "PASS", "DP=1000", "0/1:0.2:0,0,0,0"),
                    reference);
                var output = Path.Combine(folder.Root, "out");

                Program.Main(new[] { "-vcfFiles", vcf, "-baselineFile", folder.WriteBaseline(100, 101, 102), "-mode", "baselineonly", "-outputFolder", output });

                var lines = TestFolder.DataLines(Path.Combine(output, "a.vcf"));
                // In baseline-only mode, LowAQ is appended to an existing filter rather than
                // replacing it; a high AQ keeps PASS even with zero UMI counts; and the reference
                // call keeps q30.
                Assert.Equal(new[] { "LowAQ", "q30;LowAQ", "PASS", "q30" }, lines.Select(l => TestFolder.Column(l, 6)));
                Assert.EndsWith(":20.846", lines[2]);
                Assert.Equal(reference, lines[3]);
            }
        }

        [Fact]
        public void BaselineMethodAndNeighborhoodChangeAq()
        {
            using (var folder = new TestFolder())
            {
                var vcf = folder.WriteVcf(
                    "a.vcf",
                    TestFolder.Call(100, "C", "PASS", "DP=1000", Strong),
                    TestFolder.Call(103, "C", "PASS", "DP=1000", "0/1:0.0025:5,1,1,1"));
                // The baseline covers 100 and 101 but not 103, so with neighbourhood size 0 the
                // call at 103 gets AQ 0.000.
                var baseline = folder.WriteBaseline(100, 101);
                var output = Path.Combine(folder.Root, "out");
                Func<string[], string[]> aq = options =>
                {
                    Program.Main(new[] { "-vcfFiles", vcf, "-baselineFile", baseline, "-outputFolder", output }.Concat(options).ToArray());
                    // AQ is the last colon-separated field of each output line.
                    return TestFolder.DataLines(Path.Combine(output, "a.vcf")).Select(l => l.Split(':').Last()).ToArray();
                };

                Assert.Equal(new[] { "20.846", "0.000" }, aq(new[] { "-baselineNeighborhoodSize", "0" }));
                // The wilcox method changes position 100's AQ from 20.846 to 8.593.
                Assert.Equal("8.593", aq(new[] { "-baselineNeighborhoodSize", "0", "-baselineMethod", "wilcox" })[0]);
                // With the default neighbourhood size, the call at 103 gets a nonzero AQ, unlike
                // with size 0, and -sumBaseline true changes that value.
                var maximum = aq(new string[0])[1];
                Assert.NotEqual("0.000", maximum);
                Assert.NotEqual(maximum, aq(new[] { "-sumBaseline", "true" })[1]);
            }
        }

        [Fact]
        public void FolderInputIsReplacedInPlace()
        {
            using (var folder = new TestFolder())
            {
                var first = folder.WriteVcf(Path.Combine("in", "a.vcf"), TestFolder.Call(100, "C", "PASS", "DP=1000", Strong));
                var second = folder.WriteVcf(Path.Combine("in", "b.vcf"), TestFolder.Call(100, "G", "PASS", "DP=1000", Strong));

                // Without -outputFolder, the input files themselves are rewritten.
                Program.Main(new[] { "-vcfFolder", Path.GetDirectoryName(first), "-baselineFile", folder.WriteBaseline(100) });

                Assert.All(new[] { first, second }, f => Assert.EndsWith(":20.846", Assert.Single(TestFolder.DataLines(f))));
                // No .tmp file may be left in the input folder after the rewrite.
                Assert.Empty(Directory.GetFiles(Path.GetDirectoryName(first), "*.tmp"));
            }
        }

        [Fact]
        public void FailedFileEndsRunAndKeepsItsEarlierOutput()
        {
            using (var folder = new TestFolder())
            {
                var good = new[] { "a.vcf", "b.vcf" }.Select(n => folder.WriteVcf(n, TestFolder.Call(100, "C", "PASS", "DP=1000", Strong))).ToList();
                // The second line of c.vcf has only two UMI counts, which the run fails to parse.
                var bad = folder.WriteVcf("c.vcf", TestFolder.Call(100, "C", "PASS", "DP=1000", Strong), TestFolder.Call(101, "C", "PASS", "DP=1000", "0/1:0.2:5,1"));
                var output = Path.Combine(folder.Root, "out");
                // A c.vcf from an earlier run is already in the output folder, and it must survive
                // the failure unchanged.
                var earlier = folder.Write("out/c.vcf", "earlier run");

                var error = Assert.ThrowsAny<Exception>(() => Program.Main(new[] { "-vcfFiles", string.Join(",", good) + "," + bad, "-baselineFile", folder.WriteBaseline(100), "-outputFolder", output, "-maxThreads", "2" }));

                Assert.Contains("Unable to parse UMI stats field '5,1'", error.Message);
                // a.vcf and b.vcf are written in full even though c.vcf fails.
                Assert.Equal(new[] { "a.vcf", "b.vcf", "c.vcf" }, Directory.GetFiles(output).Select(Path.GetFileName).OrderBy(n => n));
                Assert.Equal("earlier run", File.ReadAllText(earlier).Trim());
                Assert.All(good, f => Assert.EndsWith(":20.846", TestFolder.DataLines(Path.Combine(output, Path.GetFileName(f)))[0]));
            }
        }

        [Fact]
        public void OptionErrorStopsBeforeAnyOutput()
        {
            using (var folder = new TestFolder())
            {
                var output = Path.Combine(folder.Root, "out");

                // 'fast' is not a recognised mode.
                var error = Assert.ThrowsAny<Exception>(() => Program.Main(new[] { "-vcfFiles", folder.WriteVcf("a.vcf"), "-baselineFile", folder.WriteBaseline(100), "-outputFolder", output, "-mode", "fast" }));

                Assert.Contains("Unrecognized mode 'fast'", error.Message);
                // The output folder must not be created when the options are rejected.
                Assert.False(Directory.Exists(output));
            }
        }

        [Fact]
        public void RunWritesLogFile()
        {
            using (var folder = new TestFolder())
            {
                var vcf = folder.WriteVcf("a.vcf", TestFolder.Call(100, "C", "PASS", "DP=1000", Strong));
                var output = Path.Combine(folder.Root, "out");
                // The program is started as its own dotnet process from Program's assembly path,
                // and it must exit with code 0.
                var start = new ProcessStartInfo("dotnet");
                foreach (var arg in new[] { typeof(Program).Assembly.Location, "-vcfFiles", vcf, "-baselineFile", folder.WriteBaseline(100), "-outputFolder", output })
                {
                    start.ArgumentList.Add(arg);
                }

                using (var process = Process.Start(start))
                {
                    process.WaitForExit();
                    Assert.Equal(0, process.ExitCode);
                }

                // Exactly one log file matching PepeLog-*.txt must appear in PostProcessorLogs
                // under the output folder.
                var log = File.ReadAllText(Assert.Single(Directory.GetFiles(Path.Combine(output, "PostProcessorLogs"), "PepeLog-*.txt")));
                Assert.Contains("Start Variant Post Processor", log);
                Assert.Contains("Start processing " + vcf, log);
                Assert.Contains("Finish processing " + vcf, log);
                Assert.Contains("End Variant Post Processor", log);
            }
        }
    }
}
