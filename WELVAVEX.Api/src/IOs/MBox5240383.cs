/*
 * Models a single magnetic flux quantity with three ranges, from ±0.3 mT down to ±0.03 mT
 * expressed in tesla. All three share the 0.0003333 factor and the SD20 bit.
 */
using System.Collections.ObjectModel;

namespace WELVAVEX.Api.IOs
{
  public class MBox5240383 : CASSYIO
  {
    private CASSYQuantity quantityB;

    public CASSYQuantity QuantityB { get { return quantityB; } }

    public override ReadOnlyCollection<CASSYTypes> CompatibleCASSYs
    {
      get { return GetCASSYTypesCollection(SensorsPocketMobileCollection, CASSYTypes.UmiP); }
    }

    public MBox5240383(CASSY cassy, int ab)
      : base(cassy, ab, 5240383)
    {
      quantityB = new B5240383(this);
      AddConfiguration(quantityB);
    }

    #region Quantities

    private class B5240383 : CASSYQuantity, IAutoRange, IRmsMeasurement, ITare
    {
      public Tare Tare { get { return Tare.ToZero; } }

      public void DoTare()
      {
        DoDacCompensation(47);
      }

      public override bool IsFastOscilloscopeChannel { get { return true; } }

      public B5240383(CASSYIO input)
        : base(input, "Magnetic Flux", "B")
      {
        Ranges.Add(new CASSYRange((CASSYRanges.Box1V | CASSYRanges.SD20), 0.0003333, -0.0003, 0.0003, 0.0001, 1, Units.Tesla));
        Ranges.Add(new CASSYRange((CASSYRanges.Box0V3 | CASSYRanges.SD20), 0.0003333, -0.0001, 0.0001, 0.00005, 1, Units.Tesla));
        Ranges.Add(new CASSYRange((CASSYRanges.Box0V1 | CASSYRanges.SD20), 0.0003333, -0.00003, 0.00003, 0.00001, 2, Units.Tesla));
        // Sets the measurement mode to Mean, where the other flux boxes keep the base default. No
        // RangeIndex is set, so the starting range comes from the base class.
        Measurement = Measurement.Mean;
      }
    }
    #endregion
  }
}
