/*
 * Models a current box with four ranges, from ±30 A down to ±1 A. All four use Box1V and differ
 * only in the SD bit, and each range's factor equals its upper limit.
 */
using System.Collections.ObjectModel;

namespace WELVAVEX.Api.IOs
{
  public class MBox524043 : CASSYIO
  {
    private CASSYQuantity quantityI;

    public CASSYQuantity QuantityI { get { return quantityI; } }

    public override ReadOnlyCollection<CASSYTypes> CompatibleCASSYs
    {
      get { return SensorsPocketMobileCollection; }
    }

    public MBox524043(CASSY cassy, int ab)
      : base(cassy, ab, 524043)
    {
      quantityI = new I524043(this);
      AddConfiguration(quantityI);
    }

    #region Quantities

    private class I524043 : CASSYQuantity, IAutoRange, IRmsMeasurement, ITare
    {
      public Tare Tare { get { return Tare.ToZero; } }

      public void DoTare()
      {
        // Tares by offset compensation rather than the DAC call that the flux and force boxes use.
        DoOffsetCompensation();
      }

      public override bool IsFastOscilloscopeChannel { get { return true; } }

      public I524043(CASSYIO input)
        : base(input, "Current", "I")
      {
        Ranges.Add(new CASSYRange((CASSYRanges.Box1V | CASSYRanges.SD10), 30, -30, 30, 10, 2, Units.Ampere));
        Ranges.Add(new CASSYRange((CASSYRanges.Box1V | CASSYRanges.SD1), 10, -10, 10, 5, 2, Units.Ampere));
        Ranges.Add(new CASSYRange((CASSYRanges.Box1V | CASSYRanges.SD0), 3, -3, 3, 1, 2, Units.Ampere));
        // The last range carries no SD bit, only Box1V.
        Ranges.Add(new CASSYRange((CASSYRanges.Box1V), 1, -1, 1, 0.5, 2, Units.Ampere));
      }
    }
    #endregion
  }
}
