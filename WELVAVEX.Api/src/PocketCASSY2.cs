/*
 * Models a pocket-sized device on top of OscTimerCASSY that adds battery monitoring and a
 * Bluetooth name, both exchanged with the device through CASSYBuffer commands. The battery is
 * polled inside GetCASSYType when the device is connected over Bluetooth. The reading is mapped to
 * ten-percent steps with hysteresis and stored through SetBatteryPercent, which raises
 * OnConfigChanged when the value changes. DrawGraphic shows the battery, the device outline and
 * its single input. Close drops the battery level back to zero.
 */
using System;
using System.ComponentModel;
using System.Text;
using WELVAVEX.Api.IOs;
using static WELVAVEX.Api.Properties;

namespace WELVAVEX.Api
{
    public class PocketCASSY2 : OscTimerCASSY, IOscilloscope2, IBattery
    {

        #region Fields

        /// <summary>
        /// Last battery level in steps of ten, or 0 when unknown or closed. Written only through
        /// the BatteryPercent setter so that OnConfigChanged fires.
        /// </summary>
        private int batteryPercent;
        /// <summary>
        /// Backing delegate for BluetoothNameChanged, invoked only after SetBluetoothName has sent
        /// successfully.
        /// </summary>
        private EventHandler bluetoothNameChanged;

        #endregion Fields

        #region Properties

        [Browsable(false)]
        public override string Text { get { return Resources.DevicePocketCASSY2; } }

        [Browsable(false)]
        public override CASSYTypes CASSYClassType { get { return CASSYTypes.Pocket2; } }

        [Browsable(false)]
        public override double MinIntervalTime { get { return 1E-5; } }

        [Browsable(false)]
        public override int MaxOscilloscopeCount { get { return int.MaxValue; } }

        [Browsable(false)]
        public override int MaxPretriggerCount { get { return 5000; } }


        [Browsable(false)]
        public override bool VariableMeanTime { get { return true; } }


        /// <summary>
        /// Each read and each write is a round trip to the device and throws CASSYException when
        /// the exchange fails.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public string BluetoothName { get { return GetBluetoothName(); } set { SetBluetoothName(value); } }

        [Browsable(false)]
        public int BatteryPercent { get { return batteryPercent; } private set { SetBatteryPercent(value); } }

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

        public PocketCASSY2()
            : this(null)
        { }

        public PocketCASSY2(long bluetoothAddress)
            : this(null)
        {
            Connection = Connection.Bluetooth;
        }

        /// <summary>
        /// Passes the PocketCASSY2 product id, no left neighbour and 1 to the base.
        /// </summary>
        public PocketCASSY2(IContainer container)
            : base(container, Pids.PocketCASSY2, null, 1)
        { }

        #endregion Con- & Destructors

        #region Events

        public event EventHandler BluetoothNameChanged
        {
            add
            {
                bluetoothNameChanged += value;
            }
            remove
            {
                bluetoothNameChanged -= value;
            }
        }

        #endregion Events

        #region Methods

        #region Private

        /// <summary>
        /// Registers a single IO at index 0; DrawGraphic looks it up by that same index.
        /// </summary>
        internal override void InsertAllCASSYIO(CASSYIOs cassyios, CASSY indexCASSY)
        {
            cassyios.Insert(indexCASSY, CASSYIO.Create(this, 0));
        }

        #endregion Private

        #region Internal

        internal override void DrawGraphic(CASSYGraphics g, CASSYIOs cassyios)
        {
            g.DrawBatteryStatus(BatteryPercent);
            // The outline takes the USB flag and validity, and the input is drawn only if its IO
            // was registered.
            g.DrawPocketCASSY(Connection == Connection.Usb, Valid);

            CASSYIO io = cassyios[this, 0];
            if (io != null)
            {
                io.DrawGraphic(g, g.PocketInput);
            }
        }

        /// <summary>
        /// This overload, which takes no IO list, always draws the device as valid.
        /// </summary>
        internal override void DrawGraphic(CASSYGraphics g)
        {
            g.DrawPocketCASSY(Connection == Connection.Usb, true);
        }

        #endregion Internal

        #region Public

        public override void Close()
        {
            base.Close();
            // Goes through the property setter, so OnConfigChanged fires if the level was nonzero.
            BatteryPercent = 0;
        }

        #endregion Public

        #endregion Methods

        #region Internal methods

