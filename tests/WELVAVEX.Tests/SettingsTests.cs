/*
 * Opens simulated devices with Bench.Open, writes settings through the device's interfaces and
 * reads them back, and also checks values that pass through the simulated registers and a
 * connection chosen before opening.
 */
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
            // The precision argument compares after rounding to three decimals, so a brightness
            // stored with small rounding still passes.
            Assert.Equal(0.4, leds.LedBrightness, 3);
        }

        [Fact]
        public void ClockAndBatteryOfMobileCassy2()
        {
            var device = new SimulatedDevice(28);
            // Set before opening so that the battery reading checked later comes from this
            // register.
            device.Registers[-17] = 64;
            CASSY cassy = Bench.Open(device);
            var clock = (IClock)cassy;
            var time = new DateTime(2026, 12, 14, 13, 5, 7, 250);
            clock.DateTime = time;
            Assert.Equal(time, clock.DateTime);
            ((IPreciseClock)cassy).Shift(TimeSpan.FromSeconds(61.5));
            // A shift of 61.5 seconds is expected in this register as 61500, i.e. milliseconds.
            Assert.Equal(61500, device.Registers[-23]);
            Assert.Equal(64, ((IBattery)cassy).BatteryPercent);

            device.Registers[-17] = 30;
            // Only the register changed; the test expects the battery value to be current after
            // this call.
            cassy.GetSensorBox(0);
            Assert.Equal(30, ((IBattery)cassy).BatteryPercent);
        }

        [Fact]
        public void TouchTonesAndSensitivityOfMobileCassy2KeepEachOther()
        {
            var touch = (MobileCASSY2)Bench.Open(new SimulatedDevice(28));
            touch.TouchSensitivity = 0.5;
            touch.TouchTones = true;
            Assert.Equal(0.5, touch.TouchSensitivity);
            // Writing sensitivity again must leave the tones flag set.
            touch.TouchSensitivity = 0.25;
            Assert.True(touch.TouchTones);
            Assert.Equal(0.25, touch.TouchSensitivity);
        }

        [Fact]
        public void TheConnectionSetBeforeOpeningIsKept()
        {
            var pocket = new PocketCASSY2(0x000666010203);
            Assert.Equal(Connection.Bluetooth, pocket.Connection);
            pocket.Connection = Connection.Usb;
            // Switching to USB and back must still end with the Bluetooth port name.
            pocket.Connection = Connection.Bluetooth;
            Assert.Equal("BLUETOOTH", pocket.CommPort);
        }
    }
}
