/*
 * Device class for the Mobile CASSY 2 that maps its settings, clock, sensor and Wi-Fi values onto
 * request and reply exchanges through CASSYBuffer. Nearly every property get or set is a live
 * round trip to the hardware with no caching; a failed Send throws CASSYException with a resource
 * message. Settings reads send -1 as the value byte and take the answer from reply byte 1. Writes
 * that must keep other bits first read the current value, so they cost two exchanges. Only the
 * battery percentage is cached: GetCASSYType refreshes it, and Close resets it to 0.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using WELVAVEX.Api.IOs;
namespace WELVAVEX.Api
{
    public class MobileCASSY2 : OscTimerCASSY, IOscilloscope2, IOscilloscope, ITimer2, ITimer, IDataLogger, IPreciseClock, IClock, INiCrNi, ITouch, ILcd, IExpertModes, IWiFi, IBattery, ILogOff, IRateSound, IDemoCounter, ISerialNumber, IFirmware, IDisplay
    {
        [Browsable(false)]
        public override string Text
        {
            get
            {
                return Properties.Resources.DeviceMobileCASSY2;
            }
        }
        [Browsable(false)]
        public override CASSYTypes CASSYClassType
        {
            get
            {
                return CASSYTypes.Mobile2;
            }
        }
        [Browsable(false)]
        public override bool IsCascadeable
        {
            get
            {
                return false;
            }
        }
        [Browsable(false)]
        public override double MinIntervalTime
        {
            get
            {
                return 1E-05;
            }
        }
        [Browsable(false)]
        public override int MaxOscilloscopeCount
        {
            get
            {
                // int.MaxValue leaves the oscilloscope count unlimited.
                return int.MaxValue;
            }
        }
        [Browsable(false)]
        public override int MaxPretriggerCount
        {
            get
            {
                return 50000;
            }
        }
        [Browsable(false)]
        public bool DataLoggerEnabled
        {
            get
            {
                // The data logger is offered only while the device is connected over USB.
                return this.Connection == Connection.Usb;
            }
        }
        [Browsable(false)]
        public bool DataLoggerComplete
        {
            get
            {
                return true;
            }
        }
        [Browsable(false)]
        public string DataPath
        {
            get
            {
                return this.DriveName;
            }
        }
        public DataLogger GetDataLogger(ILineCounter lineCounter)
        {
            // lineCounter is not used; each call returns a new DataLogger.
            return new DataLogger();
        }
        /// <summary>
        /// These settings are hidden from the property grid and from designer code serialization.
        /// Each get and set goes to the device through the private helpers below, so nothing is
        /// stored in this object.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool TouchTones
        {
            get
            {
                return this.GetTouchTones();
            }
            set
            {
                this.SetTouchTones(value);
            }
        }
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public double TouchSensitivity
        {
            get
            {
                return this.GetTouchSensitivity();
            }
            set
            {
                this.SetTouchSensitivity(value);
            }
        }
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public double LcdBrightness
        {
            get
            {
                return this.GetLcdBrightness();
            }
            set
            {
                this.SetLcdBrightness(value);
            }
        }
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ExpertModes ExpertModes
        {
            get
            {
                return this.GetExpertModes();
            }
            set
            {
                this.SetExpertModes(value);
            }
        }
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool ExpertMode
        {
            get
            {
                return this.GetExpertMode();
            }
            set
            {
                this.SetExpertMode(value);
            }
        }
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool ScreenshotMode
        {
            get
            {
                return this.GetScreenshotMode();
            }
            set
            {
                this.SetScreenshotMode(value);
            }
        }
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool DiagramMode
        {
            get
            {
                return this.GetDiagramMode();
            }
            set
            {
                this.SetDiagramMode(value);
            }
        }
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool ClockVisible
        {
            get
            {
                return this.GetClockVisible();
            }
            set
            {
                this.SetClockVisible(value);
            }
        }
        [Browsable(false)]
        public bool WiFiAvailable
        {
            get
            {
                return this.GetWiFiAvailable();
            }
        }
        [Browsable(false)]
        public bool WiFiAssociated
        {
            get
            {
                return this.GetWiFiAssociated();
            }
        }
        [Browsable(false)]
        public bool WiFiConnected
        {
            get
            {
                return this.GetWiFiConnected();
            }
        }
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public WiFiMode WiFiMode
        {
            get
            {
                return this.GetWiFiMode();
            }
            set
            {
                this.SetWiFiMode(value);
            }
        }
        /// <summary>
        /// Each of these read-only values costs one GetInt exchange; the negative number selects
        /// which device value is read.
        /// </summary>
        [Browsable(false)]
        public int WiFiRssi
        {
            get
            {
                return this.GetInt(-24);
            }
        }
        [Browsable(false)]
        public int WiFiVersion
        {
            get
            {
                return this.GetInt(-25);
            }
        }
        [Browsable(false)]
        public int IPAddress
        {
            get
            {
                return this.GetInt(-26);
            }
        }
        [Browsable(false)]
        public long MacAddress
        {
            get
            {
                // The 64-bit value is built from two 32-bit reads; see GetLong.
                return this.GetLong(-27);
            }
        }
        [Browsable(false)]
        public int WiFiSequenceNumber
        {
            get
            {
                return this.GetInt(-29);
            }
        }
        [Browsable(false)]
        public WiFiBatchStatus WiFiBatchStatus
        {
            get
            {
                return (WiFiBatchStatus)this.GetInt(-30);
            }
        }
        [Browsable(false)]
        public int BatteryPercent
        {
            get
            {
                // Returns the cached value without asking the device. The private setter goes
                // through SetBatteryPercent, so changes raise OnConfigChanged.
                return this.batteryPercent;
            }
            private set
            {
                this.SetBatteryPercent(value);
            }
        }
        [Browsable(false)]
        public double NtcTemperature
        {
            get
            {
                return this.GetNtcTemperature();
            }
        }
        [Browsable(false)]
        public double NiCrNiHighTemperature
        {
            get
            {
                // Each thermocouple read costs two exchanges: its own raw value, then
                // NtcTemperature, which is passed into the conversion.
                return this.GetNiCrNiHighTemperature();
            }
        }
        [Browsable(false)]
        public double NiCrNiLowTemperature
        {
            get
            {
                return this.GetNiCrNiLowTemperature();
            }
        }
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public double RtcCalibrationFrequency
        {
            get
            {
                return this.GetRtcCalibrationFrequency();
            }
            set
            {
                this.SetRtcCalibrationFrequency(value);
            }
        }
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public DateTime DateTime
        {
            get
            {
                // GetDateTime and SetDateTime also use offset - 1, so this clock occupies -21 and
                // -22, and the calibration date below occupies -19 and -20.
                return this.GetDateTime(-21);
            }
            set
            {
                this.SetDateTime(-21, value);
            }
        }
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public DateTime CalibrationDateTime
        {
            get
            {
                return this.GetDateTime(-19);
            }
            set
            {
                this.SetDateTime(-19, value);
            }
        }
        protected override int TxdDelay
        {
            get
            {
                return base.TxdDelay;
            }
            set
            {
                // The assigned value is ignored; the base always stores 0.
                base.TxdDelay = 0;
            }
        }
        internal override double MeanFactor
        {
            get
            {
                return 8.0;
            }
        }
        internal override double RmsFactor
        {
            get
            {
                return 125.0;
            }
        }
        public MobileCASSY2() : this(null)
        {
        }
        public MobileCASSY2(IContainer container) : base(container, Pids.MobileCASSY2, null, 1)
        {
        }
        internal override void InsertAllCASSYIO(CASSYIOs cassyios, CASSY indexCASSY)
        {
            cassyios.Insert(indexCASSY, CASSYIO.Create(this, 0));
            cassyios.Insert(indexCASSY, CASSYIO.Create(this, 1));
            cassyios.Insert(indexCASSY, CASSYIO.Create(this, 4, 524005));
        }
        internal override void DrawGraphic(CASSYGraphics g, CASSYIOs cassyios)
        {
            g.DrawMobileCASSY2(this.Valid);
            CASSYIO cassyio = cassyios[this, 0];
            CASSYIO cassyio2 = cassyios[this, 1];
            if (cassyio != null)
            {
                cassyio.DrawGraphic(g, g.MobileInputA);
            }
            if (cassyio2 != null)
            {
                cassyio2.DrawGraphic(g, g.MobileInputB);
            }
        }
        protected override void InitializeNewHardware()
        {
            base.InitializeNewHardware();
            base.StopOscilloscope(false);
            base.ResetTimer(0, TimerModes.Off, false, 0.0, 0, TimerEdges.Off, TimerEdges.Off);
            base.ResetTimer(1, TimerModes.Off, false, 0.0, 0, TimerEdges.Off, TimerEdges.Off);
            // Assigning MeanTime to itself runs its setter again with the current value on the
            // freshly initialized hardware.
            this.MeanTime = this.MeanTime;
        }
        public override void Close()
        {
            // Resetting the battery to 0 after closing raises OnConfigChanged if a non-zero value
            // was cached.
            base.Close();
            this.BatteryPercent = 0;
        }
        internal override CASSYTypes GetCASSYType()
        {
            // The battery is queried only when the device answers as this class type; a failed
            // query or another type caches 0.
            CASSYTypes type = base.GetCASSYType();
            if (type == this.CASSYClassType)
            {
                using (CASSYBuffer buffer = new CASSYBuffer(this, 6, 5))
                {
                    buffer.AddInt16(-17);
                    if (!buffer.Send())
                    {
                        this.BatteryPercent = 0;
                    }
                    else
                    {
                        // The reply's 32-bit value at index 1 is taken as the percentage.
                        this.BatteryPercent = buffer.GetInt32(1);
                        return type;
                    }
                }
            }
            else
            {
                this.BatteryPercent = 0;
            }
            return type;
        }
        private void SetBatteryPercent(int value)
        {
            // OnConfigChanged fires only on a real change, so repeated resets to 0 stay quiet.
            if (this.batteryPercent != value)
            {
                this.batteryPercent = value;
                base.OnConfigChanged();
            }
        }
        public override void LogOff()
        {
            // Sends sub-code 0 with value 0; a failed Send throws instead of returning.
            using (CASSYBuffer buffer = new CASSYBuffer(this, 7, 1))
            {
                buffer.AddByte(0);
                buffer.AddByte(0);
                if (!buffer.Send())
                {
                    throw new CASSYException(Properties.Resources.InvalidLogOff);
                }
            }
        }
        public void SetSourceRateSound(int ab, bool value)
        {
            using (CASSYBuffer buffer = new CASSYBuffer(this, 7, 1))
            {
                // Only the low bit of ab is used, so side A or B picks sub-code 4 or 5, and any
                // other ab folds onto one of them.
                buffer.AddByte(4 + (ab & 1));
                buffer.AddByte(value ? 1 : 0);
                if (!buffer.Send())
                {
                    throw new CASSYException(Properties.Resources.InvalidSource);
                }
            }
        }
        /// <summary>
        /// Sub-code 2 packs the touch tone flag in bit 0 and the sensitivity field in the bits
        /// above it.
        /// </summary>
        private bool GetTouchTones()
        {
            using (CASSYBuffer buffer = new CASSYBuffer(this, 7, 2))
            {
                buffer.AddByte(2);
                buffer.AddByte(-1);
                if (!buffer.Send())
                {
                    throw new CASSYException(Properties.Resources.InvalidTouch);
                }
                return (buffer.GetByte(1) & 1) != 0;
            }
        }
        private void SetTouchTones(bool value)
        {
            // Reads the sensitivity first so it can be written back. For a stored byte of 41,
            // GetTouchSensitivity gives 0.5, and round(20 * 0.5) = 10 yields (30 - 10) << 1 = 40.
            int sensitivity = 30 - (int)Math.Round(20.0 * GetTouchSensitivity()) << 1;
            using (CASSYBuffer buffer = new CASSYBuffer(this, 7, 2))
            {
                buffer.AddByte(2);
                // The tone bit goes with the sensitivity bits as they are.
                buffer.AddByte(sensitivity | (value ? 1 : 0));
                if (!buffer.Send())
                {
                    throw new CASSYException(Properties.Resources.InvalidTouch);
                }
            }
        }
        private double GetTouchSensitivity()
        {
            using (CASSYBuffer buffer = new CASSYBuffer(this, 7, 2))
            {
                buffer.AddByte(2);
                buffer.AddByte(-1);
                if (!buffer.Send())
                {
                    throw new CASSYException(Properties.Resources.InvalidTouch);
                }
                // Bit 0 is dropped by the shift. For byte 41: 41 >> 1 = 20, and (30 - 20) / 20 =
                // 0.5. Over inputs 0 to 1 the field runs from 30 down to 10, so the sent byte
                // stays between 20 and 60.
                return (30 - (buffer.GetByte(1) >> 1)) / 20.0;
            }
        }
        private void SetTouchSensitivity(double value)
        {
            // Out-of-range input is clamped instead of rejected.
            if (value < 0.0)
            {
                value = 0.0;
            }
            if (value > 1.0)
            {
                value = 1.0;
            }
            // The current tone flag is read first and sent back, so changing sensitivity costs two
            // exchanges and keeps the tone setting.
            int tone = GetTouchTones() ? 1 : 0;
            using (CASSYBuffer buffer = new CASSYBuffer(this, 7, 2))
            {
                buffer.AddByte(2);
                // Because of operator precedence the shift applies to the whole difference. For
                // example, 0.5 gives (30 - 10) << 1 = 40, and the tone bit is sent as it is.
                buffer.AddByte(30 - (int)Math.Round(20.0 * value) << 1 | tone);
                if (!buffer.Send())
                {
                    throw new CASSYException(Properties.Resources.InvalidTouch);
                }
            }
        }
        private double GetLcdBrightness()
        {
            using (CASSYBuffer buffer = new CASSYBuffer(this, 7, 2))
            {
                buffer.AddByte(3);
                buffer.AddByte(-1);
                if (!buffer.Send())
                {
                    throw new CASSYException(Properties.Resources.InvalidLcd);
                }
                // The reply byte is a percentage; 38 reads back as 0.38.
                return buffer.GetByte(1) / 100.0;
            }
        }
        private void SetLcdBrightness(double value)
        {
            if (value < 0.0)
            {
                value = 0.0;
            }
            if (value > 1.0)
            {
                value = 1.0;
            }
            using (CASSYBuffer buffer = new CASSYBuffer(this, 7, 2))
            {
                buffer.AddByte(3);
                // Math.Round rounds midpoints to even, so 0.375 sends 38 and 0.365 sends 36.
                buffer.AddByte((int)Math.Round(100.0 * value));
                if (!buffer.Send())
                {
                    throw new CASSYException(Properties.Resources.InvalidLcd);
                }
            }
        }
        private ExpertModes GetExpertModes()
        {
            using (CASSYBuffer buffer = new CASSYBuffer(this, 7, 2))
            {
                buffer.AddByte(6);
                buffer.AddByte(-1);
                if (!buffer.Send())
                {
                    throw new CASSYException(Properties.Resources.InvalidExpertMode);
                }
                // Only the low four bits carry mode flags; higher bits are masked off when reading
                // and when writing.
                return (ExpertModes)(buffer.GetByte(1) & 15);
            }
        }
        private void SetExpertModes(ExpertModes value)
        {
            using (CASSYBuffer buffer = new CASSYBuffer(this, 7, 2))
            {
                buffer.AddByte(6);
                buffer.AddByte((int)value & 15);
                if (!buffer.Send())
                {
                    throw new CASSYException(Properties.Resources.InvalidExpertMode);
                }
            }
        }
        private bool GetExpertMode()
        {
            // The boolean mode properties below each read the whole mask. Their setters read it,
            // change one flag and write it back, so the other flags are kept.
            return (this.ExpertModes & ExpertModes.Expert) != 0;
        }
        private void SetExpertMode(bool value)
        {
            this.ExpertModes = (value ? (this.ExpertModes | ExpertModes.Expert) : (this.ExpertModes & ~ExpertModes.Expert));
        }
        private bool GetScreenshotMode()
        {
            return (this.ExpertModes & ExpertModes.Screenshot) != 0;
        }
        private void SetScreenshotMode(bool value)
        {
            this.ExpertModes = (value ? (this.ExpertModes | ExpertModes.Screenshot) : (this.ExpertModes & ~ExpertModes.Screenshot));
        }
        private bool GetDiagramMode()
        {
            // DiagramMode and ClockVisible are inverted: the device stores disable flags, so true
            // means the flag is clear.
            return (this.ExpertModes & ExpertModes.DiagramDisable) == 0;
        }
        private void SetDiagramMode(bool value)
        {
            this.ExpertModes = (value ? (this.ExpertModes & ~ExpertModes.DiagramDisable) : (this.ExpertModes | ExpertModes.DiagramDisable));
        }
        private bool GetClockVisible()
        {
            return (this.ExpertModes & ExpertModes.ClockDisable) == 0;
        }
        private void SetClockVisible(bool value)
        {
            this.ExpertModes = (value ? (this.ExpertModes & ~ExpertModes.ClockDisable) : (this.ExpertModes | ExpertModes.ClockDisable));
        }
        /// <summary>
        /// Sub-code 7 returns one status byte: bit 0 available, bit 1 associated, bit 2 connected.
        /// Each property makes its own exchange.
        /// </summary>
        private bool GetWiFiAvailable()
        {
            using (CASSYBuffer buffer = new CASSYBuffer(this, 7, 2))
            {
                buffer.AddByte(7);
                buffer.AddByte(-1);
                if (!buffer.Send())
                {
                    throw new CASSYException(Properties.Resources.InvalidWiFiMode);
                }
                return (buffer.GetByte(1) & 1) != 0;
            }
        }
        private bool GetWiFiAssociated()
        {
            using (CASSYBuffer buffer = new CASSYBuffer(this, 7, 2))
            {
                buffer.AddByte(7);
                buffer.AddByte(-1);
                if (!buffer.Send())
                {
                    throw new CASSYException(Properties.Resources.InvalidWiFiMode);
                }
                return (buffer.GetByte(1) & 2) != 0;
            }
        }
        private bool GetWiFiConnected()
        {
            using (CASSYBuffer buffer = new CASSYBuffer(this, 7, 2))
            {
                buffer.AddByte(7);
                buffer.AddByte(-1);
                if (!buffer.Send())
                {
                    throw new CASSYException(Properties.Resources.InvalidWiFiMode);
                }
                return (buffer.GetByte(1) & 4) != 0;
            }
        }
        private WiFiMode GetWiFiMode()
        {
            using (CASSYBuffer buffer = new CASSYBuffer(this, 7, 2))
            {
                buffer.AddByte(8);
                buffer.AddByte(-1);
                if (!buffer.Send())
                {
                    throw new CASSYException(Properties.Resources.InvalidWiFiMode);
                }
                // The mode lives in the low two bits; SetWiFiMode masks with 3 as well.
                return (WiFiMode)(buffer.GetByte(1) & 3);
            }
        }
        private void SetWiFiMode(WiFiMode value)
        {
            using (CASSYBuffer buffer = new CASSYBuffer(this, 7, 2))
            {
                buffer.AddByte(8);
                buffer.AddByte((int)value & 3);
                if (!buffer.Send())
                {
                    throw new CASSYException(Properties.Resources.InvalidWiFiMode);
                }
            }
        }
        /// <summary>
        /// Command 6 with a 16-bit offset returns a 32-bit value at reply index 1; a failed Send
        /// throws ErrorReadingValue.
        /// </summary>
        private int GetInt(int offset)
        {
            using (CASSYBuffer buffer = new CASSYBuffer(this, 6, 5))
            {
                buffer.AddInt16(offset);
                if (!buffer.Send())
                {
                    throw new CASSYException(Properties.Resources.ErrorReadingValue);
                }
                return buffer.GetInt32(1);
            }
        }
        private long GetLong(int offset)
        {
            // The low half is read at offset and the high half at offset - 1. Casting through uint
            // stops sign extension: low -1 and high 1 give 0x1FFFFFFFF = 8589934591.
            return (long)(uint)this.GetInt(offset) | (long)this.GetInt(offset - 1) << 32;
        }
        private double GetRtcCalibrationFrequency()
        {
            using (CASSYBuffer buffer = new CASSYBuffer(this, 6, 5))
            {
                buffer.AddInt16(-18);
                if (!buffer.Send())
                {
                    throw new CASSYException(Properties.Resources.ErrorReadingCalibrationFrequency);
                }
                int i = buffer.GetInt32(1);
                // Bit 15 marks a positive step count stored as 512 minus the count in the low nine
                // bits; otherwise the low nine bits are a negative count. The word 32768 | 412
                // decodes to 100.
                if ((i & 32768) != 0)
                {
                    i = 512 - (i & 511);
                }
                else
                {
                    i = -(i & 511);
                }
                // Each step is 2^-20, so 100 steps give 1 - 100 / 1048576.
                return 1.0 - i / Math.Pow(2.0, 20.0);
            }
        }
        private void SetRtcCalibrationFrequency(double value)
        {
            using (CASSYBuffer buffer = new CASSYBuffer(this, 5, 1))
            {
                // Step counts are clamped to -511 to 512 before encoding.
                int steps = (int)Math.Round((1.0 - value) * Math.Pow(2.0, 20.0));
                steps = Math.Min(512, Math.Max(-511, steps));
                buffer.AddInt16(-18);
                // Subtraction binds tighter than |, so 100 steps send 32768 | 412, and -50 steps
                // send 50. Both decode back to the same count in GetRtcCalibrationFrequency.
                buffer.AddInt32((steps > 0) ? (32768 | 512 - steps) : (-steps));
                // This Send gets an argument of 2000, unlike the other writes.
                if (!buffer.Send(2000))
                {
                    throw new CASSYException(Properties.Resources.ErrorWritingCalibrationFrequency);
                }
            }
        }
        private DateTime GetDateTime(int offset)
        {
            DateTime result;
            try
            {
                int milliseconds;
                using (CASSYBuffer buffer = new CASSYBuffer(this, 6, 5))
                {
                    buffer.AddInt16(offset);
                    if (!buffer.Send())
                    {
                        throw new CASSYException(Properties.Resources.ErrorReadingTime);
                    }
                    // Only the low 27 bits are kept, which drops the daylight saving flag
                    // SetDateTime puts in the top bit. A day has at most 86,400,000 ms, below
                    // 2^27. For example, 45296789 becomes 12:34:56.789.
                    milliseconds = (buffer.GetInt32(1) & 134217727);
                }
                int date;
                using (CASSYBuffer buffer = new CASSYBuffer(this, 6, 5))
                {
                    buffer.AddInt16(offset - 1);
                    if (!buffer.Send())
                    {
                        throw new CASSYException(Properties.Resources.ErrorReadingTime);
                    }
                    date = buffer.GetInt32(1);
                }
                try
                {
                    // The date word is year * 10000 + month * 100 + day, split back by division
                    // and remainder.
                    result = new DateTime(date / 10000, date / 100 % 100, date % 100, milliseconds / 3600000, milliseconds / 60000 % 60, milliseconds / 1000 % 60, milliseconds % 1000);
                }
                catch (ArgumentOutOfRangeException)
                {
                    // Field values that DateTime rejects yield a fixed fallback value instead of
                    // an exception.
                    result = new DateTime(2000, 1, 1);
                }
            }
            catch (CASSYException)
            {
                // If either read throws CASSYException, command 10 is tried; its reply carries
                // hour, minute and second at bytes 1 to 3, day and month at 4 and 5, and a 16-bit
                // year at 6.
                using (CASSYBuffer buffer = new CASSYBuffer(this, 10, 8))
                {
                    if (!buffer.Send())
                    {
                        throw new CASSYException(Properties.Resources.ErrorReadingTime);
                    }
                    try
                    {
                        return new DateTime(buffer.GetInt16(6), buffer.GetByte(5), buffer.GetByte(4), buffer.GetByte(1), buffer.GetByte(2), buffer.GetByte(3));
                    }
                    catch (ArgumentOutOfRangeException)
                    {
                        result = new DateTime(2000, 1, 1);
                    }
                }
            }
            return result;
        }
        private void SetDateTime(int offset, DateTime value)
        {
            try
            {
                // Time is packed as milliseconds since midnight and date as year * 10000 + month *
                // 100 + day.
                int milliseconds = ((value.Hour * 60 + value.Minute) * 60 + value.Second) * 1000 + value.Millisecond;
                int date = (value.Year * 100 + value.Month) * 100 + value.Day;
                using (CASSYBuffer buffer = new CASSYBuffer(this, 5, 1))
                {
                    // The date word at offset - 1 is written before the time word at offset.
                    buffer.AddInt16(offset - 1);
                    buffer.AddInt32(date);
                    if (!buffer.Send())
                    {
                        throw new CASSYException(Properties.Resources.ErrorSettingTime);
                    }
                }
                using (CASSYBuffer buffer = new CASSYBuffer(this, 5, 1))
                {
                    buffer.AddInt16(offset);
                    // During daylight saving time the top bit is set, which makes the sent int
                    // negative; GetDateTime masks it off.
                    buffer.AddInt32(value.IsDaylightSavingTime() ? (milliseconds | int.MinValue) : milliseconds);
                    if (!buffer.Send())
                    {
                        throw new CASSYException(Properties.Resources.ErrorSettingTime);
                    }
                }
            }
            catch (CASSYException)
            {
                // On a CASSYException from either write, the fallback command 11 sends the fields
                // as bytes with a 16-bit year. It runs even if the date write had already
                // succeeded.
                using (CASSYBuffer buffer = new CASSYBuffer(this, 11, 1))
                {
                    buffer.AddByte(value.Hour);
                    buffer.AddByte(value.Minute);
                    buffer.AddByte(value.Second);
                    buffer.AddByte(value.Day);
                    buffer.AddByte(value.Month);
                    buffer.AddInt16(value.Year);
                    if (!buffer.Send())
                    {
                        throw new CASSYException(Properties.Resources.ErrorSettingTime);
                    }
                }
            }
        }
        public void Shift(TimeSpan offset)
        {
            using (CASSYBuffer buffer = new CASSYBuffer(this, 5, 1))
            {
                // The shift is written as a 32-bit value at offset -23.
                buffer.AddInt16(-23);
                // The whole offset is sent in milliseconds.
                buffer.AddInt32((int)offset.TotalMilliseconds);
                if (!buffer.Send())
                {
                    throw new CASSYException(Properties.Resources.ErrorSettingTime);
                }
            }
        }
        private double GetNtcTemperature(int milliDigits)
        {
            // The NTC path clears both range flags and never sets them.
            base.UnderRange = false;
            base.OverRange = false;
            // The reading arrives in milli-digits of a 12-bit converter, so fraction is a part of
            // full scale from 0 to 1. It comes from a 10 kΩ divider: R = 10k * f / (1 - f).
            double fraction = milliDigits / 1000.0 / 4096.0;
            double resistance = 10000.0 * fraction / (1.0 - fraction);
            return CASSYQuantity.Thermistor10K.ToTemperature(resistance);
        }
        private double GetNiCrNiTemperature(double ntcTemperature, int milliDigits, double gain)
        {
            base.UnderRange = false;
            // Raw readings are centred on 2048 digits, and more than 2000 either way sets
            // OverRange. For milliDigits 2148000: digits = 100, voltage = 200 / 4096 * 3.3 /
            // 50.0196, about 3.22 mV after the * 1000.
            double digits = milliDigits / 1000.0 - 2048.0;
            base.OverRange = (digits < -2000.0 || digits > 2000.0);
            double voltage = 2.0 * digits / 4096.0 * 3.3 / gain;
            return CASSYQuantity.Thermoelement.ToTemperature(1000.0 * voltage, ntcTemperature);
        }
        private double GetNtcTemperature()
        {
            int milliDigits;
            using (CASSYBuffer buffer = new CASSYBuffer(this, 6, 5))
            {
                buffer.AddInt16(-14);
                if (!buffer.Send())
                {
                    // The -1 is passed to CASSYException along with the message.
                    throw new CASSYException(Properties.Resources.InvalidInput, -1);
                }
                milliDigits = buffer.GetInt32(1);
            }
            return this.GetNtcTemperature(milliDigits);
        }
        private double GetNiCrNiHighTemperature()
        {
            int milliDigits;
            using (CASSYBuffer buffer = new CASSYBuffer(this, 6, 5))
            {
                buffer.AddInt16(-15);
                if (!buffer.Send())
                {
                    throw new CASSYException(Properties.Resources.InvalidInput, -1);
                }
                milliDigits = buffer.GetInt32(1);
            }
            // The high and low ranges read different raw values and divide by different gains:
            // 50.0196 here, 417.667 for the low range.
            return this.GetNiCrNiTemperature(this.NtcTemperature, milliDigits, 50.0196);
        }
        private double GetNiCrNiLowTemperature()
        {
            int milliDigits;
            using (CASSYBuffer buffer = new CASSYBuffer(this, 6, 5))
            {
                buffer.AddInt16(-16);
                if (!buffer.Send())
                {
                    throw new CASSYException(Properties.Resources.InvalidInput, -1);
                }
                milliDigits = buffer.GetInt32(1);
            }
            return this.GetNiCrNiTemperature(this.NtcTemperature, milliDigits, 417.667);
        }
        public void SetDisplay(int ab, int channel, bool overRange, string display)
        {
            // The low bit of ab picks command 66 or 67.
            using (CASSYBuffer buffer = new CASSYBuffer(this, 66 + (ab & 1), 1))
            {
                // Spaces are removed before UTF-8 encoding.
                byte[] bytes = System.Text.Encoding.UTF8.GetBytes(display.Replace(" ", ""));
                buffer.AddByte(channel);
                buffer.AddByte(overRange ? 1 : 0);
                // Exactly 17 text bytes are always sent: shorter text is padded with zeros, and
                // longer text is cut at byte 17.
                for (int i = 0; i < 17; i++)
                {
                    if (i < bytes.Length)
                    {
                        buffer.AddByte(bytes[i]);
                    }
                    else
                    {
                        buffer.AddByte(0);
                    }
                }
                if (!buffer.Send())
                {
                    throw new CASSYException(Properties.Resources.DisplayNotReady, ab);
                }
            }
        }
        /// <summary>
        /// Cached battery percentage; 0 when closed or unknown.
        /// </summary>
        private int batteryPercent;
    }
}
