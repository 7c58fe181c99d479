using System;
using WELVAVEX.Api;
using WELVAVEX.Device;
using Xunit;

namespace WELVAVEX.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void LedsOfSensorCassy2ReadBackWhatWasSet()
        {
            var device = new SimulatedDevice(3);
            var leds = (ILeds)Bench.Open(device);
            leds.LedScheme = (LedScheme)2;
            leds.LedBrightness = 0.4;
            Assert.Equal((LedScheme)2, leds.LedScheme);
            Assert.Equal(0.4, leds.LedBrightness, 3);
        }

        [Fact]
        public void ClockAndBatteryOfMobileCassy2()
        {
            var device = new SimulatedDevice(28);
            device.Registers[-17] = 64;
            CASSY cassy = Bench.Open(device);
            var clock = (IClock)cassy;
            var time = new DateTime(2026, 12, 14, 13, 5, 7, 250);
            clock.DateTime = time;
            Assert.Equal(time, clock.DateTime);
            Assert.Equal(64, ((IBattery)cassy).BatteryPercent);

            device.Registers[-17] = 30;
            cassy.GetSensorBox(0);
            Assert.Equal(30, ((IBattery)cassy).BatteryPercent);
        }
    }
}
