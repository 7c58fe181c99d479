using System.Collections.ObjectModel;

namespace WELVAVEX.Api.IOs
{
    /// <summary>
    /// Represents a dual sensor box 524 438 (v). This class defines a sensor box with 1 quantity.
    /// </summary>
    public class MBox524438 : CASSYIO
    {
        private CASSYQuantity quantityU;

        /// <summary>
        /// Gets the quantity (U) of the sensor box.
        /// </summary>
        public CASSYQuantity QuantityU { get { return this.quantityU; } }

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
        /// Creates a new instance of the MBox524438 class, which represents a dual sensor box 524 438 (v).
        /// </summary>
        /// <param name="cassy">The CASSY, against which the sensor box is plugged</param>
        /// <param name="ab">The given side path of the sensor box (either 0 or 1)</param>
        public MBox524438(WELVAVEX.Api.CASSY cassy, int ab)
            : base(cassy, ab, 524438)
        {
            this.quantityU = new U524438(this);
            this.AddConfiguration(new CASSYQuantity[] { this.quantityU });
        }

        #region Quantity U (524 438)
        private class U524438 : CASSYQuantity, IAutoRange, IRmsMeasurement, ITare
        {
            #region Constructors
            /// <summary>
            /// Creates a new instance of the Quantity class. This represents the quantity U of the sensor box 524 438.
            /// </summary>
            /// <param name="input">The CASSYIO which contains this quantity</param>
            public U524438(CASSYIO input)
                : base(input, "voltage", "U")
            {
                // Init the ranges
                this.Ranges.Add(new CASSYRange(CASSYRanges.MiniDin1V65Pca9536SD1Offset | CASSYRanges.SD2, 10 / 0.5, -30, 30, 10, 2, Units.Volt));
                this.Ranges.Add(new CASSYRange(CASSYRanges.MiniDin1V65Pca9536SD1Offset | CASSYRanges.SD2, 10 / 0.5, -10, 10, 5, 2, Units.Volt));
                this.Ranges.Add(new CASSYRange(CASSYRanges.MiniDin1V65Pca9536SD1Offset, 1 / 0.5, -3, 3, 1, 3, Units.Volt));
                this.Ranges.Add(new CASSYRange(CASSYRanges.MiniDin1V65Pca9536SD1Offset, 1 / 0.5, -1, 1, 0.5, 3, Units.Volt));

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
                this.DoOffsetCompensation();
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
