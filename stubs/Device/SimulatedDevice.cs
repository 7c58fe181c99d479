// Stand-in for a measuring device: answers the byte protocol the library's device classes speak. Its
// owner (host or test) sets the device type, the sensor boxes and what is present on the inputs;
// readings are computed from those values. Devices of a cascade share one link, each answering the
// address of its place.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;

namespace WELVAVEX.Device
{
    /// <summary>A signal on an input: offset plus a 50 Hz sine of the given amplitude.</summary>
    public struct Signal
    {
        public double Offset;
        public double Amplitude;

        public Signal(double offset, double amplitude = 0) { Offset = offset; Amplitude = amplitude; }

        public double At(double phase) { return Offset + Amplitude * Math.Sin(2 * Math.PI * phase); }
    }

    /// <summary>Pulses of one height in volts arriving on an input at a rate per second, for the MCA.</summary>
    public struct Pulse
    {
        public double Height;
        public double Rate;

        public Pulse(double height, double rate) { Height = height; Rate = rate; }
    }

    /// <summary>A frame on the bus of an input: an identifier and its data bytes (CAN and LIN).</summary>
    public struct Frame
    {
        public int Id;
        public byte[] Data;

        public Frame(int id, params byte[] data) { Id = id; Data = data; }
    }

    public partial class SimulatedDevice
    {
        /// <summary>Full scale by the range byte on the wire; the current ranges read the current.</summary>
        static readonly Dictionary<int, double> fullScales = new Dictionary<int, double>
        {
            { 0x89, 250 }, { 0x88, 100 }, { 0xA8, 30 }, { 0xC8, 10 }, { 0xE8, 3 }, { 0x80, 10 }, { 0xA0, 3 },
            { 0xC0, 1 }, { 0xE0, 0.3 }, { 0x8F, 0.1 },
            { 0x90, 3 }, { 0xB0, 1 }, { 0xD0, 0.3 }, { 0xF0, 0.1 }, { 0x97, 0.03 },
            { 0x20, 3 }, { 0x10, 2.5 }, { 0x08, 1 }, { 0x28, 0.3 }, { 0x48, 0.1 }, { 0x68, 0.03 }, { 0x40, 0.01 },
            { 0x60, 0.003 }, { 0x30, 3.3 }, { 0x38, 1 }, { 0x50, 0.33 }, { 0x18, 2.5 }, { 0x58, 1 }, { 0x78, 1 }, { 0x70, 0.1 },
        };
        /// <summary>The address of each place in a cascade, the first device's at 1; 00 is every device's.</summary>
        static readonly byte[] codes = { 0x00, 0xFF, 0xFE, 0xFC, 0xF8, 0xF0, 0xE0, 0xC0, 0x80 };
        static readonly HashSet<int> currentRanges = new HashSet<int> { 0x90, 0xB0, 0xD0, 0xF0, 0x97 };

        /// <summary>Parameter bytes of each command the device knows.</summary>
        static readonly Dictionary<int, int> parameterLengths = new Dictionary<int, int>
        {
            { 0x01, 0 }, { 0x02, 0 }, { 0x03, 0 }, { 0x04, 0 }, { 0x05, 6 }, { 0x06, 2 }, { 0x07, 2 }, { 0x08, 4 }, { 0x09, 0 }, { 0x0C, 0 }, { 0x0D, 1 }, { 0x10, 0 }, { 0x11, 0 },
            { 0x12, 1 }, { 0x13, 1 }, { 0x16, 1 }, { 0x17, 1 }, { 0x1A, 7 }, { 0x1B, 0 }, { 0x1C, 0 }, { 0x1D, 0 }, { 0x1E, 6 }, { 0x1F, 6 },
            { 0x20, 0 }, { 0x21, 0 }, { 0x22, 5 }, { 0x23, 5 }, { 0x25, 0 }, { 0x26, 0 }, { 0x27, 0 }, { 0x28, 0 },
            { 0x29, 5 }, { 0x2A, 5 }, { 0x2B, 1 }, { 0x2C, 1 }, { 0x2F, 2 }, { 0x30, 3 }, { 0x31, 4 }, { 0x32, 10 },
            { 0x33, 0 }, { 0x34, 0 }, { 0x35, 0 }, { 0x36, 0 }, { 0x3C, 7 }, { 0x3D, 7 }, { 0x3E, 5 }, { 0x3F, 5 }, { 0x40, 3 }, { 0x41, 4 },
            { 0x42, 19 }, { 0x43, 19 },
            { 0x50, 2 }, { 0x51, 2 }, { 0x52, 6 }, { 0x53, 6 }, { 0x54, 5 }, { 0x55, 5 },
            { 0x70, 18 }, { 0x71, 0 }, { 0x72, 9 }, { 0x73, 9 }, { 0x74, 0 }, { 0x75, 0 }, { 0x76, 5 }, { 0x77, 5 },
            { 0x78, 7 }, { 0x79, 7 }, { 0x7A, 3 }, { 0x7B, 3 }, { 0x7E, 4 }, { 0x7F, 4 },
        };

