/*
 * Checks that a chromosome absent from the baseline file gets a baseline Q-score of zero. Also
 * checks that a baseline line with fewer fields than its header makes the BaselineQscoreCalculator
 * constructor throw a wrapping exception.
 */
using System;
using Pepe.Logic;
using Pepe.Utility;
using Xunit;

namespace Pepe.Tests
{
    /// <summary>
    /// Baseline cases that the job tests leave: a chromosome with no baseline and a malformed baseline line
    /// </summary>
    public class BaselineQscoreCalculatorTests
    {
        [Fact]
        public void ChromosomeWithoutBaselineScoresZero()
        {
            using (var folder = new TestFolder())
            {
                // The baseline file holds only chr1 position 100, so chr2 has no baseline data.
                var calculator = new BaselineQscoreCalculator(folder.WriteBaseline(100), 3);

                Assert.Equal(0, BaselineQscoreCalculator.GetBaselineQscore(0.2f, calculator.GetBaselineForNeighborhood("chr2", 100), BaselineMethod.KS));
            }
        }

        [Fact]
        public void MalformedLineStopsLoading()
        {
            using (var folder = new TestFolder())
            {
                // The last line has three fields, while the header has four.
                var baseline = folder.Write("baseline.txt", "chr\tpos\ts1\ts2", "chr1\t100\t0.001\t0.002", "chr1\t101\t0.001");

                var error = Assert.Throws<Exception>(() => new BaselineQscoreCalculator(baseline, 3));

                Assert.Contains("Unable to load baseline file", error.Message);
                // The line-level detail is in the inner exception, not the outer message.
                Assert.Contains("Fields in line do not match column header: chr1\t101\t0.001", error.InnerException.Message);
            }
        }
    }
}
