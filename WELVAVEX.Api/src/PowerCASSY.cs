/*
 * Driver for a Power-CASSY device. It exposes one output, draws its panel and talks to the
 * hardware through CASSYBuffer commands, throwing CASSYException when a send fails. Two DA
 * channels, picked by the low bit of xy, use value commands 48/64 and limit commands 49/65, with
 * limits cached in digits. Function generator commands 50 to 54 set up a built-in waveform, upload
 * a user waveform, start, stop, and read the counter and status. FunctionGeneratorInitStatus
 * collects flags as setup commands succeed and is cleared when an Invalid waveform is sent.
 */
using System.ComponentModel;

namespace WELVAVEX.Api
{
    public class PowerCASSY : OscTimerCASSY, IOscilloscope, IFunctionGenerator, IDemoCounter, ISerialNumber, IFirmware
    {
        /// <summary>
        /// Returns the cached array itself, so writes through this property change the cache that
        /// SetLimits compares against.
        /// </summary>
        internal int[] MinLimits
        {
            get {
                return minLimits;
            }
        }

        internal int[] MaxLimits
        {
            get {
                return maxLimits;
            }
        }

        private bool powerGood;

        private FunctionGeneratorInitStates functionGeneratorInitStatus;
        private FunctionGeneratorStates functionGeneratorStatus;

        /// <summary>
        /// Lower limits of the DA converters in digits.
        /// </summary>
        private int[] minLimits;

        /// <summary>
        /// Upper limits of the DA converters in digits.
        /// </summary>
        private int[] maxLimits;

        [Browsable(false)]
        public override string Text
        {
            get {
                return Properties.Resources.DevicePowerCASSY;
            }
        }

        [Browsable(false)]
        public override CASSYTypes CASSYClassType
        {
            get {
                return CASSYTypes.Power;
            }
        }

        [Browsable(false)]
        public override bool IsCascadeable
        {
            get {
                return true;
            }
        }

        [Browsable(false)]
        public override double MinIntervalTime
        {
            get {
                return .00001;
            }
        }