        readonly object sync = new object();
        readonly List<byte> pending = new List<byte>();
        readonly Stopwatch clock = Stopwatch.StartNew();

        public SimulatedDevice(int type, int hardwareVersion = 1)
        {
            Type = type;
            HardwareVersion = hardwareVersion;
            FirmwareVersion = 1;
            Voltage = new Signal[2];
            Current = new Signal[2];
            Pulses = new[] { new Pulse[0], new Pulse[0] };
            Bus = new[] { new Frame[0], new Frame[0] };
            SensorBoxes = new int[2];
            Display = new string[2];
            for (int ab = 0; ab < 2; ab++)
            {
                boxMemory[ab] = new Dictionary<int, int>();
                timers[ab] = new Timer();
            }
            Registers = new Dictionary<int, int>();
            Settings = new Dictionary<int, int>();
        }

        /// <summary>The device type, a CASSYTypes number.</summary>
        public int Type { get; private set; }
        public int HardwareVersion { get; private set; }
        public int FirmwareVersion { get; set; }
        public int RomVersion { get; set; }
        /// <summary>The serial number the device was last given.</summary>
        public int SerialNumber { get; set; }
        /// <summary>A count the device keeps; 0C adds one to it.</summary>
        public int DemoCounter { get; set; }
        /// <summary>A silent device answers nothing.</summary>
        public bool Silent { get; set; }
        /// <summary>The next device of a cascade, on the same link.</summary>
        public SimulatedDevice Right { get; set; }
        /// <summary>The name a Pocket2 gives itself over Bluetooth.</summary>
        public string BluetoothName { get; set; }

        /// <summary>Article number of the sensor box on input A and B, 0 for none.</summary>
        public int[] SensorBoxes { get; private set; }
        public Signal[] Voltage { get; private set; }
        public Signal[] Current { get; private set; }
        public Pulse[][] Pulses { get; private set; }
        public Frame[][] Bus { get; private set; }

        /// <summary>What the device's own front end divides an input by (Micro devices scale their input).</summary>
        double Gain
        {
            get
            {
                switch (Type)
                {
                    case 16: return (3.3 + 2.244) / 1.011 / 2.0 / 30.72 * 1000 / 68;
                    case 17: return (3.3 + 2.244) / 1.015 / 2.0 / 3.072 / 4.7 * 10;
                    default: return 1.0;
                }
            }
        }

        // State the commands set.
        public int MeanTime { get; private set; }
        public bool Relay { get; private set; }
        public int Source { get; private set; }
        public int Watchdog { get; private set; }
        public IDictionary<int, int> Registers { get; private set; }
        IDictionary<int, int> Settings { get; set; }
        /// <summary>Ranges of the last readings, for the record.</summary>
        public int LastRange { get; private set; }
        /// <summary>What the Mobile2's display shows for each input.</summary>
        public string[] Display { get; private set; }

