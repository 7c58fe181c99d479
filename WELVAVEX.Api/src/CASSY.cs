using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using WELVAVEX.Api.IOs;
using WELVAVEX.Components;
using static WELVAVEX.Api.Properties;

namespace WELVAVEX.Api
{
    /// <summary>
    /// Base of all CASSY devices: identification, mean time, inputs and sensor boxes. A plain
    /// instance serves as a probe that reads the type of the device behind a node.
    /// </summary>
    public class CASSY : UsbSerial, IShowInvalidMark
    {

        #region Fields

        /// <summary>
        /// Full scale of each range; a count of 2000 is full scale, e.g. 1000 counts in U10V are 5 V.
        /// </summary>
        private static readonly Dictionary<CASSYRanges, double> fullScales = new Dictionary<CASSYRanges, double>
        {
            { CASSYRanges.U250V, 250 }, { CASSYRanges.U100V, 100 }, { CASSYRanges.U30V, 30 }, { CASSYRanges.U10V, 10 },
            { CASSYRanges.U3V, 3 }, { CASSYRanges.U10VB, 10 }, { CASSYRanges.U3VB, 3 }, { CASSYRanges.U1V, 1 },
            { CASSYRanges.U0V3, 0.3 }, { CASSYRanges.U0V1, 0.1 },
            { CASSYRanges.I3A, 3 }, { CASSYRanges.I1A, 1 }, { CASSYRanges.I0A3, 0.3 }, { CASSYRanges.I0A1, 0.1 }, { CASSYRanges.I0A03, 0.03 },
            { CASSYRanges.MiniDin3V3, 3.3 }, { CASSYRanges.MiniDin3V3Scl0, 1 }, { CASSYRanges.MiniDin3V3Pca9536, 0.33 },
            { CASSYRanges.MiniDin1V65Pca9536SD1Offset, 2.5 }, { CASSYRanges.MiniDin1V65Pca9536SD3Offset, 1 },
            { CASSYRanges.Box3V, 3 }, { CASSYRanges.Box2V5, 2.5 }, { CASSYRanges.Box1V, 1 }, { CASSYRanges.Box0V3, 0.3 },
            { CASSYRanges.Box0V1, 0.1 }, { CASSYRanges.Box0V03, 0.03 }, { CASSYRanges.Box0V01, 0.01 }, { CASSYRanges.Box0V003, 0.003 },
            { CASSYRanges.TypeK1V, 1 }, { CASSYRanges.TypeK0V1, 0.1 },
        };

        private readonly int index;
        private readonly CASSY firstCASSY;
        private readonly Mutex mutex;
        private bool valid;
        private FirmwareStates firmwareStatus = FirmwareStates.Ok;
        private int hardwareVersion;
        private double meanTime = 0.1;
        private readonly int[] sensorBoxCodes = { -1, -1 };
        private readonly int[] sensorBoxes = new int[2];

        #endregion Fields

        #region Properties

        [Browsable(false)]
        public virtual string Text { get { return Resources.DeviceUnknown; } }

        /// <summary>
        /// The type this class drives; a plain CASSY drives no particular type.
        /// </summary>
        [Browsable(false)]
        public virtual CASSYTypes CASSYClassType { get { return CASSYTypes.Unknown; } }

        /// <summary>
        /// The type read from the device.
        /// </summary>
        [Browsable(false)]
        public CASSYTypes CASSYType { get { return CheckHardware(); } }

        [Browsable(false)]
        public int HardwareVersion { get { return hardwareVersion; } }

        [Browsable(false)]
        public int FirmwareVersion { get { return GetVersion(2, Resources.TransmissionError); } }

        [Browsable(false)]
        public int RomVersion { get { return GetVersion(3, Resources.ErrorReadingROMVersion); } }

        [Browsable(false)]
        public FirmwareStates FirmwareStatus { get { return firmwareStatus; } set { firmwareStatus = value; } }

        /// <summary>
        /// Open and identified as the type of its class, as of the last identification.
        /// </summary>
        [Browsable(false)]
        public bool Valid { get { return valid; } }

        [Browsable(false)]
        public bool ShowInvalidMark { get { return !Valid || FirmwareStatus != FirmwareStates.Ok; } }

        [Browsable(false)]
        public bool I2CSensorBoxes { get; set; }

