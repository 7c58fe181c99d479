/*
 * Models a single current input usable with the CASSY types in SensorsPocketMobileCollection. One
 * current quantity, offering four ranges, is created and registered in the constructor.
 */
using System.Collections.ObjectModel;

namespace WELVAVEX.Api.IOs {
	/// <summary>
	/// An input-output that measures electric current.
	/// </summary>
	public class MBox5240431 : CASSYIO {

		CASSYQuantity quantityI;
		public CASSYQuantity QuantityI {
			get { return quantityI; }
		}

		private class I5240431 : CASSYQuantity, IAutoRange, IRange, IRmsMeasurement, IMeasurement, IOrigin, ICalibration, ITare {

			public Tare Tare {
				get { return Api.IOs.Tare.ToZero; }
			}
			/// <summary>
			/// Taring is done as an offset compensation, consistent with Tare reporting ToZero.
			/// </summary>
			public void DoTare() {
				DoOffsetCompensation();
			}
			public override bool IsFastOscilloscopeChannel {
				get {
					return true;
				}
			}

			public I5240431(CASSYIO input)
				: base(input, "Current", "I") {
				// Range flags are combined with bitwise OR. Unlike the voltage and current box, no
				// RangeIndex is set here.
				Ranges.Add(new CASSYRange(CASSYRanges.Box1V | CASSYRanges.SD10, 30, -30, 30, 10, 2, Units.Ampere));
				Ranges.Add(new CASSYRange(CASSYRanges.Box1V | CASSYRanges.SD1, 10, -10, 10, 5, 2, Units.Ampere));
				Ranges.Add(new CASSYRange(CASSYRanges.Box1V | CASSYRanges.SD0, 3, -3, 3, 1, 3, Units.Ampere));
				Ranges.Add(new CASSYRange(CASSYRanges.Box1V, 1, -1, 1, 0.5, 3, Units.Ampere));
			}
		}

		public override ReadOnlyCollection<CASSYTypes> CompatibleCASSYs {
			get { return CASSYIO.SensorsPocketMobileCollection; }
		}

		public MBox5240431(CASSY cassy, int ab) : base(cassy, ab, 5240431) {
			// create the channels

			quantityI = new I5240431(this);

			AddConfiguration(quantityI);
		}
	}
}
