/*
 * Extends SensorCASSY for a newer device with four input entries, LED control, log-off and
 * sensor-box queries. It keeps its own source field and clamps it to 0..1 rather than snapping
 * values near the ends. LED scheme and brightness are read from the device on every get rather
 * than cached. LedsVisible, by contrast, is a local flag that InitializeNewHardware derives from
 * the reported scheme and that changes the drawn panel. Several settings share command 7, with the
 * first byte choosing the subcommand.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using WELVAVEX.Api.IOs;
using static WELVAVEX.Api.Properties;

namespace WELVAVEX.Api
{
    public class SensorCASSY2 : SensorCASSY, IOscilloscope2, ILogOff, ILeds
    {

        #region Fields
        /// <summary>
        /// Separate from SensorCASSY's private field; only this class's Source override reads and
        /// writes it.
        /// </summary>
        private double source = 1.0;
        /// <summary>
        /// Stays true until InitializeNewHardware reads the LED scheme from the device.
        /// </summary>
        private bool ledsVisible = true;
        #endregion Fields

        #region Properties

        [Browsable(false)]
        public override string Text { get { return Resources.DeviceSensorCASSY2; } }

        [Browsable(false)]
        public override CASSYTypes CASSYClassType { get { return CASSYTypes.Sensor2; } }

        [Browsable(false)]
        public override bool IsCascadeable { get { return true; } }

        [Browsable(false)]
        public override double MinIntervalTime { get { return 1E-6; } }

        [Browsable(false)]
        public override int MaxOscilloscopeCount { get { return int.MaxValue; } }

        [Browsable(false)]
        public override int MaxPretriggerCount { get { return 50000; } }


        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public bool LedsVisible { get { return ledsVisible; } set { SetLedsVisible(value); } }


        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public LedScheme LedScheme { get { return GetLedScheme(); } set { SetLedScheme(value); } }


        /// <summary>
        /// A 0..1 fraction, sent and read back as a whole percent.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public double LedBrightness { get { return GetLedBrightness(); } set { SetLedBrightness(value); } }


        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override double Source
        {
            get { return source; }
            set { SetSource(value); }
        }


        /// <summary>
        /// Any assigned value is ignored; the base delay is always set to zero.
        /// </summary>
        protected override int TxdDelay
        {
            get
            {
                return base.TxdDelay;
            }
            set
            {
                base.TxdDelay = 0;
            }
        }

        #endregion Properties

        #region Con- & Destructors

        public SensorCASSY2()
            : this(null, null)
        { }

        public SensorCASSY2(CASSY leftCASSY)
            : this(null, leftCASSY)
        { }

        public SensorCASSY2(IContainer container)
            : this(container, null)
        { }

        /// <summary>
        /// Routes Pids.CASSY2 through SensorCASSY's protected constructor.
        /// </summary>
        private SensorCASSY2(IContainer container, CASSY leftCASSY)
            : base(container, Pids.CASSY2, leftCASSY)
        { }

        #endregion Con- & Destructors

        #region Methods

        #region Protected

        /// <summary>
        /// Each input is registered twice, once per value of the boolean flag, and the relay/source
        /// entry comes last.
        /// </summary>
        internal override void InsertAllCASSYIO(CASSYIOs cassyios, CASSY indexCASSY)
        {
            cassyios.Insert(indexCASSY, CASSYIO.Create(this, 0, false));
            cassyios.Insert(indexCASSY, CASSYIO.Create(this, 0, true));
            cassyios.Insert(indexCASSY, CASSYIO.Create(this, 1, false));
            cassyios.Insert(indexCASSY, CASSYIO.Create(this, 1, true));
            cassyios.Insert(indexCASSY, new RelaySource(this));

        }

        internal override void DrawGraphic(CASSYGraphics g, CASSYIOs cassyios)
        {
            g.DrawBackground();
            g.DrawBackgroundRectangle(g.InputA1);
            g.DrawBackgroundRectangle(g.InputA2);
            g.DrawBackgroundRectangle(g.InputB1);
            g.DrawBackgroundRectangle(g.InputB2);
            if (LedsVisible)
            {
                g.DrawBackgroundRectangle(g.RelaySource);
            }
            else
            {

                // Without LEDs the relay area is shrunk and centred. Example: with a width of 110,
                // it loses 10 in width and is shifted right by 5; it loses 220/7 = 31 in height
                // and is shifted down by 15 (integer division).
                Rectangle r = g.RelaySource;
                r.Width = r.Width - g.RelaySource.Width / 11;
                r.Height = r.Height - 2 * g.RelaySource.Width / 7;
                r.Location = r.Location + new Size(g.RelaySource.Width / 11 / 2, 2 * g.RelaySource.Width / 7 / 2);
                g.DrawBackgroundRectangle(r);

                // A second rectangle, a quarter of the relay width wide, is drawn at x = 2 on the
                // same row.
                Rectangle r2 = r;
                r2.Width = g.RelaySource.Width / 4;
                r2.Location = new Point(2, r2.Top);
                g.DrawBackgroundRectangle(r2);

            }

            CASSYIO io2A = cassyios[this, 0, false];
            CASSYIO io1A = cassyios[this, 0, true];
            CASSYIO io2B = cassyios[this, 1, false];
            CASSYIO io1B = cassyios[this, 1, true];
            CASSYIO ioRelay = cassyios[this, 2];

            if (io1A != null && io2A != null)
            {
                // The flag-true entry is drawn over the whole input first. The flag-false entry is
                // made visible only if that drawing returned a rectangle starting right of the
                // input's left edge, and it is then drawn into the first sub-area. A pair is
                // skipped unless both entries are registered.
                io2A.Visible = io1A.DrawGraphic(g, g.InputA).Left > g.InputA.Left;
                io2A.DrawGraphic(g, g.InputA1);
            }
            if (io1B != null && io2B != null)
            {
                io2B.Visible = io1B.DrawGraphic(g, g.InputB).Left > g.InputB.Left;
                io2B.DrawGraphic(g, g.InputB1);
            }
            if (ioRelay != null)
            {
                ioRelay.DrawGraphic(g, g.RelaySource);
            }

            g.DrawBaseLine(LedsVisible ? "524 013" : "524 013 K");
            if (!Valid)
            {
                g.DrawInvalid(g.FullRect);
            }
        }

        protected override void InitializeNewHardware()
        {
            base.InitializeNewHardware();
            // Because Source is virtual, the base's Source = Source has already gone through this
            // class's SetSource. Here the scheme is read from the device, and a Missing scheme
            // switches to the LED-less layout.
            LedsVisible = LedScheme != LedScheme.Missing;
        }

        #endregion Protected

        #region Public
        #region Source

        /// <summary>
        /// Plain clamping to 0..1: 0.03 sends 3, 0.97 sends 97 and 1.4 sends 100.
        /// </summary>
        private void SetSource(double value)
        {
            if (value < 0) value = 0;
            if (value > 1) value = 1;
            source = value;
            using (CASSYBuffer buffer = new CASSYBuffer(this, 44, 1))
            {
                buffer.AddByte((int)Math.Round(100.0 * value));
                if (!buffer.Send())
                {
                    throw new CASSYException(Resources.InvalidSource);
                }
            }
        }

        #endregion Source

        /// <summary>
        /// Sends command 7 with subcommand 0 and throws CASSYException when the send fails.
        /// </summary>
        public override void LogOff()
        {
            using (CASSYBuffer buffer = new CASSYBuffer(this, 7, 1))
            {
                buffer.AddByte(0);
                buffer.AddByte(0);
                if (!buffer.Send())
                {
                    throw new CASSYException(Resources.InvalidLogOff);
                }
            }
        }

        /// <summary>
        /// Only a real change notifies this device and, when CASSYs is set, the whole group.
        /// </summary>
        private void SetLedsVisible(bool value)
        {
            if (ledsVisible != value)
            {
                ledsVisible = value;
                OnDeviceChanged();
                if (CASSYs != null) CASSYs.OnDeviceChanged();
            }
        }

        /// <summary>
        /// Sends subcommand 2 with -1 in the value slot and casts the reply byte at offset 1
        /// straight to LedScheme.
        /// </summary>
        private LedScheme GetLedScheme()
        {
            using (CASSYBuffer buffer = new CASSYBuffer(this, 7, 2))
            {
                buffer.AddByte(2);
                buffer.AddByte(-1);
                if (!buffer.Send())
                {
                    throw new CASSYException(Resources.InvalidLeds);
                }
                return (LedScheme)buffer.GetByte(1);
            }
        }

        private void SetLedScheme(LedScheme value)
        {
            using (CASSYBuffer buffer = new CASSYBuffer(this, 7, 2))
            {
                buffer.AddByte(2);
                buffer.AddByte((int)value);
                if (!buffer.Send())
                {
                    throw new CASSYException(Resources.InvalidLeds);
                }
            }
        }

        /// <summary>
        /// Same exchange under subcommand 3; the percent byte is divided by 100, so 75 gives 0.75.
        /// </summary>
        private double GetLedBrightness()
        {
            using (CASSYBuffer buffer = new CASSYBuffer(this, 7, 2))
            {
                buffer.AddByte(3);
                buffer.AddByte(-1);
                if (!buffer.Send())
                {
                    throw new CASSYException(Resources.InvalidLeds);
                }
                return buffer.GetByte(1) / 100.0;
            }
        }

        /// <summary>
        /// Clamped to 0..1, then rounded to a whole percent, so 0.456 sends 46.
        /// </summary>
        private void SetLedBrightness(double value)
        {
            if (value < 0) value = 0;
            if (value > 1) value = 1;

            using (CASSYBuffer buffer = new CASSYBuffer(this, 7, 2))
            {
                buffer.AddByte(3);
                buffer.AddByte((int)Math.Round(100.0 * value));
                if (!buffer.Send())
                {
                    throw new CASSYException(Resources.InvalidLeds);
                }
            }
        }

        /// <summary>
        /// The low bit of ab chooses command 126 or 127. If the send fails, 0xFF is kept; either
        /// way the value goes through SetSensorBox, whose result is returned.
        /// </summary>
        public int GetSensorBox(int ab, int expectedSensorBox)
        {
            int sensorBox = 0xFF;
            using (CASSYBuffer buffer = new CASSYBuffer(this, 126 + (ab & 1), 2))
            {
                buffer.AddInt32(expectedSensorBox);
                if (buffer.Send())
                {
                    sensorBox = buffer.GetByte(1);
                }
            }
            return SetSensorBox(ab, sensorBox);
        }
        #endregion Public

        #endregion Methods
    }
}