        /// <summary>The range each input was last read in: recordings and triggers use it.</summary>
        readonly int[] ranges = new int[2];
        /// <summary>The DAC of the sensor box on each input, mid-scale 0x800 (serial sensor data).</summary>
        readonly int[] dacs = { 0x800, 0x800 };
        /// <summary>What a Power device's outputs drive, in volts, and their limits in DA steps.</summary>
        readonly double[] outputs = new double[2];
        readonly int[] minLimits = { -2048, -2048 }, maxLimits = { 2047, 2047 };
        /// <summary>Words written to the memory of the sensor box on each input.</summary>
        readonly Dictionary<int, int>[] boxMemory = new Dictionary<int, int>[2];
        /// <summary>The Power device's generator: its frequency in Hz, when it was started and stopped.</summary>
        double generatorFrequency, generatorStarted = double.NaN, generatorStopped;

        /// <summary>Seconds since the device started: its own clock.</summary>
        double Now { get { return clock.Elapsed.TotalSeconds; } }

        /// <summary>Takes request bytes as they arrive and returns the answers of the requests they complete.</summary>
        public byte[] Receive(byte[] buffer, int offset, int count)
        {
            var answers = new List<byte>();
            lock (sync)
            {
                for (int i = 0; i < count; i++)
                    pending.Add(buffer[offset + i]);
                byte[] answer;
                while (TryRequest(out answer))
                    if (answer != null && !Silent)
                        answers.AddRange(answer);
            }
            return answers.ToArray();
        }

        /// <summary>Un-doubles one request from the pending bytes; false until it is complete.</summary>
        bool TryRequest(out byte[] answer)
        {
            answer = null;
            int first = pending.IndexOf(0x1B);
            if (first < 0) { pending.Clear(); return false; }
            pending.RemoveRange(0, first);
            var bytes = new List<byte>();
            int i = 1;
            // address, command, parameters: each 1B stands doubled
            Func<bool> next = () =>
            {
                if (i >= pending.Count) return false;
                byte b = pending[i++];
                if (b == 0x1B)
                {
                    if (i >= pending.Count) return false;
                    i++;
                }
                bytes.Add(b);
                return true;
            };
            if (!next() || !next())
                return false;
            var targets = new List<SimulatedDevice>();
            int place = Array.IndexOf(codes, bytes[0]), k = 1;
            for (SimulatedDevice d = this; d != null; d = d.Right, k++)
                if (place == 0 || place == k)
                    targets.Add(d);
            int length = (targets.Count > 0 ? targets[0] : this).ParameterLength(bytes[1]);
            if (length < 0)
            {
                pending.RemoveRange(0, i);
                return true;
            }
            if (bytes[1] == 0x33)
                // a waveform table runs to its end code 20; a code with its top three bits clear starts a two byte value
                while (true)
                {
                    if (!next()) return false;
                    byte code = bytes[bytes.Count - 1];
                    if (code == 0x20) break;
                    if ((code & 0xE0) == 0 && !next()) return false;
                }
            else
                while (bytes.Count < 2 + length)
                    if (!next()) return false;
            pending.RemoveRange(0, i);
            byte[] p = bytes.GetRange(2, bytes.Count - 2).ToArray();
            foreach (SimulatedDevice d in targets)
                answer = d.Execute(bytes[1], p);
            // 00 is the broadcast address: it gets no answer
            if (bytes[0] == 0x00)
                answer = null;
            return true;
        }

        /// <summary>Parameter bytes of a command, -1 for one this device does not know; a Pocket2 and a Mobile2 use 0A/0B differently.</summary>
        int ParameterLength(int command)
        {
            int length;
            if (command == 0x0A || command == 0x0B)
                return Type == 29 ? (command - 0x0A) * 20 : Type == 28 ? (command - 0x0A) * 7 : -1;
            return parameterLengths.TryGetValue(command, out length) ? length : -1;
        }

