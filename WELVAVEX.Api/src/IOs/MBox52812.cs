/*
 * Models the fixed current input of the MicroCurrent CASSY. It is built the same way as MBox52811,
 * with AB 0 and an empty SensorBoxName.
 */
using System.Collections.ObjectModel;

namespace WELVAVEX.Api.IOs
{
  public class MBox52812 : CASSYIO
  {
    private CASSYQuantity quantityI;

    public CASSYQuantity QuantityI { get { return quantityI; } }

    public override string SensorBoxName
    {
      get { return ""; }
    }

    public override ReadOnlyCollection<CASSYTypes> CompatibleCASSYs
    {
      get { return GetCASSYTypesCollection(CASSYTypes.MicroCurrent); }
    }

    public MBox52812(CASSY cassy)
      : base(cassy, 0, 52812)
    {
      quantityI = new I52812(this);
      AddConfiguration(quantityI);
    }

    #region Quantities

    private class I52812 : CASSYQuantity, IAutoRange, IRmsMeasurement, ITare
    {
      public Tare Tare { get { return Tare.ToZero; } }

      public void DoTare()
      {
        DoOffsetCompensation();
      }

      public override bool IsFastOscilloscopeChannel { get { return true; } }

      public I52812(CASSYIO input)
        : base(input, "Current", "I")
      {
        // The factor follows MBox52811 but divides by 1.015 and scales by /3.072/4.7*10. Worked
        // through: (5.544/1.015)/2/3.072/4.7*10 gives about 1.8915, shared by all three ranges.
        double v1 = 3.3, v0 = -2.244;
        // correct for specific CASSY
        v1 = v1 / 1.015;
        v0 = v0 / 1.015;
        Ranges.Add(new CASSYRange(CASSYRanges.I3A, ((v1 - v0) / 2.0 / 3.072 / 4.7 * 10), -3, 3, 1, 3, Units.Ampere));
        // The ±1 A range reuses the I3A code of the ±3 A range.
        Ranges.Add(new CASSYRange(CASSYRanges.I3A, ((v1 - v0) / 2.0 / 3.072 / 4.7 * 10), -1, 1, 0.5, 3, Units.Ampere));
        Ranges.Add(new CASSYRange(CASSYRanges.I0A3, ((v1 - v0) / 2.0 / 3.072 / 4.7 * 10), -0.3, 0.3, 0.1, 4, Units.Ampere));
      }
    }
    #endregion
  }
}
