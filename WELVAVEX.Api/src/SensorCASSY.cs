/*
 * Models a cascadeable sensor device with two inputs and a combined relay/source output, built on
 * OscTimerCASSY. Relay and Source cache their values in fields and push them to the device with
 * CASSYBuffer commands that throw CASSYException when the send fails. InitializeNewHardware resets
 * the watchdog, the oscilloscope and both timers, then assigns each cached setting to itself so it
 * is resent to new hardware. DrawGraphic lays out the front panel from the IO entries that
 * InsertAllCASSYIO registers.
 */
using System;
using System.ComponentModel;
using System.IO;
using WELVAVEX.Api.IOs;
using static WELVAVEX.Api.Properties;

namespace WELVAVEX.Api
{
    public class SensorCASSY : OscTimerCASSY, IRelay, ISource, IRateSound
    {

        #region Fields

        private bool relay;
        /// <summary>
        /// Defaults to full scale, 1.0, and is resent whenever hardware is initialized.
        /// </summary>
        private double source = 1.0;

        #endregion Fields

        #region Properties

        [Browsable(false)]
        public override string Text { get { return Resources.DeviceSensorCASSY; } }

        [Browsable(false)]
        public override CASSYTypes CASSYClassType { get { return CASSYTypes.Sensor; } }

        [Browsable(false)]
        public override bool IsCascadeable { get { return true; } }

        [Browsable(false)]
        public override double MinIntervalTime { get { return 1E-5; } }

        [Browsable(false)]
        public override int MaxOscilloscopeCount { get { return 16001; } }

        [Browsable(false)]
        public override bool VariableMeanTime { get { return true; } }


        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool Relay { get { return relay; } set { SetRelay(value); } }


        /// <summary>
        /// Virtual: SensorCASSY2 overrides it with its own backing field and clamping.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual double Source
        {
            get { return source; }
            set { SetSource(value); }
        }

        #endregion Properties

        #region Con- & Destructors

        public SensorCASSY()
            : this(null, null)
        { }


        public SensorCASSY(IContainer container)
            : this(container, null)
        { }


        public SensorCASSY(CASSY leftCASSY)
            : this(null, leftCASSY)
        { }


        private SensorCASSY(IContainer container, CASSY leftCASSY)
            : this(container, Pids.CASSY, leftCASSY)
        { }

        /// <summary>
        /// Lets a derived device pass its own product id; the public constructors here all end at
        /// Pids.CASSY.
        /// </summary>
        protected SensorCASSY(IContainer container, Pids pid, CASSY leftCASSY)
            : base(container, pid, leftCASSY, 1)
        { }

        #endregion Con- & Destructors

        #region Methods

        #region Protected

        protected override void InitializeNewHardware()
        {
            base.InitializeNewHardware();

            SetWatchdog(Watchdog.On);
            StopOscilloscope(false);
            ResetTimer(0, TimerModes.Off, false, 0, 0, TimerEdges.Off, TimerEdges.Off);
            ResetTimer(1, TimerModes.Off, false, 0, 0, TimerEdges.Off, TimerEdges.Off);
            // Each self-assignment runs its setter and resends the cached value. Relay and Source
            // throw CASSYException if that send fails.
            MeanTime = MeanTime;
            Relay = Relay;
            Source = Source;
        }

        #endregion Protected

        #region Private

        /// <summary>
        /// Registers inputs 0 and 1, then the relay/source entry, which DrawGraphic fetches by
        /// index 2.
        /// </summary>
        internal override void InsertAllCASSYIO(CASSYIOs cassyios, CASSY indexCASSY)
        {
            cassyios.Insert(indexCASSY, CASSYIO.Create(this, 0));
            cassyios.Insert(indexCASSY, CASSYIO.Create(this, 1));
            cassyios.Insert(indexCASSY, new RelaySource(this));
        }

        /// <summary>
        /// Each entry is drawn only if it is registered, and an invalid device gets an overlay
        /// across the full area.
        /// </summary>
        internal override void DrawGraphic(CASSYGraphics g, CASSYIOs cassyios)
        {
            g.DrawBackground();
            g.DrawBackgroundRectangle(g.InputA);
            g.DrawBackgroundRectangle(g.InputB);
            g.DrawBackgroundRectangle(g.RelaySource);

            CASSYIO ioA = cassyios[this, 0];
            CASSYIO ioB = cassyios[this, 1];
            CASSYIO ioRelay = cassyios[this, 2];

            if (ioA != null) ioA.DrawGraphic(g, g.InputA);
            if (ioB != null) ioB.DrawGraphic(g, g.InputB);
            if (ioRelay != null) ioRelay.DrawGraphic(g, g.RelaySource);

            g.DrawBaseLine("524 010");
            if (!Valid) g.DrawInvalid(g.FullRect);
        }

        #endregion Private

        #region Public

        #region Relay

        /// <summary>
        /// The field is updated before sending, so after a failed send Relay still reports the
        /// requested value.
        /// </summary>
        private void SetRelay(bool value)
        {
            relay = value;
            using (CASSYBuffer buffer = new CASSYBuffer(this, 43, 1))
            {
                buffer.AddByte(value ? 1 : 0);
                if (!buffer.Send())
                {
                    throw new CASSYException(Resources.InvalidRelay);
                }
            }
        }

        #endregion Relay

        #region Source

        /// <summary>
        /// Values below 0.05 snap to 0 and values above 0.95 snap to 1, then the result is sent as
        /// a whole percent. Examples: 0.034 gives 0, 0.123 gives 12 and 0.96 gives 100.
        /// </summary>
        private void SetSource(double value)
        {
            if (value < 0.05) value = 0;
            if (value > 0.95) value = 1;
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

        /// <summary>
        /// Only the low bit of ab matters: an even ab sends subcommand 4 and an odd one sends 5,
        /// followed by the on/off byte.
        /// </summary>
        public void SetSourceRateSound(int ab, bool value)
        {
            using (CASSYBuffer buffer = new CASSYBuffer(this, 7, 1))
            {
                buffer.AddByte(4 + (ab & 1));
                buffer.AddByte(value ? 1 : 0);
                if (!buffer.Send())
                {
                    throw new CASSYException(Resources.InvalidSource);
                }
            }
        }

        #endregion Source

        #endregion Public

        #endregion Methods

    }
}
