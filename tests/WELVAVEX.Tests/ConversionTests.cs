/*
 * Checks the conversions between device counts and values at the ends of a range, the scale limits
 * an origin gives, and unit prefix factors.
 */
using WELVAVEX.Api;
using WELVAVEX.Api.IOs;
using WELVAVEX.Device;
using Xunit;

namespace WELVAVEX.Tests
{
    public class ConversionTests
    {
        /// <summary>
        /// Each row is checked both ways, so ADToVA and VAToDA must be exact inverses at the range
        /// ends, for example -2000 counts and -10 V on U10V.
        /// </summary>
        [Theory]
        [InlineData(CASSYRanges.U10V, -2000, -10.0)]
        [InlineData(CASSYRanges.Ntc, 2000, 1.0)]
        [InlineData(CASSYRanges.Box0V1 | CASSYRanges.SD10 | CASSYRanges.Pot1, 2000, 0.1)]
        public void CountsAndValuesMeetAtTheEndsOfARange(CASSYRanges range, int counts, double value)
        {
            Assert.Equal(value, CASSY.ADToVA(counts, range), 9);
            Assert.Equal(counts, CASSY.VAToDA(value, range));
        }

        /// <summary>
        /// With origin Left the 10 V scale runs from 0 to 10; with origin Right it runs from -10 to
        /// 0.
        /// </summary>
        [Theory]
        [InlineData(Origin.Left, 0, 10)]
        [InlineData(Origin.Right, -10, 0)]
        public void AScaleAcrossZeroEndsAtZeroOnTheSideOfItsOrigin(Origin origin, double min, double max)
        {
            CASSYQuantity u;
            Bench.Select(Bench.Open(new SimulatedDevice(3)), 0, out u);
            u.RangeIndex = 3; // 10 V
            u.Origin = origin;
            Assert.Equal(min, u.Min);
            Assert.Equal(max, u.Max);
        }

        [Fact]
        public void UnitFactorsFollowTheirPrefixes()
        {
            Assert.Equal(0.01, Units.GetUnitFactor("cm", "m"));
        }
    }
}