        static int Int16(byte[] p, int i) { return (short)(p[i] << 8 | p[i + 1]); }
        static int Int32(byte[] p, int i) { return p[i] << 24 | p[i + 1] << 16 | p[i + 2] << 8 | p[i + 3]; }
        static byte[] Ok(params int[] values)
        {
            var b = new byte[1 + values.Length];
            b[0] = 1;
            for (int i = 0; i < values.Length; i++)
                b[i + 1] = (byte)values[i];
            return b;
        }

        byte[] Execute(int command, byte[] p)
        {
            int ab = command & 1;
            switch (command)
            {
                case 0x01: return Ok(Type, HardwareVersion);
                case 0x02: return Ok(FirmwareVersion >> 8, FirmwareVersion);
                case 0x03: return Ok(RomVersion >> 8, RomVersion);
                case 0x04: return Ok(SerialNumber >> 24, SerialNumber >> 16, SerialNumber >> 8, SerialNumber);
                case 0x08: SerialNumber = Int32(p, 0); return Ok();
                case 0x0C:
                    DemoCounter++;
                    goto case 0x09;
                case 0x09: return Ok(DemoCounter >> 24, DemoCounter >> 16, DemoCounter >> 8, DemoCounter);
                case 0x0A:
                    if (Type != 29)
                        return null;
                    var name = new byte[21];
                    name[0] = 1;
                    Encoding.UTF8.GetBytes(BluetoothName ?? "").CopyTo(name, 1);
                    return name;
                case 0x0B:
                    if (Type != 29)
                        return null;
                    BluetoothName = Encoding.UTF8.GetString(p).TrimEnd('\0');
                    return Ok();
                case 0x05: Registers[Int16(p, 0)] = Int32(p, 2); return Ok();
                case 0x06:
                    {
                        int value;
                        Registers.TryGetValue(Int16(p, 0), out value);
                        return Ok(value >> 24, value >> 16, value >> 8, value);
                    }
                case 0x07:
                    if (p[0] == 0 || p[0] == 4 || p[0] == 5)
                    {
                        Settings[p[0]] = p[1];
                        return Ok();
                    }
                    if (p[1] != 0xFF)
                        Settings[p[0]] = p[1];
                    int setting;
                    Settings.TryGetValue(p[0], out setting);
                    return Ok(setting);
                case 0x0D: Watchdog = p[0]; return null;
                case 0x10:
                case 0x11:
                case 0x7E:
                case 0x7F:
                    return Ok(SensorBoxes[ab] == 0 ? 0 : 1);
                case 0x12:
                case 0x13:
                    {
                        double fs = FullScale(ranges[ab] = LastRange = p[0]);
                        double value = Input(ab, p[0], Now * 50 % 1);
                        return Reading(RangeStatus(value, value, fs), Count(value, fs));
                    }
                case 0x16:
                case 0x17:
                    return Statistics(ab, ranges[ab] = LastRange = p[0]);
                case 0x2B: Relay = p[0] != 0; return Ok();
                case 0x2C: Source = p[0]; return Ok();
                case 0x2F: MeanTime = (ushort)Int16(p, 0); return Ok();
                // a Power device's outputs, within their limits, and its function generator
                case 0x30:
                case 0x40:
                    outputs[command >> 6] = Math.Max(minLimits[command >> 6], Math.Min(maxLimits[command >> 6], Int16(p, 1))) * FullScale(p[0]) / 2000;
                    return Ok();
                case 0x31:
                case 0x41:
                    minLimits[command >> 6] = Int16(p, 0);
                    maxLimits[command >> 6] = Int16(p, 2);
                    return Ok();
                case 0x32: generatorFrequency = Int32(p, 1) / 1000.0; return Ok();
                case 0x34:
                    generatorStarted = Now;
                    generatorStopped = double.PositiveInfinity;
                    return Ok();
                case 0x35: generatorStopped = Math.Min(generatorStopped, Now); return Ok();
                case 0x36:
                    {
                        // Run (0) from a start to a stop, else Stopped (1), and the periods run since the start
                        double now = Now;
                        int periods = double.IsNaN(generatorStarted) ? 0 : (int)((Math.Min(now, generatorStopped) - generatorStarted) * generatorFrequency);
                        return Ok(generatorStopped > now ? 0 : 1, periods >> 8, periods);
                    }
                case 0x33:
                    {
                        // the count of values in the table: a code of its own each, two in a 4x code
                        int n = 0;
                        for (int k = 0; p[k] != 0x20; k += (p[k] & 0xE0) == 0 ? 2 : 1)
                            n += (p[k] & 0xC0) == 0x40 ? 2 : 1;
                        return Ok(n >> 8, n);
                    }
                case 0x42:
                case 0x43: Display[ab] = Encoding.UTF8.GetString(p, 2, 17).TrimEnd('\0'); return Ok();
                case 0x50:
                case 0x51:
                    {
                        // the box memory holds its article number at 0x400
                        int value;
                        if (Int16(p, 0) == 0x400)
                            value = SensorBoxes[ab];
                        else
                            boxMemory[ab].TryGetValue(Int16(p, 0), out value);
                        return Ok(value >> 24, value >> 16, value >> 8, value);
                    }
                case 0x52:
                case 0x53: boxMemory[ab][Int16(p, 0)] = Int32(p, 2); return Ok();
                // the box's converter takes the data (its DAC value) whatever the serial mode
                case 0x54:
                case 0x55: dacs[ab] = Int32(p, 1); return Ok();
            }
            return Record(command, ab, p);
        }

