/*
 * Models a voltage-only box with no tare. Its five ranges reach down to ±1 mV by pairing a Box
 * gain code with an SD2, SD20 or SD21 bit.
 */
using System.Collections.ObjectModel;

namespace WELVAVEX.Api.IOs
{
  public class MBox524040 : CASSYIO
  {
    private CASSYQuantity quantityU;

    public CASSYQuantity QuantityU { get { return quantityU; } }

    public override ReadOnlyCollection<CASSYTypes> CompatibleCASSYs
    {
      get { return SensorsPocketMobileCollection; }
    }

    public MBox524040(CASSY cassy, int ab)
      : base(cassy, ab, 524040)
    {
      quantityU = new U524040(this);
      AddConfiguration(quantityU);
    }

    #region Quantities

    private class U524040 : CASSYQuantity, IAutoRange
    {
      public override bool IsFastOscilloscopeChannel { get { return true; } }

      public U524040(CASSYIO input)
        : base(input, "Voltage", "U")
      {
        // The factor drops tenfold each time the SD bit changes: 0.1 with SD2, 0.01 with SD20 and
        // 0.001 with SD21. Within each SD step, Box1V or Box0V3 picks between two ranges.
        Ranges.Add(new CASSYRange((CASSYRanges.Box1V | CASSYRanges.SD2), 0.1, -0.1, 0.1, 0.05, 4, Units.Volt));
        Ranges.Add(new CASSYRange((CASSYRanges.Box0V3 | CASSYRanges.SD2), 0.1, -0.03, 0.03, 0.01, 5, Units.Volt));
        Ranges.Add(new CASSYRange((CASSYRanges.Box1V | CASSYRanges.SD20), 0.01, -0.01, 0.01, 0.005, 5, Units.Volt));
        Ranges.Add(new CASSYRange((CASSYRanges.Box0V3 | CASSYRanges.SD20), 0.01, -0.003, 0.003, 0.001, 6, Units.Volt));
        Ranges.Add(new CASSYRange((CASSYRanges.Box1V | CASSYRanges.SD21), 0.001, -0.001, 0.001, 0.0005, 6, Units.Volt));
        // Index 2 selects ±0.01 V, the Box1V | SD20 entry.
        RangeIndex = 2;
      }
    }
    #endregion
  }
}
