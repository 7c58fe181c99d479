using System.Collections.ObjectModel;

namespace WELVAVEX.Api.IOs
{
    /// <summary>
    /// Represents a dual sensor box 524 436 (B). This class defines a sensor box with 2 quantities.
    /// </summary>
    public class MBox524436 : CASSYIO
    {
        private CASSYQuantity quantityBT;
        private CASSYQuantity quantityBA;

        /// <summary>
        /// Gets the tangential quantity (BT) of the sensor box.
        /// </summary>
        public CASSYQuantity QuantityBT { get { return this.quantityBT; } }

        /// <summary>
        /// Gets the axial quantity (BA) of the sensor box.
        /// </summary>
        public CASSYQuantity QuantityBA { get { return this.quantityBA; } }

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
        /// Creates a new instance of the MBox524436 class, which represents a dual sensor box 524 436 (B).
        /// </summary>
        /// <param name="cassy">The CASSY, against which the sensor box is plugged.</param>
        /// <param name="ab">The given side path of the sensor box (either 0 or 1).</param>
        public MBox524436(WELVAVEX.Api.CASSY cassy, int ab)
          : base(cassy, ab, 524436)
        {
            this.quantityBT = new B524436(this, false);
            this.quantityBA = new B524436(this, true);

            this.AddConfiguration(new CASSYQuantity[] { this.quantityBT });
            this.AddConfiguration(new CASSYQuantity[] { this.quantityBA });
        }

        #region Quantity B (524 436)
        private class B524436 : CASSYQuantity, IAutoRange, IRmsMeasurement, ITare
        {
            #region Constructors
            /// <summary>
            /// Creates a new instance of the Quantity class. This represents the quantity B of the sensor box 524 436.
            /// </summary>
            /// <param name="input">The CASSYIO which contains this quantity</param>
            public B524436(CASSYIO input, bool axial)
                : base(input, "Magnetic Flux", "B", axial ? "axial" : "tang.")
            {
                // Init the ranges
                CASSYRanges additional = axial ? CASSYRanges.SD0 : CASSYRanges.None;
                this.Ranges.Add(new CASSYRange(CASSYRanges.MiniDin1V65Pca9536SD1Offset | CASSYRanges.SD2 | additional, 1000.0 / 13.5, -100, 100, 50, 1, Units.Milli + Units.Tesla));
                this.Ranges.Add(new CASSYRange(CASSYRanges.MiniDin1V65Pca9536SD1Offset | CASSYRanges.SD2 | additional, 1000.0 / 13.5, -30, 30, 10, 1, Units.Milli + Units.Tesla));
                this.Ranges.Add(new CASSYRange(CASSYRanges.MiniDin1V65Pca9536SD1Offset | additional, 1000.0 / 135, -10, 10, 5, 2, Units.Milli + Units.Tesla));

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

            #region IMeasurement Members
            /// <summary>
            /// Gets a boolean inidcator wether this channel is a measurement of an input or a sensor.
            /// </summary>
            public override bool MeasurementOriginOfInput
            {
                get
                {
                    return true;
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
