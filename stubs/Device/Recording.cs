// Stand-in for a measuring device, its recording part: the fast oscilloscope and the timers. Samples
// are the input signals at the requested interval on the device's own clock; timer events are the
// zero crossings of an input's signal, or the edges of the LIN frames on its bus; the MCA counts
// the pulses on an input, and CAN frames are found on its bus.
using System;
using System.Collections.Generic;
using System.Linq;

namespace WELVAVEX.Device
{
    public partial class SimulatedDevice
    {
        /// <summary>What one input's timer was reset to, and when it ran.</summary>
        class Timer
        {
            public int Mode, Limit, EEdge, FEdge;
            public double Gate;
            public double Started = double.NaN, Stopped = double.PositiveInfinity;
            public readonly int[] Read = new int[2];
        }

        readonly Timer[] timers = new Timer[2];

        // The oscilloscope as its reset command set it (samples before and after the trigger, the
        // trigger bits and level in counts, the channels of the second form), when it was armed
        // and when it triggered.
        double scopeInterval = 1e-4, armed = double.NaN, scopeStopped, triggered, lastSample;
        int scopeBefore, scopeAfter, scopeTrigger, scopeLevel, scopeChannels, lastCount;
        readonly int[] readFrom = new int[2];

        static void Add(List<byte> answer, long value, int bytes)
        {
            for (int i = bytes - 1; i >= 0; i--)
                answer.Add((byte)(value >> (8 * i)));
        }