        [Browsable(false)]
        public override int MaxOscilloscopeCount
        {
            get {
                return 16001;
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public FunctionGeneratorInitStates FunctionGeneratorInitStatus
        {
            get {
                return functionGeneratorInitStatus;
            }
            set {
                functionGeneratorInitStatus = value;
            }
        }

        [Browsable(false)]
        public FunctionGeneratorStates FunctionGeneratorStatus
        {
            get {
                return functionGeneratorStatus;
            }
        }

        /// <summary>
        /// Each read sends command 54 to the device and, as a side effect, refreshes
        /// FunctionGeneratorStatus.
        /// </summary>
        [Browsable(false)]
        public int FunctionGeneratorCounter
        {
            get {
                return GetFunctionGeneratorCounter();
            }
        }

        [Browsable(false)]
        public override bool PowerGood
        {
            get {
                return powerGood;
            }
        }

        public PowerCASSY()
            : this(null, null)
        {
        }

        public PowerCASSY(CASSY leftCASSY)
            : this(null, leftCASSY)
        {
        }

        public PowerCASSY(System.ComponentModel.IContainer container)
            : this(container, null)
        {
        }

        protected PowerCASSY(System.ComponentModel.IContainer container, CASSY leftCASSY)
            : base(container, Pids.CASSY, leftCASSY, 1)
        {
            functionGeneratorStatus = FunctionGeneratorStates.Stopped;

            // Both DA channels start at the full 12-bit range.
            minLimits = new int[2];
            maxLimits = new int[2];
            minLimits[0] = -2048;
            minLimits[1] = -2048;
            maxLimits[0] = 2047;
            maxLimits[1] = 2047;
        }

        protected override void InitializeNewHardware()
        {
            base.InitializeNewHardware();

            // The watchdog is switched on and the oscilloscope stopped before the limits and
            // function generator are set up.
            SetWatchdog(Watchdog.On);
            StopOscilloscope(false);
            // The new device does not hold the limits yet: a cached minimum that differs has them
            // sent.
            int min = MinLimits[0];
            // ~min never equals min, so the comparison in SetLimits fails and channel 0's cached
            // limits are sent. The finally restores the cache even if the send throws. Example:
            // min -2048 becomes 2047 for the comparison.
            MinLimits[0] = ~min;
            try {
                SetLimits(0, min, MaxLimits[0]);
            } finally {
                MinLimits[0] = min;
            }
            // An Invalid waveform resets FunctionGeneratorInitStatus to None once the send
            // succeeds.
            InitFunctionGenerator(Waveforms.Invalid, 0, 0, 0, 0);
        }

        internal override void InsertAllCASSYIO(IOs.CASSYIOs cassyios, CASSY indexCASSY)
        {
            // Only one output, index 0, is inserted for this device.
            cassyios.Insert(indexCASSY, IOs.CASSYIO.Create(this, 0));
        }

        internal override void DrawGraphic(CASSYGraphics g, IOs.CASSYIOs cassyios)
        {
            g.DrawBackground();
            g.DrawBackgroundRectangle(g.PowerOutput);
            g.DrawBackgroundRectangle(g.RelaySource);

            IOs.CASSYIO output = cassyios[this, 0];
            if (output != null) {
                output.DrawGraphic(g, g.PowerOutput);
            }

            // PowerGood-LED
            g.DrawPowerSocketLed(PowerGood);

            g.DrawBaseLine("524 011");
            if (!Valid) {
                g.DrawInvalid(g.FullRect);
            }
        }

        public override int GetSensorBox(int ab)
        {
            bool powerGood = true;
            // Command 16 returns two bytes, and a second byte of 0xFF means power is not good. If
            // the send fails, power is taken as good.
            using (CASSYBuffer buffer = new CASSYBuffer(this, 16, 2)) {
                if (buffer.Send()) {
                    powerGood = (buffer.GetByte(1) != 0xFF);
                }
            }
            // Only a change raises OnConfigChanged; the method returns 0 in every case.
            if (powerGood != this.powerGood) {
                this.powerGood = powerGood;
                OnConfigChanged();
            }

            return 0;
        }

        protected virtual int GetDac(int xy, CASSYRanges range)
        {
            return GetAdc(xy, range);
        }

        public void SetDac(int xy, CASSYRanges range, int value)
        {
            // The command is 48 for even xy and 64 for odd xy, and the error index is 2 or 3. Only
            // xy 0 marks the function generator as initialized.
            using (CASSYBuffer f = new CASSYBuffer(this, 48 + 16 * (xy & 1), 1)) {
                f.AddByte((int)range);
                f.AddInt16(value);
                if (!f.Send())
                    throw new CASSYException(Properties.Resources.InvalidOutput, (xy & 1) + 2);
                if (xy == 0)
                    FunctionGeneratorInitStatus |= FunctionGeneratorInitStates.Init;
            }
        }

        public double GetOutput(int xy, CASSYRanges range)
        {
            // GetDac by default reads back the ADC for the same xy and range, and the digits are
            // then converted to a value.
            return CASSY.ADToVA(GetDac(xy, range), range);
        }

        public void SetOutput(int xy, CASSYRanges range, double value)
        {
            SetDac(xy, range, CASSY.VAToDA(value, range));
        }

        public double GetMinLimit(int xy, CASSYRanges range)
        {
            // Reads the cached limits without device traffic. xy indexes the arrays directly, so
            // it must be 0 or 1.
            return CASSY.ADToVA(minLimits[xy], range);
        }

        public double GetMaxLimit(int xy, CASSYRanges range)
        {
            return CASSY.ADToVA(maxLimits[xy], range);
        }

        public void SetLimits(int xy, CASSYRanges range, double min, double max)
        {
            SetLimits(xy, CASSY.VAToDA(min, range), CASSY.VAToDA(max, range));
        }

        /// <summary>
        /// Cached limits are compared first, so unchanged limits cause no device traffic. The cache
        /// is updated once the device has taken them, so a send that throws is tried again by the
        /// next call. Command 49 or 65 selects the channel.
        /// </summary>
        protected void SetLimits(int xy, int min, int max)
        {
            // The cache is indexed by xy itself, while the command only uses its low bit.
            if (min != MinLimits[xy] || max != MaxLimits[xy]) {
                using (CASSYBuffer f = new CASSYBuffer(this, 49 + 16 * (xy & 1), 1)) {
                    f.AddInt16(min);
                    f.AddInt16(max);
                    if (!f.Send())
                        throw new CASSYException(Properties.Resources.InvalidOutput, (xy & 1) + 2);
                }

                MinLimits[xy] = min;
                MaxLimits[xy] = max;
            }
        }

        public void InitFunctionGenerator(Waveforms waveform, double frequency, int amplitude, int offset, int ratio)
        {
            using (CASSYBuffer f = new CASSYBuffer(this, 50, 1)) {
                // Frequencies below 0.01 Hz are sent as DC unless Invalid was requested. The
                // frequency goes out in thousandths: 50 Hz is sent as 50000.
                if ((frequency < 0.01) && (waveform != Waveforms.Invalid))
                    waveform = Waveforms.DC;
                f.AddByte((int)waveform);
                f.AddInt32((int)System.Math.Round(1000 * frequency));
                f.AddInt16(amplitude);
                f.AddInt16(offset);
                f.AddByte(ratio);
                if (!f.Send(1000))
                    throw new CASSYException(Properties.Resources.FunctionGeneratorError);
                if (waveform == Waveforms.Invalid)
                    FunctionGeneratorInitStatus = FunctionGeneratorInitStates.None;
                else
                    FunctionGeneratorInitStatus |= FunctionGeneratorInitStates.Init;
            }
        }

        /// <summary>
        /// Stops the generator, then sends each sample as its difference d from the previous one,
        /// starting from 0. A d outside -64..63 goes out as an absolute 16-bit value. A d inside
        /// -64..63 but outside -4..3 goes out as one byte 0x80|(d&amp;0x7F). Steps inside -4..3 are
        /// paired: the first is held in w and the next is packed with it into one byte marked 0x40.
        /// The stream ends with 0x20.
        /// </summary>
        public int SendWaveformArray(short[] waveArray)
        {
            StopFunctionGenerator(false);
            int n = 0;
            using (CASSYBuffer f = new CASSYBuffer(this, 51, 3)) {
                int v = 0;
                int w = 0;
                foreach (short desiredValue in waveArray) {
                    int d = desiredValue - v;
                    v = desiredValue;
                    // For a d outside -64..63, the sample is sent absolute, masked to its low 13
                    // bits.
                    if ((d & (~63)) != 0 && (d & (~63)) != (-64))
                    // no RLL
                    {
                        // A held small step is flushed on its own before any other coding, and it
                        // is already coded as a single-step byte.
                        if (w != 0) {
                            f.AddByte(w);
                        }
                        w = 0;
                        f.AddInt16(v & 8191);
                    } else if (CASSYClassType == CASSYTypes.Profi || ((d & (~3)) != 0 && (d & (~3)) != (-4)))
                    // no level RLL
                    {
                        if (w != 0) {
                            f.AddByte(w);
                        }
                        w = 0;
                        f.AddByte((d & 0x7F) | 0x80);
                    } else {
                        if (w != 0) {
                            // Example: samples 0, 2, 3 give d = 0, 2, 1. The first d is held as
                            // 0x80, the second is paired into 0x42, and the third is held as 0x81
                            // and flushed after the loop, before 0x20.
                            f.AddByte(((w & 0x07) << 3) | (d & 0x07) | 0x40);
                            w = 0;
                        } else
                            w = (d & 0x7F) | 0x80;
                    }
                }
                if (w != 0)
                    f.AddByte(w);
                f.AddByte(0x20); // EoF
                if (!f.Send())
                    throw new CASSYException(Properties.Resources.FunctionGeneratorError);
                FunctionGeneratorInitStatus |= FunctionGeneratorInitStates.UserWaveform;
                // UserWaveform is flagged only after a successful send. The count returned is the
                // 16-bit value at offset 1 of the reply.
                n = f.GetInt16(1);
            }
            return n;
        }

        public void StartFunctionGenerator(bool all)
        {
            using (CASSYBuffer f = new CASSYBuffer(this, 52, 1)) {
                if (!f.Send(all))
                    throw new CASSYException(Properties.Resources.FunctionGeneratorError);
            }
        }

        public void StopFunctionGenerator(bool all)
        {
            using (CASSYBuffer f = new CASSYBuffer(this, 53, 1)) {
                if (!f.Send(all))
                    throw new CASSYException(Properties.Resources.FunctionGeneratorError);
            }
        }

        private int GetFunctionGeneratorCounter()
        {
            using (CASSYBuffer f = new CASSYBuffer(this, 54, 4)) {
                if (!f.Send())
                    throw new CASSYException(Properties.Resources.FunctionGeneratorError);
                // The status byte sits at offset 1 and the counter at offset 2 of the four-byte
                // reply.
                functionGeneratorStatus = (FunctionGeneratorStates)f.GetByte(1);
                return f.GetInt16(2);
            }
        }
    }
}
