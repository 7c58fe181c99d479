/*
 * Models a single force quantity with five ranges, from ±1 N down to ±0.01 N, all with factor 2
 * and SD2. It is offered on the same CASSY types as MBox524042.
 */
using System.Collections.ObjectModel;

namespace WELVAVEX.Api.IOs
{
  public class MBox524060 : CASSYIO
  {
    private CASSYQuantity quantityF;

    public CASSYQuantity QuantityF { get { return quantityF; } }

    public override ReadOnlyCollection<CASSYTypes> CompatibleCASSYs
    {
      get { return GetCASSYTypesCollection(SensorsPocketMobileCollection, CASSYTypes.UmiP); }
    }

    public MBox524060(CASSY cassy, int ab)
      : base(cassy, ab, 524060)
    {
      quantityF = new F524060(this);
      AddConfiguration(quantityF);
    }

    #region Quantities

    private class F524060 : CASSYQuantity, IAutoRange, ITare
    {
      public Tare Tare { get { return Tare.ToZero; } }

      public void DoTare()
      {
        // DAC compensation here takes 24, whereas the other DAC-tared boxes pass 47.
        DoDacCompensation(24);
      }

      public override bool IsFastOscilloscopeChannel { get { return true; } }

      public F524060(CASSYIO input)
        : base(input, "Force", "F")
      {
        Ranges.Add(new CASSYRange((CASSYRanges.Box1V | CASSYRanges.SD2), 2, -1, 1, 0.5, 0, Units.Newton));
        Ranges.Add(new CASSYRange((CASSYRanges.Box0V3 | CASSYRanges.SD2), 2, -0.3, 0.3, 0.1, 1, Units.Newton));
        Ranges.Add(new CASSYRange((CASSYRanges.Box0V1 | CASSYRanges.SD2), 2, -0.1, 0.1, 0.05, 1, Units.Newton));
        Ranges.Add(new CASSYRange((CASSYRanges.Box0V03 | CASSYRanges.SD2), 2, -0.03, 0.03, 0.01, 2, Units.Newton));
        Ranges.Add(new CASSYRange((CASSYRanges.Box0V01 | CASSYRanges.SD2), 2, -0.01, 0.01, 0.005, 2, Units.Newton));
        // Index 2 starts at ±0.1 N.
        RangeIndex = 2;
      }
    }
    #endregion
  }
}