        byte[] Record(int command, int ab, byte[] p)
        {
            double now = Now;
            int scope = ScopeStatus(now);
            // the timer reads of input A have the odd numbers
            if (command >= 0x27 && command <= 0x2A)
                ab ^= 1;
            var answer = new List<byte> { 1 };
            switch (command)
            {
                case 0x1A:
                    ResetScope(Int16(p, 0) * 1e-5, 0, Int16(p, 2), p[4], Int16(p, 5));
                    break;
                case 0x70:
                    ResetScope(Int32(p, 0) * 1e-6, Int32(p, 6), Int32(p, 10), p[15], Int16(p, 16));
                    scopeChannels = p[14];
                    break;
                case 0x1B:
                    armed = now;
                    triggered = lastSample = double.NaN;
                    scopeStopped = double.PositiveInfinity;
                    readFrom[0] = readFrom[1] = 0;
                    break;
                case 0x1C:
                    scopeStopped = Math.Min(scopeStopped, now);
                    break;
                case 0x74:
                    answer.Add((byte)scope);
                    Add(answer, (long)Math.Round(Triggered * 4e6), 4);
                    break;
                case 0x75:
                    answer.Add((byte)scope);
                    Add(answer, (long)Math.Round(Triggered * 72e6), 8);
                    Add(answer, 0, 2);
                    break;
                case 0x1D:
                case 0x71:
                    {
                        // the values recorded so far: one count, or one per channel of the reset's mask, input A first
                        int n = 0;
                        while (Recorded(n, now))
                            n++;
                        answer.Add((byte)scope);
                        if (command == 0x1D)
                            Add(answer, n, 2);
                        else
                            for (int c = 0; c < 4; c++)
                                Add(answer, (scopeChannels >> c & 1) * n, 4);
                        break;
                    }
                case 0x76:
                case 0x77:
                    answer.Add((byte)scope);
                    readFrom[ab] += (int)Math.Round(Int32(p, 1) * 1e-6 / scopeInterval);
                    break;
                case 0x1E:
                case 0x1F:
                    answer.Add((byte)scope);
                    for (int i = 0, k = Int16(p, 0); i < Int16(p, 2) && Recorded(k, now); i++, k += Int16(p, 4))
                        AddSample(answer, ab, ranges[ab], k);
                    answer.Add(0x20);
                    break;
                case 0x72:
                case 0x73:
                    answer.Add((byte)scope);
                    readFrom[ab] += Int32(p, 1);
                    for (int i = 0; i < Int32(p, 5) && Recorded(readFrom[ab], now); i++)
                        AddSample(answer, ab, p[0], readFrom[ab]++);
                    answer.Add(0x20);
                    break;
                case 0x20:
                case 0x21:
                    answer.Add((byte)(Voltage[ab].At(now * 50 % 1) > 0 ? 3 : 0));
                    break;
                case 0x22:
                case 0x23:
                    ResetTimer(ab, p[0], p[1] << 8 | p[2], p[3], p[4], Int32(p, 1), now);
                    break;
                case 0x78:
                case 0x79:
                    ResetTimer(ab, p[0], Int32(p, 1), p[5], p[6], Int32(p, 1), now);
                    break;
                case 0x25:
                    foreach (Timer t in timers)
                        if (t.Mode != 0 && double.IsNaN(t.Started))
                            t.Started = now;
                    break;
                case 0x26:
                    foreach (Timer t in timers)
                        t.Stopped = Math.Min(t.Stopped, now);
                    break;
                case 0x27:
                case 0x28:
                    {
                        Timer t = timers[ab];
                        double end = TimerEnd(t, now);
                        answer.Add((byte)t.Mode);
                        answer.Add((byte)TimerStatus(ab, now));
                        if (Counting(t.Mode))
                        {
                            Add(answer, (long)Math.Round(100 * Math.Max(0, t.Gate - (end - t.Started))), 4);
                            Add(answer, Events(ab, 0, now).Count, 4);
                        }
                        else
                        {
                            Add(answer, (long)Math.Round(end * 4e6), 4);
                            Add(answer, Events(ab, 0, now).Count, 2);
                            Add(answer, Events(ab, 1, now).Count, 2);
                        }
                        break;
                    }
                case 0x29:
                case 0x2A:
                    answer.Add((byte)TimerStatus(ab, now));
                    foreach (var e in Events(ab, p[0], now).Skip(Int16(p, 1)).Take(Int16(p, 3)))
                        AddEvent(answer, e, 4e6);
                    answer.Add(0xFF);
                    break;
                case 0x7A:
                case 0x7B:
                    {
                        answer.Add((byte)TimerStatus(ab, now));
                        var events = Events(ab, p[0], now).Skip(timers[ab].Read[p[0] & 1]).Take(Int16(p, 1)).ToList();
                        timers[ab].Read[p[0] & 1] += events.Count;
                        foreach (var e in events)
                            AddEvent(answer, e, 72e6);
                        answer.Add(0xFF);
                        break;
                    }
                case 0x3C:
                case 0x3D:
                    {
                        answer.Add((byte)TimerStatus(ab, now));
                        Dictionary<int, int> spectrum = Spectrum(ab, now);
                        for (int j = 0; j < Int16(p, 2); j++)
                        {
                            int n = 0, c;
                            for (int k = 0; k < Math.Max(1, (int)p[6]); k++)
                                n += spectrum.TryGetValue(Int16(p, 0) + j * Int16(p, 4) + k, out c) ? c : 0;
                            Add(answer, Math.Min(n, 0x1FFF), 2);
                        }
                        answer.Add(0x20);
                        break;
                    }
                case 0x3E:
                case 0x3F:
                    {
                        // the frames as CAN sends them: a start bit, the 11 bit id, RTR, IDE, r0, the
                        // 4 bit length and the data; the first of the id asked for from the offset on
                        var bits = new List<bool>();
                        int found = -1;
                        foreach (Frame f in Bus[ab])
                        {
                            bits.Add(false);
                            if (found < 0 && bits.Count >= Int16(p, 0) && f.Id == Int16(p, 2))
                                found = bits.Count;
                            AddBits(bits, f.Id << 7 | f.Data.Length, 18);
                            foreach (byte b in f.Data)
                                AddBits(bits, b, 8);
                        }
                        int n = found < 0 ? 0 : Math.Min(p[4], bits.Count - found), skipped = found < 0 ? 0 : found - Int16(p, 0);
                        answer.Add((byte)TimerStatus(ab, now));
                        Add(answer, skipped, 2);
                        answer.Add((byte)n);
                        Add(answer, 2 * n, 2); // 500 kbit/s: 2 µs a bit
                        Add(answer, skipped, 2);
                        for (int k = 0; k < n; k += 8)
                            answer.Add((byte)Enumerable.Range(0, Math.Min(8, n - k)).Sum(j => bits[found + k + j] ? 0x80 >> j : 0));
                        break;
                    }
                default:
                    return null;
            }
            return answer.ToArray();
        }

