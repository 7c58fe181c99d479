/*
 * Models the fixed voltage input of the MicroVoltage CASSY. The constructor takes no AB and passes
 * 0, and SensorBoxName is overridden to return an empty string.
 */
using System.Collections.ObjectModel;

namespace WELVAVEX.Api.IOs
{
  public class MBox52811 : CASSYIO
  {
    private CASSYQuantity quantityU;

    public CASSYQuantity QuantityU { get { return quantityU; } }

    public override string SensorBoxName
    {
      get { return ""; }
    }

    public override ReadOnlyCollection<CASSYTypes> CompatibleCASSYs
    {
      get { return GetCASSYTypesCollection(CASSYTypes.MicroVoltage); }
    }

    public MBox52811(CASSY cassy)
      : base(cassy, 0, 52811)
    {
      quantityU = new U52811(this);
      AddConfiguration(quantityU);
    }

    #region Quantities

    private class U52811 : CASSYQuantity, IAutoRange, IRmsMeasurement, ITare
    {
      public Tare Tare { get { return Tare.ToZero; } }

      public void DoTare()
      {
        DoOffsetCompensation();
      }

      public override bool IsFastOscilloscopeChannel { get { return true; } }

      public U52811(CASSYIO input)
        : base(input, "Voltage", "U")
      {
        // All three ranges share one factor, derived from v1 and v0 after both are divided by
        // 1.011. Worked through: (5.544/1.011)/2/30.72*1000/68 gives about 1.3125.
        double v1 = 3.3, v0 = -2.244;
        // correct for specific CASSY
        v1 = v1 / 1.011;
        v0 = v0 / 1.011;
        // real ranges
        Ranges.Add(new CASSYRange(CASSYRanges.U30V, ((v1 - v0) / 2.0 / 30.72 * 1000 / 68), -30, 30, 10, 2, Units.Volt));
        // The ±10 V range reuses the U30V code of the range before it, so the two differ only in
        // their limits and the remaining arguments.
        Ranges.Add(new CASSYRange(CASSYRanges.U30V, ((v1 - v0) / 2.0 / 30.72 * 1000 / 68), -10, 10, 5, 2, Units.Volt));
        Ranges.Add(new CASSYRange(CASSYRanges.U3V, ((v1 - v0) / 2.0 / 30.72 * 1000 / 68), -3, 3, 1, 3, Units.Volt));
      }
    }
    #endregion
  }
}
