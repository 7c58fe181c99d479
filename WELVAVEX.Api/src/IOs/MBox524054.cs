/*
 * Models a voltage box with four ranges, from ±8 V down to ±0.3 V. Each range uses a plain Box
 * code with factor 10 and no SD bit.
 */
using System.Collections.ObjectModel;

namespace WELVAVEX.Api.IOs
{
  public class MBox524054 : CASSYIO
  {
    private CASSYQuantity quantityU;

    public CASSYQuantity QuantityU { get { return quantityU; } }

    public override ReadOnlyCollection<CASSYTypes> CompatibleCASSYs
    {
      get { return SensorsPocketMobileCollection; }
    }

    public MBox524054(CASSY cassy, int ab)
      : base(cassy, ab, 524054)
    {
      quantityU = new U524054(this);
      AddConfiguration(quantityU);
    }

    #region Quantities

    /// <summary>
    /// Implements only IAutoRange, so there is no tare and no RMS measurement. It sets no
    /// RangeIndex, leaving the starting range to the base class.
    /// </summary>
    private class U524054 : CASSYQuantity, IAutoRange
    {
      public override bool IsFastOscilloscopeChannel { get { return true; } }

      public U524054(CASSYIO input)
        : base(input, "Voltage", "U")
      {
        Ranges.Add(new CASSYRange((CASSYRanges.Box1V), 10, -8, 8, 5, 2, Units.Volt));
        Ranges.Add(new CASSYRange((CASSYRanges.Box0V3), 10, -3, 3, 1, 3, Units.Volt));
        Ranges.Add(new CASSYRange((CASSYRanges.Box0V1), 10, -1, 1, 0.5, 3, Units.Volt));
        Ranges.Add(new CASSYRange((CASSYRanges.Box0V03), 10, -0.3, 0.3, 0.1, 4, Units.Volt));
      }
    }
    #endregion
  }
}