        internal override CASSYTypes GetCASSYType()
        {
            // Thresholds in the same units as uBatt, highest first. For a given percent step,
            // index 10 - Percent/10 gives the band's upper bound and the next index gives its
            // lower bound.
            double[] BatteryValues = { 2.8, 2.55, 2.48, 2.47, 2.46, 2.45, 2.43, 2.40, 2.36, 2.30, 0.1 };
            CASSYTypes cassyType = base.GetCASSYType();
            // The battery is queried only over Bluetooth and only when base detection confirms
            // this device type; otherwise the level falls to 0.
            if (this.Connection == WELVAVEX.Api.Connection.Bluetooth && cassyType == CASSYClassType)
            {
                using (CASSYBuffer buffer = new CASSYBuffer(this, 6, 5))
                {
                    // Sends -10 as the request word. The Int32 at reply offset 1 is scaled by
                    // 3.3/4096, so a raw value of 3103 gives about 2.50.
                    buffer.AddInt16(-10);
                    if (buffer.Send())
                    {
                        Double uBatt = buffer.GetInt32(1) / 4096.0 * 3.3;
                        // Scans from 100 downward. A level already at or above a step keeps it
                        // while uBatt stays at or above the lower bound, but a lower level must
                        // exceed lower plus a third of the band to rise. Example: uBatt 2.50 from
                        // level 0 fails 90, which needs 2.503, and lands at 80, which needs 2.473.
                        // From level 90 the same reading stays at 90.
                        for (int Percent = 100; Percent >= 10; Percent -= 10)
                        {
                            double upper = BatteryValues[(10 - Percent / 10 - 0)];
                            double lower = BatteryValues[(11 - Percent / 10 - 0)];
                            double hysterese = (upper - lower) / 3.0;
                            if ((BatteryPercent >= Percent && uBatt >= lower)
                                || (BatteryPercent < Percent && uBatt >= lower + hysterese))
                            {
                                BatteryPercent = Percent;
                                return cassyType;
                            }
                        }
                    }
                }
            }
            // Reached when the connection is not Bluetooth, the type does not match, the send
            // fails or the reading is below every band.
            BatteryPercent = 0;
            return cassyType;
        }

        #endregion Internal methods

        #region Private methods



        /// <summary>
        /// Raises OnConfigChanged only on an actual change, so repeated identical readings stay
        /// silent.
        /// </summary>
        private void SetBatteryPercent(int value)
        {
            if (batteryPercent != value)
            {
                batteryPercent = value;
                OnConfigChanged();
            }
        }

        private string GetBluetoothName()
        {
            // Command 10 returns the name as 20 bytes starting at reply offset 1, and a failed
            // send throws.
            using (CASSYBuffer buffer = new CASSYBuffer(this, 10, 21))
            {
                if (!buffer.Send())
                {
                    throw new CASSYException(Resources.ErrorReadingBluetoothName);
                }

                byte[] bytes = new byte[20];
                for (int i = 0; i < 20; ++i)
                {
                    bytes[i] = buffer.GetByte(1 + i);
                }

                // NUL padding is removed after UTF-8 decoding, so names shorter than 20 bytes come
                // back without trailing zeros.
                return Encoding.UTF8.GetString(bytes).Replace("\x0", "");
            }
        }

        private void SetBluetoothName(string value)
        {
            using (CASSYBuffer buffer = new CASSYBuffer(this, 11, 1))
            {
                byte[] bteName = new byte[0];
                // Grows a prefix one character at a time and keeps the longest one whose UTF-8
                // form is under 20 bytes and does not end on a high surrogate, so a surrogate pair
                // is never split. Example: a 25-letter ASCII name keeps its first 19 letters, and
                // an empty name sends only zeros.
                for (int pos = 0 + 1; pos <= value.Length; ++pos)
                {
                    var nameBytes = Encoding.UTF8.GetBytes(value.Substring(0, pos));
                    if (nameBytes.Length < 20 && !char.IsHighSurrogate(value[pos - 1]))
                    {
                        bteName = nameBytes;
                    }
                }

                foreach (byte b in bteName)
                {
                    buffer.AddByte(b);
                }
                // Pads to a fixed 20-byte field. Because the name never exceeds 19 bytes, at least
                // one zero is always sent.
                for (int i = bteName.Length; i < 20; ++i)
                {
                    buffer.AddByte(0);
                }

                if (!buffer.Send())
                {
                    throw new CASSYException(Resources.ErrorWritingBluetoothName);
                }

                // The delegate is copied before the null check and call, so an unsubscribe between
                // the two cannot leave a null delegate to invoke.
                EventHandler handler = bluetoothNameChanged;
                if (handler != null)
                {
                    handler(this, EventArgs.Empty);
                }
            }
        }
        #endregion Private methods

    }
}