        void ResetScope(double interval, int before, int after, int trigger, int level)
        {
            scopeInterval = interval;
            scopeBefore = before;
            scopeAfter = after;
            scopeTrigger = trigger;
            scopeLevel = level;
            armed = triggered = double.NaN;
        }

        /// <summary>The trigger time, 0 until the oscilloscope has triggered.</summary>
        double Triggered { get { return double.IsNaN(triggered) ? 0 : triggered; } }

        /// <summary>
        /// Run, TriggerWaiting or Stopped (0, 1, 2). Once the samples before the trigger are in, the
        /// trigger is looked for sample by sample: an input trigger (bits 8 or 16: input B with bit
        /// 2) at the first step of that input's counts over the level on the edge of bit 1, any
        /// other at once. It runs until the samples after the trigger are in.
        /// </summary>
        int ScopeStatus(double now)
        {
            if (double.IsNaN(armed))
                return 2;
            now = Math.Min(now, scopeStopped);
            int ab = (scopeTrigger & 2) >> 1;
            bool rising = (scopeTrigger & 1) != 0;
            double t = double.IsNaN(lastSample) ? armed + scopeBefore * scopeInterval : lastSample + scopeInterval;
            for (; double.IsNaN(triggered) && t <= now; t += scopeInterval)
            {
                int count = Count(Input(ab, ranges[ab], t * 50 % 1), FullScale(ranges[ab]));
                if ((scopeTrigger & 0x18) == 0 || (!double.IsNaN(lastSample)
                    && (rising ? lastCount < scopeLevel && count >= scopeLevel : lastCount > scopeLevel && count <= scopeLevel)))
                    triggered = t;
                lastCount = count;
                lastSample = t;
            }
            if (double.IsNaN(triggered))
                return now < scopeStopped ? 1 : 2;
            return now < triggered + scopeAfter * scopeInterval ? 0 : 2;
        }

        /// <summary>Whether sample k (the first of them scopeBefore samples before the trigger) is taken by now.</summary>
        bool Recorded(int k, double now)
        {
            return !double.IsNaN(triggered) && k >= 0 && k < scopeBefore + scopeAfter
                && SampleTime(k) <= Math.Min(now, scopeStopped);
        }

        double SampleTime(int k) { return triggered + (k - scopeBefore) * scopeInterval; }

        /// <summary>A sample as a 13 bit value, the full form of the packed stream.</summary>
        void AddSample(List<byte> answer, int ab, int range, int k)
        {
            int count = Count(Input(ab, range, SampleTime(k) * 50 % 1), FullScale(range));
            answer.Add((byte)((count >> 8) & 0x1F));
            answer.Add((byte)count);
        }

        /// <summary>The counting modes send a gate time, the recording modes a count and edges.</summary>
        void ResetTimer(int ab, int mode, int limit, int eEdge, int fEdge, int gate, double now)
        {
            Timer t = timers[ab] = new Timer { Mode = mode & 0x7F };
            if (Counting(t.Mode))
                t.Gate = gate / 100.0;
            else if (t.Mode != 7) // the coincidence MCA sends settings of its own
            {
                t.Limit = limit;
                t.EEdge = eEdge;
                t.FEdge = fEdge;
            }
            if ((mode & 0x80) != 0) // run at once
                t.Started = now;
        }

        /// <summary>Counter, MCA and coincidence count within a gate time.</summary>
        static bool Counting(int mode) { return mode == 1 || mode == 6 || mode == 12; }

        /// <summary>Until when a timer has counted: now, its stop or the end of its gate.</summary>
        static double TimerEnd(Timer t, double now)
        {
            double end = Math.Min(now, t.Stopped);
            return t.Gate > 0 ? Math.Min(end, t.Started + t.Gate) : end;
        }

        /// <summary>Run (0) while counting, Waiting (8) before its start, else Stopped (3).</summary>
        int TimerStatus(int ab, double now)
        {
            Timer t = timers[ab];
            if (double.IsNaN(t.Started))
                return 8;
            bool full = t.Limit > 0 && Events(ab, 0, now).Count >= t.Limit;
            return TimerEnd(t, now) < now || full ? 3 : 0;
        }

