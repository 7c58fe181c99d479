/*
 * Models a box with a single magnetic flux quantity. It is tared by DAC compensation and offered
 * on the same CASSY types as MBox5240381, and each of its range codes combines a Box value with
 * the SD20 bit.
 */
using System.Collections.ObjectModel;

namespace WELVAVEX.Api.IOs
{
  public class MBox5240382 : CASSYIO
  {
    private CASSYQuantity quantityB;

    public CASSYQuantity QuantityB { get { return quantityB; } }

    public override ReadOnlyCollection<CASSYTypes> CompatibleCASSYs
    {
      get { return GetCASSYTypesCollection(SensorsPocketMobileCollection, CASSYTypes.UmiP); }
    }

    public MBox5240382(CASSY cassy, int ab)
      : base(cassy, ab, 5240382)
    {
      quantityB = new B5240382(this);
      AddConfiguration(quantityB);
    }

    #region Quantities

    private class B5240382 : CASSYQuantity, IAutoRange, IRmsMeasurement, ITare
    {
      public Tare Tare { get { return Tare.ToZero; } }

      public void DoTare()
      {
        DoDacCompensation(47);
      }

      /// <summary>
      /// Unlike MBox5240381, this class doesn't override MeasurementOriginOfInput, so the base
      /// value applies.
      /// </summary>
      public override bool IsFastOscilloscopeChannel { get { return true; } }

      public B5240382(CASSYIO input)
        : base(input, "Magnetic Flux", "B")
      {
        CASSYRanges p = CASSYRanges.SD20;

        // The limits match MBox5240381, but the fifth argument of each range is smaller: 0 to 2
        // here against 3 to 5 there.
        Ranges.Add(new CASSYRange((CASSYRanges.Box1V | p), 1, -1, 1, 0.5, 0, Units.Tesla));
        Ranges.Add(new CASSYRange((CASSYRanges.Box0V3 | p), 1, -0.3, 0.3, 0.1, 1, Units.Tesla));
        Ranges.Add(new CASSYRange((CASSYRanges.Box0V1 | p), 1, -0.1, 0.1, 0.05, 1, Units.Tesla));
        Ranges.Add(new CASSYRange((CASSYRanges.Box0V03 | p), 1, -0.03, 0.03, 0.01, 2, Units.Tesla));
        Ranges.Add(new CASSYRange((CASSYRanges.Box0V01 | p), 1, -0.01, 0.01, 0.005, 2, Units.Tesla));
        // Index 3 selects ±0.03 T.
        RangeIndex = 3;
      }
    }
    #endregion
  }
}
