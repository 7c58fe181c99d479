using System;
using WELVAVEX.Api;
using WELVAVEX.Api.IOs;
using WELVAVEX.Device;
using Xunit;

namespace WELVAVEX.Tests
{
    public class DeviceJobTests
    {
        [Theory]
        [InlineData(1, typeof(SensorCASSY))]
        [InlineData(3, typeof(SensorCASSY2))]
        [InlineData(29, typeof(PocketCASSY2))]
        [InlineData(28, typeof(MobileCASSY2))]
        [InlineData(16, typeof(MicroCASSYVoltage))]
        [InlineData(17, typeof(MicroCASSYCurrent))]
        public void IdentifyBuildsTheTypedDeviceAndInitializesIt(int type, Type expected)
        {
            var device = new SimulatedDevice(type, 7);
            CASSY cassy = Bench.Identify(Bench.Node(device));

            Assert.IsType(expected, cassy);
            Assert.False(cassy.Valid);
            Assert.Equal((CASSYTypes)type, cassy.CASSYType);
            Assert.True(cassy.Valid);
            Assert.Equal(7, cassy.HardwareVersion);
        }

        [Fact]
        public void IdentifyRunsTheInitializationOfNewHardware()
        {
            var device = new SimulatedDevice(1);
            Bench.Open(device);
            Assert.Equal(1, device.Watchdog);
            Assert.Equal(100, device.MeanTime);
            Assert.Equal(100, device.Source);
        }

        [Fact]
        public void IdentifyGivesNoDeviceForATypeWithoutClassOrWithoutAnswer()
        {
            Assert.Null(Bench.Identify(Bench.Node(new SimulatedDevice((int)CASSYTypes.Display))));
            Assert.Null(Bench.Identify(Bench.Node(new SimulatedDevice(3) { Silent = true })));
        }

        [Theory]
        [InlineData(1, 0, typeof(MBox524010))]
        [InlineData(3, 0, typeof(MBox524013))]
        [InlineData(28, 0, typeof(MBox524005))]
        [InlineData(16, 0, typeof(MBox52811))]
        [InlineData(17, 0, typeof(MBox52812))]
        [InlineData(3, 524040, typeof(MBox524040))]
        public void InputsFollowTheSensorBox(int type, int box, Type expected)
        {
            var device = new SimulatedDevice(type);
            device.SensorBoxes[0] = box;
            CASSY cassy = Bench.Open(device);
            int found = cassy.GetSensorBox(0);
            Assert.IsType(expected, CASSYIO.Create(cassy, 0, found, false));
        }
    }
}
