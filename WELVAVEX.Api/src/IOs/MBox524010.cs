/*
 * Models a sensor input on a CASSY that always offers a voltage quantity and, only when AB is 0,
 * also a current quantity. The constructor creates each quantity, whose own constructor fills its
 * range list and picks a default range, then registers it through AddConfiguration. Both
 * quantities report true for MeasurementOriginOfInput and IsFastOscilloscopeChannel.
 */
using WELVAVEX.Api.IOs;

namespace WELVAVEX.Api.IOs
{
    public class MBox524010 : CASSYIO
    {
        private CASSYQuantity quantityU;
        public CASSYQuantity QuantityU
        {
            get { return quantityU; }
        }
        /// <summary>
        /// Stays null whenever AB is not 0, so callers of QuantityIA must handle a null result.
        /// </summary>
        private CASSYQuantity quantityIA;
        public CASSYQuantity QuantityIA
        {
            get { return quantityIA; }
        }
        /// <summary>
        /// Only CASSYTypes.Sensor is listed, so this input is offered for that type alone.
        /// </summary>
        public override System.Collections.ObjectModel.ReadOnlyCollection<CASSYTypes> CompatibleCASSYs
        {
            get { return CASSYIO.GetCASSYTypesCollection(new CASSYTypes[] {
                      CASSYTypes.Sensor
                     } ); }
        }

        /// <summary>
        /// ab is forwarded to the base constructor and read back through AB below to decide whether
        /// the current quantity exists.
        /// </summary>
        public MBox524010(CASSY cassy, int ab)
            : base(cassy, ab, 0)
        {
            this.quantityU = new U524010(this);
            this.AddConfiguration(this.quantityU);
            // Voltage is registered first in every case, so the current quantity, when present,
            // always comes after it.
            if (this.AB == 0)
            {
                this.quantityIA = new I524010(this);
                this.AddConfiguration(this.quantityIA);
            }
        }

         class U524010 : CASSYQuantity, IAutoRange, IRange, IRmsMeasurement, IMeasurement, IOrigin, ICalibration
         {
             public override bool MeasurementOriginOfInput
             {
                 get
                 {
                     return true;
                 }
             }
             public override bool IsFastOscilloscopeChannel
             {
                 get
                 {
                     return true;
                 }
             }
            public U524010(CASSYIO input)
                : base(input, "Voltage", "U")
            {
                // Ranges are added from widest to narrowest, so index 0 is ±100 V and index 5 is
                // ±0.3 V.
                this.Ranges.Add(new CASSYRange(CASSYRanges.U100V, 1.0, -100.0, 100.0, 50.0, 1, Units.Volt));
                this.Ranges.Add(new CASSYRange(CASSYRanges.U30V, 1.0, -30.0, 30.0, 10.0, 2, Units.Volt));
                this.Ranges.Add(new CASSYRange(CASSYRanges.U10V, 1.0, -10.0, 10.0, 5.0, 2, Units.Volt));
                this.Ranges.Add(new CASSYRange(CASSYRanges.U3V, 1.0, -3.0, 3.0, 1.0, 3, Units.Volt));
                this.Ranges.Add(new CASSYRange(CASSYRanges.U1V, 1.0, -1.0, 1.0, 0.5, 3, Units.Volt));
                this.Ranges.Add(new CASSYRange(CASSYRanges.U0V3, 1.0, -0.3, 0.3, 0.1, 4, Units.Volt));
                // Index 2 is the third range added, so the default voltage range is ±10 V.
                this.RangeIndex = 2;
            }
         }
         class I524010 : CASSYQuantity, IAutoRange, IRange, IRmsMeasurement, IMeasurement, IOrigin, ICalibration
         {
             public override bool MeasurementOriginOfInput
             {
                 get
                 {
                     return true;
                 }
             }
             public override bool IsFastOscilloscopeChannel
             {
                 get
                 {
                     return true;
                 }
             }
             public I524010(CASSYIO input)
                 : base(input, "Current", "I")
            {
                this.Ranges.Add(new CASSYRange(CASSYRanges.I3A, 1.0, -3.0, 3.0, 1.0, 3, Units.Ampere));
                this.Ranges.Add(new CASSYRange(CASSYRanges.I1A, 1.0, -1.0, 1.0, 0.5, 3, Units.Ampere));
                this.Ranges.Add(new CASSYRange(CASSYRanges.I0A3, 1.0, -0.3, 0.3, 0.1, 4, Units.Ampere));
                this.Ranges.Add(new CASSYRange(CASSYRanges.I0A1, 1.0, -0.1, 0.1, 0.05, 4, Units.Ampere));
                // Index 1 is the second range added, so the default current range is ±1 A.
                this.RangeIndex = 1;
            }
             }
    }
}