        [Browsable(false)]
        public int SerialNumber
        {
            get { return GetInt32(4, Resources.ErrorReadingSerialNumber); }
            set { SetInt32(8, value, Resources.ErrorWritingSerialNumber); }
        }

        [Browsable(false)]
        public int DemoCounter { get { return GetInt32(9, Resources.DemoCounterError); } }

        [Browsable(false)]
        public int IncrementedDemoCounter { get { return GetInt32(12, Resources.DemoCounterError); } }

        /// <summary>
        /// Position in a cascade of devices, 1 for the first or only one.
        /// </summary>
        [Browsable(false)]
        public int Index { get { return index; } }

        [Browsable(false)]
        public CASSY FirstCASSY { get { return firstCASSY; } }

        /// <summary>
        /// Serialises all packets on the link of a cascade.
        /// </summary>
        internal Mutex Mutex { get { return mutex; } }

        [Browsable(false)]
        public CASSYs CASSYs { get; internal set; }

        [Browsable(false)]
        public bool OverRange { get; internal set; }

        [Browsable(false)]
        public bool UnderRange { get; internal set; }

        [Browsable(false)]
        public bool ButtonPressed { get; internal set; }

        [Browsable(false)]
        public virtual bool IsCascadeable { get { return false; } }

        [Browsable(false)]
        public virtual double MinIntervalTime { get { return 1E-4; } }

        [Browsable(false)]
        public virtual int MaxOscilloscopeCount { get { return 16001; } }

        [Browsable(false)]
        public virtual int MaxPretriggerCount { get { return 0; } }

        [Browsable(false)]
        public virtual bool VariableMeanTime { get { return false; } }

        [Browsable(false)]
        public virtual bool PowerGood { get { return true; } }

        /// <summary>
        /// Averaging time of the statistics in seconds; setting it sends it to the device.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public double MeanTime { get { return meanTime; } set { SetMeanTime(value); } }

        /// <summary>
        /// The device sends the mean of the counts times this factor.
        /// </summary>
        internal virtual double MeanFactor { get { return 1.0; } }

        /// <summary>
        /// The device sends the mean square of the counts times this factor.
        /// </summary>
        internal virtual double RmsFactor { get { return 1.0; } }

        protected virtual int ReservedUserDataStart { get { return 0; } }

        #endregion Properties

        #region Events

        public event EventHandler ConfigChanged;

        #endregion Events

        #region Con- & Destructors

        public CASSY(Pids pid)
            : this(null, pid, null, 1)
        { }

        /// <summary>
        /// A device right of leftCASSY shares its link, its mutex and its group.
        /// </summary>
        protected CASSY(IContainer container, Pids pid, CASSY leftCASSY, int indexOffset)
            : base(container)
        {
            Pid = pid;
            index = (leftCASSY == null ? 0 : leftCASSY.Index) + indexOffset;
            firstCASSY = leftCASSY == null ? this : leftCASSY.FirstCASSY;
            mutex = leftCASSY == null ? new Mutex() : leftCASSY.Mutex;
            if (leftCASSY != null)
            {
                node = leftCASSY.node;
                CASSYs = leftCASSY.CASSYs;
            }
        }

        /// <summary>
        /// Leaves the node open: a probe hands it on to the typed device.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && FirstCASSY == this)
                mutex.Dispose();
            base.Dispose(disposing);
        }

        #endregion Con- & Destructors

        #region Methods

        #region Protected

        /// <summary>
        /// Called each time the device becomes valid; subclasses bring the device to their state.
        /// </summary>
        protected virtual void InitializeNewHardware()
        {
        }

