/*
 * Models a force box that also reports an acceleration quantity, described as a=F/m. Both
 * quantities use the same five hardware codes in the same order, Box1V down to Box0V01, each with
 * SD2. They differ in factor, 100 for force and 2272.7 for acceleration, and in their limits. The
 * constructor creates and registers them, force first, and each one tares to zero by DAC
 * compensation.
 */
using System.Collections.ObjectModel;

namespace WELVAVEX.Api.IOs
{
  public class MBox524042 : CASSYIO
  {
    private CASSYQuantity quantityF;
    private CASSYQuantity quantityA;

    public CASSYQuantity QuantityF { get { return quantityF; } }

    public CASSYQuantity QuantityA { get { return quantityA; } }

    public override ReadOnlyCollection<CASSYTypes> CompatibleCASSYs
    {
      get { return GetCASSYTypesCollection(SensorsPocketMobileCollection, CASSYTypes.UmiP); }
    }

    /// <summary>
    /// Overrides the base default oscilloscope interval with 0.05 for this box.
    /// </summary>
    internal override double DefaultOscilloscopeInterval
    {
      get { return 0.05; }
    }

    public MBox524042(CASSY cassy, int ab)
      : base(cassy, ab, 524042)
    {
      quantityF = new F524042(this);
      quantityA = new a524042(this);
      AddConfiguration(quantityF);
      AddConfiguration(quantityA);
    }

    #region Quantities

    /// <summary>
    /// Force ranges run from ±50 N down to ±0.5 N. No RangeIndex is set here, so the base class
    /// decides the starting range.
    /// </summary>
    private class F524042 : CASSYQuantity, IAutoRange, ITare
    {
      public Tare Tare { get { return Tare.ToZero; } }

      public void DoTare()
      {
        DoDacCompensation(47);
      }

      public override bool MeasurementOriginOfInput { get { return true; } }
      public override bool IsFastOscilloscopeChannel { get { return true; } }

      public F524042(CASSYIO input)
        : base(input, "Force", "F")
      {
        Ranges.Add(new CASSYRange((CASSYRanges.Box1V | CASSYRanges.SD2), 100, -50, 50, 25, 1, Units.Newton));
        Ranges.Add(new CASSYRange((CASSYRanges.Box0V3 | CASSYRanges.SD2), 100, -15, 15, 5, 2, Units.Newton));
        Ranges.Add(new CASSYRange((CASSYRanges.Box0V1 | CASSYRanges.SD2), 100, -5, 5, 2.5, 2, Units.Newton));
        Ranges.Add(new CASSYRange((CASSYRanges.Box0V03 | CASSYRanges.SD2), 100, -1.5, 1.5, 0.5, 3, Units.Newton));
        Ranges.Add(new CASSYRange((CASSYRanges.Box0V01 | CASSYRanges.SD2), 100, -0.5, 0.5, 0.25, 3, Units.Newton));
      }
    }

    private class a524042 : CASSYQuantity, IAutoRange, ITare
    {
      public Tare Tare { get { return Tare.ToZero; } }

      public void DoTare()
      {
        DoDacCompensation(47);
      }

      public override bool MeasurementOriginOfInput { get { return true; } }
      public override bool IsFastOscilloscopeChannel { get { return true; } }

      /// <summary>
      /// Example: the fourth entry pairs Box0V03 | SD2 with ±1.5 N for force and with ±30 m/s² for
      /// acceleration.
      /// </summary>
      public a524042(CASSYIO input)
        : base(input, "Acceleration", "a", "a=F/m")
      {
        Ranges.Add(new CASSYRange((CASSYRanges.Box1V | CASSYRanges.SD2), 2272.7, -1000, 1000, 500, 0, Units.MeterPerSecond2));
        Ranges.Add(new CASSYRange((CASSYRanges.Box0V3 | CASSYRanges.SD2), 2272.7, -300, 300, 100, 1, Units.MeterPerSecond2));
        Ranges.Add(new CASSYRange((CASSYRanges.Box0V1 | CASSYRanges.SD2), 2272.7, -100, 100, 50, 1, Units.MeterPerSecond2));
        Ranges.Add(new CASSYRange((CASSYRanges.Box0V03 | CASSYRanges.SD2), 2272.7, -30, 30, 10, 2, Units.MeterPerSecond2));
        Ranges.Add(new CASSYRange((CASSYRanges.Box0V01 | CASSYRanges.SD2), 2272.7, -10, 10, 5, 2, Units.MeterPerSecond2));
        // Index 4 starts acceleration at its narrowest range, ±10 m/s², while force starts
        // wherever the base class puts it.
        RangeIndex = 4;
      }
    }
    #endregion
  }
}
