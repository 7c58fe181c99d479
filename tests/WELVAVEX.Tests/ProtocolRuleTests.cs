/*
 * Checks rules of the device protocol against a simulated device: parameter bytes that equal the
 * escape byte, the over- and under-range flags set by the status byte, the exception raised when
 * no answer arrives, and commands that may only be sent once the device is valid.
 */
using WELVAVEX.Api;
using WELVAVEX.Device;
using Xunit;

namespace WELVAVEX.Tests
{
    public class ProtocolRuleTests
    {
        [Fact]
        public void EscapeBytesInAParameterAreDoubled()
        {
            var device = new SimulatedDevice(1);
            CASSY cassy = Bench.Open(device);
            // The device receives the value scaled by 1000 as 6939. It matches only if each escape
            // byte was doubled when sent and undoubled when the device read it.
            cassy.MeanTime = 6.939; // 1B 1B
            Assert.Equal(6939, device.MeanTime);
        }

        [Theory]
        [InlineData(5, false, false)]
        [InlineData(-12, false, true)]
        public void TheStatusByteSetsOverAndUnderRange(double volts, bool over, bool under)
        {
            var device = new SimulatedDevice(1);
            device.Voltage[0] = new Signal(volts);
            CASSY cassy = Bench.Open(device);
            cassy.GetInput(0, CASSYRanges.U10V);
            Assert.Equal(over, cassy.OverRange);
            Assert.Equal(under, cassy.UnderRange);
        }

        [Fact]
        public void AMissingAnswerIsACassyException()
        {
            var device = new SimulatedDevice(1);
            CASSY cassy = Bench.Open(device);
            device.Silent = true;
            Assert.Throws<CASSYException>(() => cassy.GetInput(0, CASSYRanges.U10V));
            Assert.Throws<CASSYException>(() => cassy.GetSensorBox(0));
            // A missing answer also marks the CASSY as no longer valid.
            Assert.False(cassy.Valid);
        }

        [Fact]
        public void CommandsFromSixteenOnWaitForAValidDevice()
        {
            var device = new SimulatedDevice(1);
            // Identify alone leaves the device not yet valid, so the first input request throws.
            // After its type has been read, the same request succeeds.
            CASSY cassy = Bench.Identify(Bench.Node(device));
            Assert.Throws<CASSYException>(() => cassy.GetInput(0, CASSYRanges.U10V));
            Assert.Equal(CASSYTypes.Sensor, cassy.CASSYType);
            cassy.GetInput(0, CASSYRanges.U10V);
        }
    }
}
