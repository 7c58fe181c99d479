/*
 * Describes a sensor input for the Sensor2 class of CASSY that offers a voltage quantity and, on
 * the input whose AB is 0, a current quantity as well. The constructor creates each quantity and
 * registers it with AddConfiguration. Each quantity fills its own list of ranges. The public
 * getters then hand out those same registered objects.
 */
using System.Collections.ObjectModel;

namespace WELVAVEX.Api.IOs
{
  public class MBox524013 : CASSYIO
  {
    private CASSYQuantity quantityU;
    private CASSYQuantity quantityIA;

    public CASSYQuantity QuantityU { get { return quantityU; } }

    public CASSYQuantity QuantityIA { get { return quantityIA; } }

    /// <summary>
    /// Only Sensor2 is listed here, whereas most boxes in this folder draw on
    /// SensorsPocketMobileCollection.
    /// </summary>
    public override ReadOnlyCollection<CASSYTypes> CompatibleCASSYs
    {
      get { return GetCASSYTypesCollection(CASSYTypes.Sensor2); }
    }

    /// <summary>
    /// On any AB other than 0, quantityIA is never assigned, so QuantityIA returns null and only
    /// the voltage quantity is registered.
    /// </summary>
    public MBox524013(CASSY cassy, int ab)
      : base(cassy, ab, 0)
    {
      quantityU = new U524013(this);
      AddConfiguration(quantityU);

      if (AB == 0)
      {
        quantityIA = new I524013(this);
        AddConfiguration(quantityIA);
      }
    }

    #region Quantities

    /// <summary>
    /// Eight voltage ranges, widest first. RangeIndex 3 selects the ±10 V entry, counting from
    /// zero, so the list must be filled before the index is set.
    /// </summary>
    private class U524013 : CASSYQuantity, IAutoRange, IRmsMeasurement
    {
      public override bool MeasurementOriginOfInput { get { return true; } }
      public override bool IsFastOscilloscopeChannel { get { return true; } }

      public U524013(CASSYIO input)
        : base(input, "Voltage", "U")
      {
        Ranges.Add(new CASSYRange(CASSYRanges.U250V, 1, -250, 250, 100, 1, Units.Volt));
        Ranges.Add(new CASSYRange(CASSYRanges.U100V, 1, -100, 100, 50, 1, Units.Volt));
        Ranges.Add(new CASSYRange(CASSYRanges.U30V, 1, -30, 30, 10, 2, Units.Volt));
        Ranges.Add(new CASSYRange(CASSYRanges.U10V, 1, -10, 10, 5, 2, Units.Volt));
        Ranges.Add(new CASSYRange(CASSYRanges.U3V, 1, -3, 3, 1, 3, Units.Volt));
        Ranges.Add(new CASSYRange(CASSYRanges.U1V, 1, -1, 1, 0.5, 3, Units.Volt));
        Ranges.Add(new CASSYRange(CASSYRanges.U0V3, 1, -0.3, 0.3, 0.1, 4, Units.Volt));
        Ranges.Add(new CASSYRange(CASSYRanges.U0V1, 1, -0.1, 0.1, 0.05, 4, Units.Volt));
        RangeIndex = 3;
      }
    }

    /// <summary>
    /// Five current ranges, from ±3 A down to ±0.03 A. RangeIndex 1 starts this quantity at ±1 A.
    /// </summary>
    private class I524013 : CASSYQuantity, IAutoRange, IRmsMeasurement
    {
      public override bool MeasurementOriginOfInput { get { return true; } }
      public override bool IsFastOscilloscopeChannel { get { return true; } }

      public I524013(CASSYIO input)
        : base(input, "Current", "I")
      {
        Ranges.Add(new CASSYRange(CASSYRanges.I3A, 1, -3, 3, 1, 3, Units.Ampere));
        Ranges.Add(new CASSYRange(CASSYRanges.I1A, 1, -1, 1, 0.5, 3, Units.Ampere));
        Ranges.Add(new CASSYRange(CASSYRanges.I0A3, 1, -0.3, 0.3, 0.1, 4, Units.Ampere));
        Ranges.Add(new CASSYRange(CASSYRanges.I0A1, 1, -0.1, 0.1, 0.05, 4, Units.Ampere));
        Ranges.Add(new CASSYRange(CASSYRanges.I0A03, 1, -0.03, 0.03, 0.01, 5, Units.Ampere));
        RangeIndex = 1;
      }
    }

    #endregion
  }
}
