using System.Collections.ObjectModel;

namespace WELVAVEX.Api.IOs
{
    /// <summary>
    /// Represents a dual sensor box 524 434 (F). This class defines a sensor box with 1 quantity.
    /// </summary>
    public class MBox524434 : CASSYIO
    {
        private CASSYQuantity quantityF;

        /// <summary>
        /// Gets the quantity (F) of the sensor box.
        /// </summary>
        public CASSYQuantity QuantityF { get { return this.quantityF; } }

        /// <summary>
        /// Gets a read-only collection that contains the CassyIds of all CASSYs which support this CASSYIO.
        /// </summary>
        public override ReadOnlyCollection<CASSYTypes> CompatibleCASSYs
        {
            get
            {
                return GetCASSYTypesCollection(new CASSYTypes[]
                {
                    CASSYTypes.Mobile2
                });
            }
        }

        /// <summary>
        /// Creates a new instance of the MBox524434 class, which represents a dual sensor box 524 434 (F).
        /// </summary>
        /// <param name="cassy">The CASSY, against which the sensor box is plugged</param>
        /// <param name="ab">The given side path of the sensor box (either 0 or 1)</param>
        public MBox524434(WELVAVEX.Api.CASSY cassy, int ab)
            : base(cassy, ab, 524434)
        {
            this.quantityF = new F524434(this);
            this.AddConfiguration(new CASSYQuantity[] { this.quantityF });
        }

        #region Quantity F (524 434)
        private class F524434 : CASSYQuantity, IAutoRange, ITare
        {
            #region Constructors
            /// <summary>
            /// Creates a new instance of the Quantity class. This represents the quantity F of the sensor box 524 434.
            /// </summary>
            /// <param name="input">The CASSYIO which contains this quantity</param>
            public F524434(CASSYIO input)
                : base(input, "Force", "F")
            {
                // Init the ranges
                this.Ranges.Add(new CASSYRange(CASSYRanges.MiniDin3V3, -50, -50, 50, 25, 1, Units.Newton));
                this.Ranges.Add(new CASSYRange(CASSYRanges.MiniDin3V3, -50, -15, 15, 5, 1, Units.Newton));
                this.Ranges.Add(new CASSYRange(CASSYRanges.MiniDin3V3Scl0, -5, -5, 5, 2.5, 2, Units.Newton));
                this.Ranges.Add(new CASSYRange(CASSYRanges.MiniDin3V3Scl0, -5, -1.5, 1.5, 0.5, 2, Units.Newton));

                // Read the calibration values
                this.ReadCalibration();
            }
            #endregion

            #region Calibration
            internal override void ReadCalibration()
            {
                this.ReadSensorMCalibration();
            }
            #endregion

            #region ITare Members

            public Tare Tare { get { return WELVAVEX.Api.IOs.Tare.ToZero; } }

            public void DoTare()
            {
                try
                {
                    CASSYIOs.SingleMeasurementMutex.WaitOne();

                    DoI2CDacCompensation(this.Ranges[0], this.Ranges[2]); // make these dac values valid
                    CalibrationValue v1 = new CalibrationValue(3, CalibrationValueType.Offset, this.Ranges[0].BoxOffset);
                    CalibrationValue v2 = new CalibrationValue(12, CalibrationValueType.Offset, this.Ranges[2].BoxOffset);
                    this.WriteSensorMCalibrationValues(new CalibrationValue[] { v1, v2});
                }
                finally
                {
                    CASSYIOs.SingleMeasurementMutex.ReleaseMutex();
                }
            }

            #endregion

            #region IAutoRange Members

            /// <summary>
            /// Gets a boolean inidcator wether this channel supports the fast oscilloscope mode
            /// </summary>
            public override bool IsFastOscilloscopeChannel
            {
                get
                {
                    return true;
                }
            }

            #endregion
        }
        #endregion
    }
}