        protected internal void OnConfigChanged()
        {
            EventHandler handler = ConfigChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        protected void SetWatchdog(Watchdog value)
        {
            using (CASSYBuffer buffer = new CASSYBuffer(this, 13, 0))
            {
                buffer.AddByte((int)value);
                if (!buffer.Send())
                    throw new CASSYException(Resources.TransmissionError);
            }
        }

        /// <summary>
        /// Raw signed counts of input ab in the range, -2048..2047.
        /// </summary>
        protected int GetAdc(int ab, CASSYRanges range)
        {
            using (CASSYBuffer buffer = new CASSYBuffer(this, 18 + (ab & 1), 3))
            {
                buffer.AddByte((int)range);
                if (!buffer.Send())
                    throw new CASSYException(Resources.InputNotReady);
                return buffer.GetInt16(1);
            }
        }

        /// <summary>
        /// Turns the box code the device reports into the box id and keeps it: 0 is no box, 0xFF a
        /// failure, any other code a box whose id is word 0x400 of its memory.
        /// </summary>
        protected int SetSensorBox(int ab, int sensorBox)
        {
            if (sensorBox == 0xFF)
                throw new CASSYException(Resources.InvalidInput);
            ab &= 1;
            if (sensorBox != sensorBoxCodes[ab])
            {
                sensorBoxes[ab] = sensorBox == 0 ? 0 : GetI2CData(ab, 0x400);
                sensorBoxCodes[ab] = sensorBox;
            }
            return sensorBoxes[ab];
        }

        #endregion Protected

        #region Internal

        /// <summary>
        /// Reads type and hardware version; a device that does not answer is Unknown.
        /// </summary>
        internal virtual CASSYTypes GetCASSYType()
        {
            using (CASSYBuffer buffer = new CASSYBuffer(this, 1, 3))
            {
                if (!buffer.Send())
                    return CASSYTypes.Unknown;
                hardwareVersion = buffer.GetByte(2);
                return (CASSYTypes)buffer.GetByte(1);
            }
        }

        internal virtual void InsertAllCASSYIO(CASSYIOs cassyios, CASSY indexCASSY)
        {
        }

        internal virtual void DrawGraphic(CASSYGraphics g, CASSYIOs cassyios)
        {
            DrawGraphic(g);
        }

        internal virtual void DrawGraphic(CASSYGraphics g)
        {
            g.DrawUnknownDevice(Connection == Connection.Bluetooth);
        }

        /// <summary>
        /// The next GetSensorBox reads the box id again.
        /// </summary>
        internal void InvalidateSensorBoxes()
        {
            sensorBoxCodes[0] = sensorBoxCodes[1] = -1;
        }

        internal bool IsI2CSensorBox(int ab)
        {
            return sensorBoxCodes[ab & 1] > 0;
        }

        /// <summary>
        /// One word of the memory of the sensor box on input ab.
        /// </summary>
        internal int GetI2CData(int ab, int address)
        {
            using (CASSYBuffer buffer = new CASSYBuffer(this, 80 + (ab & 1), 5))
            {
                buffer.AddInt16(address);
                if (!buffer.Send())
                    throw new CASSYException(Resources.ErrorReadingValue);
                return buffer.GetInt32(1);
            }
        }

        internal void SetI2CData(int ab, int address, int value)
        {
            using (CASSYBuffer buffer = new CASSYBuffer(this, 82 + (ab & 1), 1))
            {
                buffer.AddInt16(address);
                buffer.AddInt32(value);
                if (!buffer.Send())
                    throw new CASSYException(Resources.TransmissionError);
            }
        }

        /// <summary>
        /// Writes a value to the converter or expander of the sensor box on input ab.
        /// </summary>
        internal void SendSerialSensorData(int ab, SerialMode mode, int data)
        {
            using (CASSYBuffer buffer = new CASSYBuffer(this, 84 + (ab & 1), 1))
            {
                buffer.AddByte((int)mode);
                buffer.AddInt32(data);
                if (!buffer.Send())
                    throw new CASSYException(Resources.TransmissionError);
            }
        }

        /// <summary>
        /// False when the device holds no value of this type for input ab.
        /// </summary>
        internal bool GetCalibrationValue(int ab, CalibrationType type, out double value)
        {
            using (CASSYBuffer buffer = new CASSYBuffer(this, 86 + (ab & 1), 6))
            {
                buffer.AddByte((int)type);
                if (!buffer.Send())
                    throw new CASSYException(Resources.ErrorReadingValue);
                value = BitConverter.Int32BitsToSingle(buffer.GetInt32(2));
                return buffer.GetByte(1) != 0;
            }
        }

        internal void SetCalibrationFaktor(int ab, CalibrationType type, double value)
        {
            SetCalibrationValue(ab, type, value);
        }

        internal void SetCalibrationOffset(int ab, CalibrationType type, double value)
        {
            SetCalibrationValue(ab, type, value);
        }

        #endregion Internal

        #region Public

        public virtual void LogOff()
        {
        }

        /// <summary>
        /// The id of the sensor box on input ab: 0 for none. Also checks the device is still the
        /// one identified.
        /// </summary>
        public virtual int GetSensorBox(int ab)
        {
            CheckHardware();
            int sensorBox = 0xFF;
            using (CASSYBuffer buffer = new CASSYBuffer(this, 16 + (ab & 1), 2))
            {
                if (buffer.Send())
                    sensorBox = buffer.GetByte(1);
            }
            return SetSensorBox(ab, sensorBox);
        }

        /// <summary>
        /// One value of input ab in volts or amperes.
        /// </summary>
        public double GetInput(int ab, CASSYRanges range)
        {
            return ADToVA(GetAdc(ab, range), range);
        }

        /// <summary>
        /// Statistics of input ab over the last mean time; the query starts the next window.
        /// </summary>
        public MinMaxMean GetMinMaxMeanInput(int ab, CASSYRanges range)
        {
            using (CASSYBuffer buffer = new CASSYBuffer(this, 22 + (ab & 1), 11))
            {
                buffer.AddByte((int)range);
                if (!buffer.Send())
                    throw new CASSYException(Resources.InputNotReady);
                double scale = FullScale(range) / 2000.0;
                return new MinMaxMean(buffer.GetInt16(1) * scale, buffer.GetInt16(3) * scale,
                    buffer.GetInt16(5) / MeanFactor * scale, Math.Sqrt(buffer.GetInt32(7) / RmsFactor) * scale);
            }
        }

        public static double ADToVA(int ad, CASSYRanges range)
        {
            return ad * FullScale(range) / 2000.0;
        }

        public static int VAToDA(double va, CASSYRanges range)
        {
            return (int)Math.Round(va * 2000.0 / FullScale(range));
        }

        #endregion Public

        #region Private

        /// <summary>
        /// Box ranges carry wire and probe bits that do not change the scale. A range without a
        /// scale of its own counts 2000 to 1.
        /// </summary>
        private static double FullScale(CASSYRanges range)
        {
            if (((int)range & 0x400) != 0)
                range &= ~(CASSYRanges.SD210 | CASSYRanges.Pot0 | CASSYRanges.Pot1);
            double fullScale;
            return fullScales.TryGetValue(range, out fullScale) ? fullScale : 1.0;
        }

        /// <summary>
        /// Identifies the device; the first time it is found as the type of its class it becomes
        /// valid and is initialized.
        /// </summary>
        private CASSYTypes CheckHardware()
        {
            CASSYTypes type = GetCASSYType();
            bool isValid = IsOpen && type != CASSYTypes.Unknown && type != CASSYTypes.None
                && (type == CASSYClassType || CASSYClassType == CASSYTypes.Unknown);
            if (valid != isValid)
            {
                valid = isValid;
                if (valid)
                {
                    try
                    {
                        InitializeNewHardware();
                    }
                    catch (CASSYException)
                    {
                        valid = false;
                    }
                }
                OnConfigChanged();
            }
            return type;
        }

        private void SetMeanTime(double value)
        {
            meanTime = value;
            using (CASSYBuffer buffer = new CASSYBuffer(this, 47, 1))
            {
                buffer.AddInt16((int)Math.Round(1000.0 * value));
                if (!buffer.Send())
                    throw new CASSYException(Resources.InvalidInput);
            }
        }

        private void SetCalibrationValue(int ab, CalibrationType type, double value)
        {
            using (CASSYBuffer buffer = new CASSYBuffer(this, 88 + (ab & 1), 1))
            {
                buffer.AddByte((int)type);
                buffer.AddInt32(BitConverter.SingleToInt32Bits((float)value));
                if (!buffer.Send())
                    throw new CASSYException(Resources.TransmissionError);
            }
        }

        /// <summary>
        /// A version as high and low byte, read below command 0x10 so it works before the device is
        /// valid.
        /// </summary>
        private int GetVersion(int command, string error)
        {
            using (CASSYBuffer buffer = new CASSYBuffer(this, command, 3))
            {
                if (!buffer.Send())
                    throw new CASSYException(error);
                return buffer.GetUInt16(1);
            }
        }

        private int GetInt32(int command, string error)
        {
            using (CASSYBuffer buffer = new CASSYBuffer(this, command, 5))
            {
                if (!buffer.Send())
                    throw new CASSYException(error);
                return buffer.GetInt32(1);
            }
        }

        private void SetInt32(int command, int value, string error)
        {
            using (CASSYBuffer buffer = new CASSYBuffer(this, command, 1))
            {
                buffer.AddInt32(value);
                if (!buffer.Send())
                    throw new CASSYException(error);
            }
        }

        #endregion Private

        #endregion Methods

    }
}