        static double FullScale(int range)
        {
            double fs;
            if (fullScales.TryGetValue(range, out fs) || fullScales.TryGetValue(range & 0xF8, out fs))
                return fs;
            return 1.0;
        }

        /// <summary>
        /// The input as the device's converter sees it, at a phase of the 50 Hz period: a box's DAC
        /// moves it by 0.5 mV a step from mid-scale; a Mobile2 reports its current inverted; a Power
        /// device reads what its output drives.
        /// </summary>
        double Input(int ab, int range, double phase)
        {
            if (Type == 2)
                return outputs[ab];
            bool current = currentRanges.Contains(range);
            double value = ((current ? Current[ab] : Voltage[ab]).At(phase) - (dacs[ab] - 0x800) * 0.0005) / Gain;
            return current && Type == 28 ? -value : value;
        }

        static int Count(double value, double fs)
        {
            return (int)Math.Max(-2048, Math.Min(2047, Math.Round(value * 2000.0 / fs)));
        }

        static int RangeStatus(double min, double max, double fs)
        {
            return max > fs ? 2 : min < -fs ? 3 : 1;
        }

        static byte[] Reading(int status, int count)
        {
            return new byte[] { (byte)status, (byte)(count >> 8), (byte)count };
        }

        /// <summary>Min, max, mean and mean square of the counts over whole periods of the mean time.</summary>
        byte[] Statistics(int ab, int range)
        {
            double fs = FullScale(range);
            int n = 200;
            double min = double.MaxValue, max = double.MinValue, sum = 0, squares = 0;
            int cmin = int.MaxValue, cmax = int.MinValue;
            for (int i = 0; i < n; i++)
            {
                double value = Input(ab, range, (double)i / n);
                int c = Count(value, fs);
                min = Math.Min(min, value);
                max = Math.Max(max, value);
                cmin = Math.Min(cmin, c);
                cmax = Math.Max(cmax, c);
                sum += c;
                squares += (double)c * c;
            }
            double meanFactor = Type == 28 ? 8.0 : 1.0, rmsFactor = Type == 28 ? 125.0 : 1.0;
            int mean = (int)Math.Round(sum / n * meanFactor);
            int square = (int)Math.Round(squares / n * rmsFactor);
            return new byte[] { (byte)RangeStatus(min, max, fs), (byte)(cmin >> 8), (byte)cmin, (byte)(cmax >> 8), (byte)cmax,
                (byte)(mean >> 8), (byte)mean, (byte)(square >> 24), (byte)(square >> 16), (byte)(square >> 8), (byte)square };
        }
    }
}
