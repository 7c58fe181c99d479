/*
 * Drives simulated devices through recordings: slow and fast oscilloscope series, a triggered fast
 * series, counter and recorder timers, a spectrum, CAN and LIN frames, and a setup saved to XML
 * and read back. Each test builds its own device through Bench and selects inputs with
 * Bench.Select. Timing comes from real Thread.Sleep calls, so the expected values assume the
 * simulated device follows wall-clock time. The "measurement" collection keeps these tests from
 * overlapping.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using WELVAVEX.Api;
using WELVAVEX.Api.IOs;
using WELVAVEX.Device;
using Xunit;

namespace WELVAVEX.Tests
{
    /// <summary>Single measurements of all inputs share one lock, so these run one at a time.</summary>
    [Collection("measurement")]
    public class RecordingTests
    {
        [Fact]
        public void SlowRecordingsTakeValuesThatFollowTheInputAtTheIntervalAskedFor()
        {
            var device = new SimulatedDevice(3);
            CASSYQuantity u;
            CASSYIOs inputs = Bench.Select(Bench.Open(device), 0, out u);
            // Range index 3 is the 10 V range, as in Fast.
            u.RangeIndex = 3;
            inputs.MeasurementMode = MeasurementMode.SlowOscilloscope;
            inputs.OscilloscopeInterval = 0.5;
            // A second recording must restart at time 0 and drop the first one's values.
            for (int recording = 0; recording < 2; recording++)
            {
                device.Voltage[0] = new Signal(1);
                Assert.Equal(OscilloscopeError.None, inputs.StartOscilloscope());
                Thread.Sleep(300);
                Assert.True(inputs.OscilloscopeElapsedTime > 0, "elapsed: " + inputs.OscilloscopeElapsedTime);
                device.Voltage[0] = new Signal(2);
                Thread.Sleep(950);
                inputs.StopOscilloscope();
                // The input switches from 1 V to 2 V at about 0.3 s and the recording stops at
                // about 1.25 s. Samples at 0, 0.5 and 1.0 s therefore read 1, 2 and 2 V.
                Assert.Equal(new[] { 0, 0.5, 1 }, inputs.GetTimes().Select(t => Math.Round(t, 1)));
                Assert.Equal(new[] { 1.0, 2, 2 }, u.GetValues().Select(v => Math.Round(v, 2)));
            }
        }

        [Fact]
        public void AFastRecordingKeepsTheRecordingTimeOfASlowOne()
        {
            CASSYQuantity u;
            CASSYIOs inputs = Bench.Select(Bench.Open(new SimulatedDevice(3)), 0, out u);
            inputs.MeasurementMode = MeasurementMode.SlowOscilloscope;
            inputs.OscilloscopeInterval = 0.5;
            // 11 values 0.5 s apart span 5 s. The fast mode keeps that span as 101 values 0.05 s
            // apart, since 100 × 0.05 s = 5 s.
            inputs.OscilloscopeCount = 11;
            inputs.MeasurementMode = MeasurementMode.FastOscilloscope;
            Assert.Equal(0.05, inputs.OscilloscopeInterval);
            Assert.Equal(101, inputs.OscilloscopeCount);
        }

        [Fact]
        public void ATimerEnabledAgainTicksAtItsIntervalOnOneThread()
        {
            int ticks = 0;
            var ticking = new ConcurrentDictionary<int, bool>();
            var timer = new WELVAVEX.Components.ThreadedTimer { Interval = 50 };
            timer.ThreadedTick += (sender, e) =>
            {
                if (Interlocked.Increment(ref ticks) == 1)
                    Thread.Sleep(30); // still in its first tick when it is disabled and enabled again
                ticking[Environment.CurrentManagedThreadId] = true;
            };
            // The timer is enabled, disabled and enabled again while its first tick may still be
            // running.
            timer.Enabled = true;
            Thread.Sleep(10);
            timer.Enabled = false;
            timer.Enabled = true;
            Thread.Sleep(100);
            // After 100 ms to settle, only the ticks in the next 200 ms are counted. At 50 ms that
            // is about 4, and 2 to 6 are accepted. Every tick must come from one thread, showing
            // that re-enabling started no second ticker.
            ticking.Clear();
            int before = ticks;
            Thread.Sleep(200);
            timer.Enabled = false;
            Assert.InRange(ticks - before, 2, 6);
            Assert.Single(ticking);
        }

        /// <summary>A fast recording of a 2 V, 50 Hz sine on input A at the interval asked for, until it ends.</summary>
        static double[] Fast(int type, int count, int pretrigger, bool? rising)
        {
            var device = new SimulatedDevice(type);
            device.Voltage[0] = new Signal(0, 2);
            CASSYQuantity u;
            CASSYIOs inputs = Bench.Select(Bench.Open(device), 0, out u);
            u.RangeIndex = 3; // 10 V
            inputs.MeasurementMode = MeasurementMode.FastOscilloscope;
            // At 100 µs per value, one 20 ms period of the 50 Hz sine spans 200 values.
            inputs.OscilloscopeInterval = 0.0001;
            inputs.OscilloscopeCount = count;
            if (rising != null)
            {
                inputs.Trigger = true;
                inputs.TriggerQuantity = u;
                inputs.TriggerValue = 1;
                inputs.TriggerRising = rising.Value;
                inputs.PretriggerCount = pretrigger;
            }
            Assert.Equal(OscilloscopeError.None, inputs.StartOscilloscope());
            // Waits up to 300 × 10 ms = 3 s for the recording thread to stop by itself after the
            // last value.
            for (int i = 0; i < 300 && inputs.OscilloscopeStatus != OscilloscopeStates.ThreadStopped; i++)
                Thread.Sleep(10);
            Assert.Equal(OscilloscopeStates.ThreadStopped, inputs.OscilloscopeStatus);
            inputs.StopOscilloscope();
            Assert.Equal(count, inputs.GetTimes().Length);
            return u.GetValues();
        }

        [Theory]
        [InlineData(1)]
        [InlineData(3)]
        public void FastRecordingTakesTheCountAskedForOfTheSine(int type)
        {
            // 400 values cover two full periods, so both peaks of ±2 V appear.
            double[] values = Fast(type, 400, 0, null);

            Assert.Equal(400, values.Length);
            Assert.Equal(2, values.Max(), 0.01);
            Assert.Equal(-2, values.Min(), 0.01);
            for (int i = 0; i + 200 < values.Length; i++)
                Assert.Equal(values[i], values[i + 200], 0.01); // one period later
        }

        [Fact]
        public void TriggeredFastRecordingStartsAtItsLevelOnTheChosenEdge()
        {
            foreach (bool rising in new[] { true, false })
            {
                // With 10 values before the trigger, index 10 is the trigger point. Near 1 V the
                // sine changes by about 2 × 2π × 50 × cos 30° ≈ 544 V/s, or 0.054 V per 100 µs
                // value, so a tolerance of 0.07 covers one step.
                double[] values = Fast(3, 100, 10, rising);
                Assert.Equal(1, values[10], 0.07);
                // The values on either side of the trigger point must rise or fall to match the
                // chosen edge.
                Assert.Equal(rising, values[11] > values[9]);
            }
        }

        [Fact]
        public void TimersCountThePeriodsOfTheSineAndRecordThemOnePeriodApart()
        {
            var device = new SimulatedDevice(3);
            device.Voltage[0] = new Signal(0.5, 2);
            var cassy = (OscTimerCASSY)Bench.Open(device);
            var cassys = new CASSYs { cassy };
            // Timer 0 counts for 0.2 s. Timer 1 records 5 rising edges of the sine on input A.
            cassy.ResetTimer(0, TimerModes.Counter, false, 0.2, 0, TimerEdges.Off, TimerEdges.Off);
            cassy.ResetTimer(1, TimerModes.Recorder, false, 0, 5, TimerEdges.Rising, TimerEdges.Off);
            device.Voltage[1] = new Signal(0, 1);
            cassys.StartTimers();
            Thread.Sleep(300);

            Assert.Equal(10u, cassy.GetTimerCounter(0).Counts); // 50 Hz in 0.2 s
            Assert.Equal(TimerStates.Stopped, cassy.TimerStatus);
            Assert.Equal(5, cassy.GetTimerRecorder(1).ECounts);
            TimerRecord[] records = cassy.GetTimerArray(1, 0, 0, 10);
            Assert.Equal(5, records.Length);
            for (int i = 1; i < records.Length; i++)
                Assert.Equal(0.02, records[i].Time - records[i - 1].Time, 6);
            device.Voltage[0] = new Signal(-1);
            // The timer input reads the logic level of the voltage: -1 V is false and 1 V is true.
            Assert.False(cassy.GetTimerInput(0, 0));
            device.Voltage[0] = new Signal(1);
            Assert.True(cassy.GetTimerInput(0, 0));

            var mobile = new SimulatedDevice(28);
            mobile.Voltage[0] = new Signal(0, 1);
            // Device type 28 is opened as an ITimer2, whose recorder keeps running between reads.
            var timer2 = (ITimer2)Bench.Open(mobile);
            timer2.ResetTimer2(0, TimerModes.Recorder, true, 0, 100, TimerEdges.Rising, TimerEdges.Off);
            Thread.Sleep(100);
            TimerRecord[] first = timer2.GetTimerArray2(0, 0, 200);
            Thread.Sleep(100);
            TimerRecord[] next = timer2.GetTimerArray2(0, 0, 200);
            Assert.NotEmpty(first);
            // The first record of the second read lies exactly one period after the last of the
            // first, so no edge is lost or repeated between reads.
            Assert.Equal(0.02, next[0].Time - first.Last().Time, 6);
        }

        [Fact]
        public void McaPulsesOfTwoHeightsGiveTwoPeaksAtTheirChannels()
        {
            var device = new SimulatedDevice(3);
            device.Pulses[0] = new[] { new Pulse(0.5, 1000), new Pulse(1.5, 500) };
            var cassy = (OscTimerCASSY)Bench.Open(device);
            cassy.GetInput(0, CASSYRanges.U3V);
            cassy.ResetMcaCoincidenceTimer(0, 0, 0, 0, 0);
            cassy.StartTimer(false);
            Thread.Sleep(200);
            cassy.StopTimer(false);

            // Reads all 2048 channels of input 0's spectrum.
            ushort[] spectrum = cassy.GetMcaArray(0, 0, 2048, 1, 1);

            Assert.Equal(2048, spectrum.Length);
            // Pulse height maps to channel in proportion: 0.5 V lands in channel 333 and 1.5 V,
            // three times higher, in channel 1000. No other channel counts.
            Assert.Equal(new[] { 333, 1000 }, Enumerable.Range(0, 2048).Where(i => spectrum[i] > 0));
            // At half the pulse rate, the 1.5 V peak holds half the counts of the 0.5 V peak, give
            // or take one for the pulses cut by the start and end of the 200 ms window.
            Assert.InRange(spectrum[1000], spectrum[333] / 2 - 1, spectrum[333] / 2 + 1); // 500 a second
        }

        [Fact]
        public void ACanFrameOnTheBusIsFoundWithItsIdAndData()
        {
            var device = new SimulatedDevice(3);
            device.Bus[0] = new[] { new Frame(0x123, 0xAB), new Frame(0x456, 1, 2) };
            var cassy = (OscTimerCASSY)Bench.Open(device);
            cassy.ResetTimer(0, TimerModes.Can, true, 0, 100, TimerEdges.Falling, TimerEdges.Off);
            int offset = 0;

            bool[] bits = cassy.FindCanMessage(0, ref offset, 0x456, 40);

            // Reads count bits starting at from, most significant bit first, as an integer.
            Func<int, int, int> field = (from, count) => Enumerable.Range(from, count).Aggregate(0, (v, i) => v << 1 | (bits[i] ? 1 : 0));
            // 34 bits = an 11-bit id, 3 bits not checked here, a 4-bit length and two data bytes
            // of 8 bits.
            Assert.Equal(34, bits.Length);
            Assert.Equal(0x456, field(0, 11));
            Assert.Equal(2, field(14, 4));
            Assert.Equal(0x0102, field(18, 16));
            // The search moves offset past where the frame was found.
            Assert.True(offset > 0);
        }

        [Fact]
        public void ALinFrameOnTheBusIsFoundWithItsIdAndData()
        {
            var device = new SimulatedDevice(3);
            device.Bus[0] = new[] { new Frame(0x21, 0x12, 0x34) };
            var cassy = (OscTimerCASSY)Bench.Open(device);
            int offset = 0;
            bool sync = false;
            // Before the timer is set to LIN mode nothing has been recorded, so the search finds
            // nothing.
            Assert.Empty(cassy.FindLinMessage(0, ref offset, ref sync));
            Assert.False(sync); // nothing read yet
            cassy.ResetTimer(0, TimerModes.Lin, true, 0, 1000, TimerEdges.Both, TimerEdges.Off);
            Thread.Sleep(40);

            // the break, then the start and end of each dominant pulse
            double[] times = cassy.FindLinMessage(0, ref offset, ref sync);

            double bit = times[3] - times[2]; // the start bit of the sync byte 55
            // A time is dominant if it falls inside one of the pulses given by the pairs from
            // index 2 on; the pair at 0 and 1 is the break.
            Func<double, bool> dominant = t => Enumerable.Range(1, times.Length / 2 - 1).Any(k => t >= times[2 * k] && t < times[2 * k + 1]);
            // Each byte takes 10 bits, a start bit, 8 data bits least significant first, and a
            // stop bit, counted from the sync byte's start. Each data bit is sampled at its
            // middle: for b = 1 and k = 0 that is 11.5 bits in. A recessive bit reads as 1.
            int[] bytes = Enumerable.Range(0, 4).Select(b => Enumerable.Range(0, 8).Sum(k => dominant(times[2] + (10 * b + k + 1.5) * bit) ? 0 : 1 << k)).ToArray();
            Assert.Equal(new[] { 0x55, 0x21, 0x12, 0x34 }, bytes);
            Assert.True(sync);
        }

        [Fact]
        public void SetupWrittenAsXmlReadsBackTheSame()
        {
            var device = new SimulatedDevice(3);
            CASSY cassy = Bench.Open(device);
            var cassys = new CASSYs { cassy };
            CASSYQuantity u;
            CASSYIOs inputs = Bench.Select(cassy, 0, out u);
            u.RangeIndex = 2;
            u.Measurement = Measurement.AC;
            inputs.MeasurementMode = MeasurementMode.SlowOscilloscope;
            inputs.OscilloscopeInterval = 0.5;

            var text = new StringWriter();
            using (XmlWriter xml = XmlWriter.Create(text))
                inputs.Write(xml, cassys);
            CASSYIOs read;
            using (XmlReader xml = XmlReader.Create(new StringReader(text.ToString())))
            {
                // Moves the reader onto the first node before the constructor reads from it.
                xml.Read();
                read = new CASSYIOs(xml, cassys, false);
            }

            Assert.Single(read);
            // The box is matched to the same CASSY instance from the list passed in, not to a new
            // one.
            Assert.Same(cassy, read[0].CASSY);
            Assert.IsType<MBox524013>(read[0]);
            Assert.Equal(MeasurementMode.SlowOscilloscope, read.MeasurementMode);
            Assert.Equal(0.5, read.OscilloscopeInterval);
            CASSYQuantity back = read[0][0];
            // Only the first quantity was selected by Bench.Select, and the read-back copy keeps
            // that.
            Assert.True(back.Selected);
            Assert.False(read[0][1].Selected);
            Assert.Equal(2, back.RangeIndex);
            Assert.Equal(Measurement.AC, back.Measurement);
        }
    }
}
