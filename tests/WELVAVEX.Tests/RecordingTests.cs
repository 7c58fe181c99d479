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
    public class RecordingTests
    {
        [Fact]
        public void SlowRecordingCollectsValuesThatFollowTheInput()
        {
            var device = new SimulatedDevice(3);
            device.Voltage[0] = new Signal(1);
            CASSYQuantity u;
            CASSYIOs inputs = Bench.Select(Bench.Open(device), 0, out u);
            u.RangeIndex = 3;
            inputs.MeasurementMode = MeasurementMode.SlowOscilloscope;
            inputs.OscilloscopeInterval = 0.1;

            Assert.Equal(OscilloscopeError.None, inputs.StartOscilloscope());
            Thread.Sleep(600);
            device.Voltage[0] = new Signal(2);
            Thread.Sleep(600);
            inputs.StopOscilloscope();

            double[] values = u.GetValues();
            Assert.True(values.Length >= 6, "values: " + values.Length);
            Assert.Equal(values.Length, inputs.GetTimes().Length);
            Assert.Equal(1, values.First(), 0.01);
            Assert.Equal(2, values.Last(), 0.01);
            Assert.True(inputs.GetTimes().Last() > 0.9);
        }

        [Fact]
        public void RepeatedSlowRecordingsEachTakeValuesAtTheIntervalAskedFor()
        {
            var device = new SimulatedDevice(3);
            device.Voltage[0] = new Signal(1);
            CASSYQuantity u;
            CASSYIOs inputs = Bench.Select(Bench.Open(device), 0, out u);
            inputs.MeasurementMode = MeasurementMode.SlowOscilloscope;
            inputs.OscilloscopeInterval = 0.5;
            for (int recording = 0; recording < 2; recording++)
            {
                Assert.Equal(OscilloscopeError.None, inputs.StartOscilloscope());
                Thread.Sleep(300);
                Assert.True(inputs.OscilloscopeElapsedTime > 0.2, "elapsed: " + inputs.OscilloscopeElapsedTime);
                Thread.Sleep(950);
                inputs.StopOscilloscope();
                Assert.Equal(new[] { 0, 0.5, 1 }, inputs.GetTimes().Select(t => System.Math.Round(t, 1)));
            }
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
                xml.Read();
                read = new CASSYIOs(xml, cassys, false);
            }

            Assert.Single(read);
            Assert.Same(cassy, read[0].CASSY);
            Assert.IsType<MBox524013>(read[0]);
            Assert.Equal(MeasurementMode.SlowOscilloscope, read.MeasurementMode);
            Assert.Equal(0.5, read.OscilloscopeInterval);
            CASSYQuantity back = read[0][0];
            Assert.True(back.Selected);
            Assert.False(read[0][1].Selected);
            Assert.Equal(2, back.RangeIndex);
            Assert.Equal(Measurement.AC, back.Measurement);
        }
    }
}
