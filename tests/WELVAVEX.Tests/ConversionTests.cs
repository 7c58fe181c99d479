using WELVAVEX.Api;
using Xunit;

namespace WELVAVEX.Tests
{
    public class ConversionTests
    {
        [Theory]
        [InlineData(CASSYRanges.U10V, -2000, -10.0)]
        [InlineData(CASSYRanges.Ntc, 2000, 1.0)]
        [InlineData(CASSYRanges.Box0V1 | CASSYRanges.SD10 | CASSYRanges.Pot1, 2000, 0.1)]
        public void CountsAndValuesMeetAtTheEndsOfARange(CASSYRanges range, int counts, double value)
        {
            Assert.Equal(value, CASSY.ADToVA(counts, range), 9);
            Assert.Equal(counts, CASSY.VAToDA(value, range));
        }
    }
}
