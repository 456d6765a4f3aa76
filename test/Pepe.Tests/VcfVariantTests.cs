/*
 * Reads two VCF data lines through VcfVariantSource, checks that ToString writes each one back
 * exactly as read, and checks that the source then returns null. The lines cover a multi-allelic
 * ALT, INFO flags and values containing commas, a sample with only GT, and ID, ALT, QUAL and INFO
 * given as '.'.
 */
using Pepe.Logic;
using Xunit;

namespace Pepe.Tests
{
    /// <summary>
    /// VCF data lines read and written back
    /// </summary>
    public class VcfVariantTests
    {
        [Fact]
        public void DataLineIsWrittenBackUnchanged()
        {
            var lines = new[]
            {
                "chr1\t100\trs1\tA\tC,G\t12.5\tq30;LowDP\tDP=20;SOMATIC;AF=0.1,0.2\tGT:VF:US\t1/2:0.1:1,2,3,4\t./.",
                "chrX\t7\t.\tAT\t.\t.\tPASS\t.\tGT:AD\t0/0:5,0\t0/0:6,0",
            };

            using (var folder = new TestFolder())
            {
                var source = new VcfVariantSource(folder.WriteVcf("a.vcf", lines));

                Assert.Equal(lines[0], source.GetNextVariant().ToString());
                Assert.Equal(lines[1], source.GetNextVariant().ToString());
                Assert.Null(source.GetNextVariant());
                source.Dispose();
            }
        }
    }
}