        /// <summary>
        /// The edges of input E or F of an input's timer since its start, with their times, that its
        /// edge setting asks for (counters count the rising ones), at most its count.
        /// </summary>
        List<KeyValuePair<int, double>> Events(int ab, int ef, double now)
        {
            Timer t = timers[ab];
            var events = new List<KeyValuePair<int, double>>();
            if (double.IsNaN(t.Started))
                return events;
            int edges = Counting(t.Mode) ? 1 : (ef & 1) == 0 ? t.EEdge : t.FEdge;
            double end = TimerEnd(t, now);
            foreach (var e in t.Mode == 10 ? LinEdges(ab, t.Started, end) : Crossings(ab, t.Started, end))
                if ((edges & e.Key) != 0 && e.Value >= t.Started && e.Value <= end)
                    events.Add(e);
            events.Sort((a, b) => a.Value.CompareTo(b.Value));
            return t.Limit > 0 ? events.Take(t.Limit).ToList() : events;
        }

        /// <summary>The zero crossings of an input's voltage, rising (1) and falling (2), around a time span.</summary>
        IEnumerable<KeyValuePair<int, double>> Crossings(int ab, double from, double to)
        {
            Signal s = Voltage[ab];
            if (Math.Abs(s.Offset) >= Math.Abs(s.Amplitude))
                yield break;
            // phase of the rising crossing within a period; the falling one lies opposite
            double rise = Math.Asin(-s.Offset / s.Amplitude) / (2 * Math.PI);
            if (s.Amplitude < 0)
                rise = 0.5 - rise;
            for (long k = (long)Math.Floor(from * 50) - 1; k <= to * 50; k++)
            {
                yield return new KeyValuePair<int, double>(1, (k + rise) / 50);
                yield return new KeyValuePair<int, double>(2, (k + 0.5 - rise) / 50);
            }
        }

        /// <summary>
        /// The edges of the LIN frames on an input's bus, one frame each 10 ms from the given time on
        /// and over again, at 19200 baud: a break of 13 dominant bits and a recessive one, then the
        /// bytes 55, the id and the data, each a dominant start bit, its bits from the lowest (a 0
        /// dominant) and a recessive stop bit. Dominant begins on a falling edge (2).
        /// </summary>
        IEnumerable<KeyValuePair<int, double>> LinEdges(int ab, double from, double to)
        {
            Frame[] frames = Bus[ab];
            for (int slot = 0; frames.Length > 0 && from + slot * 0.01 <= to; slot++)
            {
                Frame f = frames[slot % frames.Length];
                var dominant = Enumerable.Repeat(true, 13).Concat(new[] { false }).ToList();
                foreach (byte b in new[] { (byte)0x55, (byte)f.Id }.Concat(f.Data))
                {
                    dominant.Add(true);
                    for (int k = 0; k < 8; k++)
                        dominant.Add((b >> k & 1) == 0);
                    dominant.Add(false);
                }
                for (int k = 0; k < dominant.Count; k++)
                    if (dominant[k] != (k > 0 && dominant[k - 1]))
                        yield return new KeyValuePair<int, double>(dominant[k] ? 2 : 1, from + slot * 0.01 + k / 19200.0);
            }
        }

        /// <summary>
        /// The MCA's spectrum: each kind of pulse in the channel of its height's count in the input's
        /// range, as often as it arrived while the timer ran.
        /// </summary>
        Dictionary<int, int> Spectrum(int ab, double now)
        {
            Timer t = timers[ab];
            var spectrum = new Dictionary<int, int>();
            double time = double.IsNaN(t.Started) ? 0 : TimerEnd(t, now) - t.Started;
            foreach (Pulse pulse in Pulses[ab])
            {
                int channel = Count(pulse.Height / Gain, FullScale(ranges[ab])), n;
                spectrum.TryGetValue(channel, out n);
                spectrum[channel] = n + (int)(pulse.Rate * time);
            }
            return spectrum;
        }

        /// <summary>The lowest bits of a value, the highest first.</summary>
        static void AddBits(List<bool> bits, int value, int count)
        {
            for (int k = count - 1; k >= 0; k--)
                bits.Add((value >> k & 1) != 0);
        }

        /// <summary>An edge record: the edge less one, then its time in ticks of the given rate.</summary>
        static void AddEvent(List<byte> answer, KeyValuePair<int, double> e, double rate)
        {
            answer.Add((byte)(e.Key - 1));
            Add(answer, (long)Math.Round(e.Value * rate), 4);
        }
    }
}
