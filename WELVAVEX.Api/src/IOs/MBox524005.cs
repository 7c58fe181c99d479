/*
 * Models a combined voltage and current input that lists only Mobile2 as compatible. It exposes a
 * voltage quantity and a current quantity as nested types. Each quantity declares its measurement
 * ranges in its constructor and then picks a starting range. The outer constructor creates one or
 * both quantities, depending on the slot and the combine flag.
 */
using System.Collections.ObjectModel;

namespace WELVAVEX.Api.IOs {
	/// <summary>
	/// An input-output that can measure either voltage or current.
	/// </summary>
	public class MBox524005 : CASSYIO {

		private class U524005 : CASSYQuantity, IAutoRange, IRange, IRmsMeasurement, IMeasurement, IOrigin, ICalibration {

			public override bool MeasurementOriginOfInput {
				get { return true; }
			}
			public override bool IsFastOscilloscopeChannel {
				get {
					return true;
				}
			}
			/// <summary>
			/// AB 0 here and AB 1 in the current quantity match the ab values for which the outer
			/// constructor creates each channel.
			/// </summary>
			public override int AB {
				get {
					return 0;
				}
			}

			public U524005(CASSYIO input)
				: base(input, "Voltage", "U") {
				Ranges.Add(new CASSYRange(CASSYRanges.U30V, 1, -30, 30, 10, 2, Units.Volt));
				Ranges.Add(new CASSYRange(CASSYRanges.U10V, 1, -10, 10, 5, 2, Units.Volt));
				Ranges.Add(new CASSYRange(CASSYRanges.U3V, 1, -3, 3, 1, 3, Units.Volt));
				Ranges.Add(new CASSYRange(CASSYRanges.U1V, 1, -1, 1, 0.5, 3, Units.Volt));
				Ranges.Add(new CASSYRange(CASSYRanges.U0V3, 1, -0.3, 0.3, 0.1, 4, Units.Volt));
				Ranges.Add(new CASSYRange(CASSYRanges.U0V1, 1, -0.1, 0.1, 0.05, 4, Units.Volt));

				// Set after all six ranges are added, so index 1 refers to an existing entry.
				RangeIndex = 1;
			}
		}

		private class I524005 : CASSYQuantity, IAutoRange, IRange, IRmsMeasurement, IMeasurement, IOrigin, ICalibration {

			public override bool MeasurementOriginOfInput {
				get {
					return true;
				}
			}
			public override bool IsFastOscilloscopeChannel {
				get {
					return true;
				}
			}
			public override int AB {
				get {
					return 1;
				}
			}

			public I524005(CASSYIO input)
				: base(input, "Current", "I") {
				Ranges.Add(new CASSYRange(CASSYRanges.I3A, -1, -3, 3, 1, 3, Units.Ampere));
				Ranges.Add(new CASSYRange(CASSYRanges.I1A, -1, -1, 1, 0.5, 3, Units.Ampere));
				Ranges.Add(new CASSYRange(CASSYRanges.I0A3, -1, -0.3, 0.3, 0.1, 4, Units.Ampere));
				Ranges.Add(new CASSYRange(CASSYRanges.I0A1, -1, -0.1, 0.1, 0.05, 4, Units.Ampere));
				Ranges.Add(new CASSYRange(CASSYRanges.I0A03, -1, -0.03, 0.03, 0.01, 5, Units.Ampere));

				RangeIndex = 1;
			}
		}

		CASSYQuantity quantityUA;
		public CASSYQuantity QuantityUA {
			get { return quantityUA; }
		}
		CASSYQuantity quantityIB;
		public CASSYQuantity QuantityIB {
			get { return quantityIB; }
		}

		public override ReadOnlyCollection<CASSYTypes> CompatibleCASSYs {
			get { return CASSYIO.GetCASSYTypesCollection(CASSYTypes.Mobile2); }
		}

		/// <summary>
		/// ab 0 creates only the voltage channel and ab 1 only the current channel, while
		/// combineInputs creates both. Any other ab without combining creates neither, which leaves
		/// both properties null.
		/// </summary>
		public MBox524005(CASSY cassy, int ab, bool combineInputs) : base(cassy, ab, 0) {
			// create the channels

			if(ab == 0 || combineInputs) {
				quantityUA = new U524005(this);
				AddConfiguration(quantityUA);
			}

			if(ab == 1 || combineInputs) {
				quantityIB = new I524005(this);
				AddConfiguration(quantityIB);
			}
		}
	}
}
