/*
 * Opens SimulatedDevice instances through the Bench helpers and works the device classes directly:
 * identification and its start-up settings, cascades sharing one link and their timers, power
 * output limits, the input class chosen per sensor box, measurement modes, over-range, tare, box
 * calibration, the device tree and the relay and source. The signals put on the simulated inputs
 * are what the expected readings follow from.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using WELVAVEX.Api;
using WELVAVEX.Api.Communication;
using WELVAVEX.Api.IOs;
using WELVAVEX.Device;
using Xunit;

namespace WELVAVEX.Tests
{
    [Collection("measurement")]
    public class DeviceJobTests
    {
        /// <summary>
        /// The order of the asserts matters: Valid is false until CASSYType has been read, and true
        /// right after, so reading the type completes the identification.
        /// </summary>
        [Theory]
        [InlineData(1, typeof(SensorCASSY))]
        [InlineData(3, typeof(SensorCASSY2))]
        [InlineData(29, typeof(PocketCASSY2))]
        [InlineData(28, typeof(MobileCASSY2))]
        [InlineData(16, typeof(MicroCASSYVoltage))]
        public void IdentifyBuildsTheTypedDeviceAndInitializesIt(int type, Type expected)
        {
            var device = new SimulatedDevice(type, 7) { FirmwareVersion = 0x215 };
            CASSY cassy = Bench.Identify(Bench.Node(device));

            Assert.IsType(expected, cassy);
            Assert.False(cassy.Valid);
            Assert.Equal((CASSYTypes)type, cassy.CASSYType);
            Assert.True(cassy.Valid);
            Assert.Equal(7, cassy.HardwareVersion);
            Assert.Equal(0x215, cassy.FirmwareVersion);
        }

        /// <summary>
        /// Opening a type 1 device leaves the watchdog at 1, the mean time at 100 and the source at
        /// 100 on the device itself.
        /// </summary>
        [Fact]
        public void IdentifyRunsTheInitializationOfNewHardware()
        {
            var device = new SimulatedDevice(1);
            Bench.Open(device);
            Assert.Equal(1, device.Watchdog);
            Assert.Equal(100, device.MeanTime);
            Assert.Equal(100, device.Source);
        }

        /// <summary>
        /// The second device is created with the first as its predecessor and reads its own voltage
        /// over the head's link. A separately opened device adds a second cascade. With a 50 Hz
        /// signal, 0.2 s gives about 10 counts and the check accepts 9; unchanged counts 100 ms
        /// after StopTimers, together with the Stopped state, show that both timers stopped.
        /// </summary>
        [Fact]
        public void DevicesOfACascadeShareTheLinkAndStartTheirTimersTogether()
        {
            var head = new SimulatedDevice(3) { Right = new SimulatedDevice(1) };
            head.Voltage[0] = new Signal(1.5);
            head.Right.Voltage[0] = new Signal(-2.5);
            CASSY first = CASSYs.Create(CASSYTypes.Sensor2, null);
            first.node = Bench.Node(head);
            CASSY second = CASSYs.Create(CASSYTypes.Sensor, first);

            Assert.Equal(CASSYTypes.Sensor2, first.CASSYType);
            Assert.Equal(CASSYTypes.Sensor, second.CASSYType);
            Assert.True(first.Valid && second.Valid);
            Assert.Equal(1.5, first.GetInput(0, CASSYRanges.U10V), 2);
            Assert.Equal(-2.5, second.GetInput(0, CASSYRanges.U10V), 2);
            CASSY ninth = second;
            for (int i = 2; i < 9; i++)
                ninth = CASSYs.Create(CASSYTypes.Sensor, ninth);
            Assert.Equal(CASSYTypes.Unknown, ninth.CASSYType); // no address beyond the eighth
            var cassys = new CASSYs { first, second };
            Assert.False(cassys.HasMultipleCascades);
            Assert.True(new CASSYs { first, second, Bench.Open(new SimulatedDevice(3)) }.HasMultipleCascades);

            head.Voltage[0] = head.Right.Voltage[0] = new Signal(0, 1);
            foreach (OscTimerCASSY timer in cassys)
                timer.ResetTimer(0, TimerModes.Counter, false, 0, 0, TimerEdges.Off, TimerEdges.Off);
            cassys.StartTimers();
            Thread.Sleep(200);
            CASSYs.StopTimers(new ReadOnlyCollection<CASSY>(cassys));
            uint[] counts = cassys.Cast<OscTimerCASSY>().Select(timer => timer.GetTimerCounter(0).Counts).ToArray();
            Assert.All(counts, n => Assert.True(n >= 9, "counts: " + n)); // 50 Hz for 0.2 s
            Thread.Sleep(100);
            foreach (OscTimerCASSY timer in cassys)
            {
                Assert.Equal(counts[cassys.IndexOf(timer)], timer.GetTimerCounter(0).Counts);
                Assert.Equal(TimerStates.Stopped, timer.TimerStatus);
            }
        }

        /// <summary>
        /// With limits of -5 to 2, an output of 3.3 is held at 2; SendWaveformArray returns 5 here,
        /// the length of the array given.
        /// </summary>
        [Fact]
        public void APowerDeviceIsValidAndItsOutputReadsBackWithinItsLimits()
        {
            var power = (PowerCASSY)Bench.Open(new SimulatedDevice(2));
            Assert.Equal(CASSYTypes.Power, power.CASSYType);
            Assert.True(power.Valid);

            power.SetOutput(0, CASSYRanges.U10V, 3.3);
            Assert.Equal(3.3, power.GetOutput(0, CASSYRanges.U10V), 2);
            power.SetLimits(0, CASSYRanges.U10V, -5, 2);
            power.SetOutput(0, CASSYRanges.U10V, 3.3);
            Assert.Equal(2, power.GetOutput(0, CASSYRanges.U10V), 2);
            Assert.Equal(5, power.SendWaveformArray(new short[] { 0, 1, 0, 27, 3000 }));

            // another device on the link: it is given the limits when it is found
            var next = new SimulatedDevice(2) { Silent = true };
            power.node.Stream = new DeviceLink(next);
            Assert.Equal(CASSYTypes.Unknown, power.CASSYType);
            next.Silent = false;
            Assert.Equal(CASSYTypes.Power, power.CASSYType);
            power.SetOutput(0, CASSYRanges.U10V, 3.3);
            Assert.Equal(2, power.GetOutput(0, CASSYRanges.U10V), 2);
        }

        /// <summary>
        /// The setter reaches the simulated device, and the getter returns the same name.
        /// </summary>
        [Fact]
        public void APocket2KeepsItsBluetoothName()
        {
            var device = new SimulatedDevice(29);
            var pocket = (PocketCASSY2)Bench.Open(device);
            pocket.BluetoothName = "Bench 2";
            Assert.Equal("Bench 2", device.BluetoothName);
            Assert.Equal("Bench 2", pocket.BluetoothName);
        }

        /// <summary>
        /// A Display type gives null, and so does a silent type 3 device, so callers must handle
        /// null.
        /// </summary>
        [Fact]
        public void IdentifyGivesNoDeviceForATypeWithoutClassOrWithoutAnswer()
        {
            Assert.Null(Bench.Identify(Bench.Node(new SimulatedDevice((int)CASSYTypes.Display))));
            Assert.Null(Bench.Identify(Bench.Node(new SimulatedDevice(3) { Silent = true })));
        }

        /// <summary>
        /// Box 0 gives each device type its own default input class, while box 524040 on type 3
        /// gives that box's class.
        /// </summary>
        [Theory]
        [InlineData(1, 0, typeof(MBox524010))]
        [InlineData(3, 0, typeof(MBox524013))]
        [InlineData(28, 0, typeof(MBox524005))]
        [InlineData(16, 0, typeof(MBox52811))]
        [InlineData(3, 524040, typeof(MBox524040))]
        public void InputsFollowTheSensorBox(int type, int box, Type expected)
        {
            var device = new SimulatedDevice(type);
            device.SensorBoxes[0] = box;
            CASSY cassy = Bench.Open(device);
            int found = cassy.GetSensorBox(0);
            Assert.IsType(expected, CASSYIO.Create(cassy, 0, found, false));
        }
    
        /// <summary>
        /// Signal(offset, amplitude): an amplitude of 2 gives an RMS of 2 / √2 ≈ 1.414 and a peak
        /// of 2, and AC with offset 1 also gives 1.414, so AC drops the offset before the RMS.
        /// </summary>
        [Theory]
        [InlineData(Measurement.Normal, 3.2, 0.0, 3.2)]
        [InlineData(Measurement.Mean, 3.2, 0.0, 3.2)]
        [InlineData(Measurement.Rms, 0.0, 2.0, 1.41421)]
        [InlineData(Measurement.Peak, 0.0, 2.0, 2.0)]
        [InlineData(Measurement.AC, 1.0, 2.0, 1.41421)]
        public void SingleMeasurementGivesThePresentValue(Measurement measurement, double offset, double amplitude, double expected)
        {
            var device = new SimulatedDevice(3);
            device.Voltage[0] = new Signal(offset, amplitude);
            CASSYQuantity u;
            CASSYIOs inputs = Bench.Select(Bench.Open(device), 0, out u);
            u.RangeIndex = 3; // 10 V
            u.Measurement = measurement;

            inputs.DoSingleMeasurement();

            Assert.Equal(expected, u.Value, 0.01);
            Assert.False(u.OverRange);
        }

        /// <summary>
        /// Input 1 of type 28 reads +0.25 A, and the device's second display line shows it in the
        /// format given.
        /// </summary>
        [Fact]
        public void Mobile2CurrentKeepsItsSignAndShowsOnTheDisplay()
        {
            var device = new SimulatedDevice(28);
            device.Current[1] = new Signal(0.25);
            CASSY cassy = Bench.Open(device);
            var inputs = new CASSYIOs();
            inputs.Add(CASSYIO.Create(cassy, 1, cassy.GetSensorBox(1), false));
            CASSYQuantity i = inputs[0][0];
            i.Selected = true;

            inputs.DoSingleMeasurement();

            Assert.Equal(0.25, i.Value, 0.001);
            Assert.Equal("I_B1=0.250A", device.Display[1]);
        }

        /// <summary>
        /// 12 V is over range index 3 (10 V) and fits index 2 (30 V); LastRange shows that the new
        /// range was sent to the device.
        /// </summary>
        [Fact]
        public void AValueBeyondTheRangeIsOverRangeUntilTheRangeIsWidened()
        {
            var device = new SimulatedDevice(3);
            device.Voltage[0] = new Signal(12);
            CASSYQuantity u;
            CASSYIOs inputs = Bench.Select(Bench.Open(device), 0, out u);
            u.RangeIndex = 3; // 10 V
            inputs.DoSingleMeasurement();
            Assert.True(u.OverRange);

            u.RangeIndex = 2; // 30 V
            inputs.DoSingleMeasurement();

            Assert.False(u.OverRange);
            Assert.Equal(12, u.Value, 0.02);
            Assert.Equal(0xA8, device.LastRange);
        }

        /// <summary>
        /// 0.0125 on the input reads 1.25 with this box, a factor of 100; after the tare, 0.0225
        /// reads (0.0225 − 0.0125) × 100 = 1, and the device still holds the mean time of 0.5 as
        /// 500.
        /// </summary>
        [Fact]
        public void TareThroughTheBoxDacZeroesTheReadingAndKeepsTheMeanTime()
        {
            var device = new SimulatedDevice(3);
            device.SensorBoxes[0] = 524042;
            device.Voltage[0] = new Signal(0.0125);
            CASSYQuantity f;
            CASSY cassy = Bench.Open(device);
            CASSYIOs inputs = Bench.Select(cassy, 0, out f);
            cassy.MeanTime = 0.5;
            inputs.DoSingleMeasurement();
            Assert.Equal(1.25, f.Value, 0.01);

            ((ITare)f).DoTare();
            inputs.DoSingleMeasurement();
            Assert.Equal(0, f.Value, 0.01);
            device.Voltage[0] = new Signal(0.0225);
            inputs.DoSingleMeasurement();

            Assert.Equal(1, f.Value, 0.01);
            Assert.Equal(500, device.MeanTime);
        }

        /// <summary>
        /// The offset is taken from the input before the factor: (0.4 − 0.0125) × 20.5 = 7.94375.
        /// Writing only a new factor keeps that offset, giving 0.3875 × 19.75 = 7.653125, and after
        /// the deletion the box alone reads 8.
        /// </summary>
        [Fact]
        public void ABoxCalibrationAppliesUntilItIsDeleted()
        {
            var device = new SimulatedDevice(28);
            device.SensorBoxes[0] = 524438;
            device.Voltage[0] = new Signal(0.4);
            CASSYQuantity u;
            CASSYIOs inputs = Bench.Select(Bench.Open(device), 0, out u);
            CASSYIO input = inputs[0];
            input.WriteSensorMCalibration(SensorMCalibrationLocation.FirstHeaderWP, 1,
                new[] { new CalibrationValue(1, CalibrationValueType.Factor, 20.5), new CalibrationValue(1, CalibrationValueType.Offset, 0.0125) });
            inputs.DoSingleMeasurement();
            Assert.Equal(7.94375, u.Value, 6);

            u.WriteSensorMCalibrationValues(new CalibrationValue(1, CalibrationValueType.Factor, 19.75));
            inputs.DoSingleMeasurement();
            Assert.Equal(7.653125, u.Value, 6);

            input.DeleteSensorMCalibration();
            inputs.DoSingleMeasurement();
            Assert.Equal(8, u.Value, 6);
        }

        /// <summary>
        /// Each check follows a DispatchEvent call; after the CASSY node is removed, HasAny is
        /// false even though the "usb" SubIO node was added first.
        /// </summary>
        [Fact]
        public void ARemovedDeviceLeavesTheTree()
        {
            var manager = new DeviceManager();
            var device = new DeviceNode(NodeType.CASSY, Connection.Usb, "sim", "sim");
            manager.InvokeEvent(DeviceManager.Event.AddDevice, new DeviceNode(NodeType.SubIO, Connection.Usb, "usb"));
            manager.InvokeEvent(DeviceManager.Event.AddDevice, device);
            manager.DispatchEvent();
            Assert.True(manager.Tree.HasAny());
            manager.InvokeEvent(DeviceManager.Event.RemoveDevice, device);
            manager.DispatchEvent();
            Assert.False(manager.Tree.HasAny());
        }

        /// <summary>
        /// A source of 0.42 reaches the device as 42, and the relay follows each change in both
        /// directions.
        /// </summary>
        [Fact]
        public void RelayAndSourceReachTheDevice()
        {
            var device = new SimulatedDevice(1);
            var cassy = (SensorCASSY)Bench.Open(device);
            cassy.Relay = true;
            cassy.Source = 0.42;
            Assert.True(device.Relay);
            Assert.Equal(42, device.Source);
            cassy.Relay = false;
            Assert.False(device.Relay);
        }
    }
}
