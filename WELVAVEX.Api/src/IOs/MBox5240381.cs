/*
 * Models a box that offers two magnetic flux quantities, tangential and axial, both built from the
 * same nested class. The axial flag chooses which bit, Pot1 or Pot0, is ORed into every range
 * code, and it also sets the description suffix. The constructor registers both quantities, the
 * tangential one first.
 */
using System.Collections.ObjectModel;

namespace WELVAVEX.Api.IOs
{
  public class MBox5240381 : CASSYIO
  {
    private CASSYQuantity quantityBT;
    private CASSYQuantity quantityBA;

    public CASSYQuantity QuantityBT { get { return quantityBT; } }

    public CASSYQuantity QuantityBA { get { return quantityBA; } }

    public override ReadOnlyCollection<CASSYTypes> CompatibleCASSYs
    {
      get { return GetCASSYTypesCollection(SensorsPocketMobileCollection, CASSYTypes.UmiP); }
    }

    public MBox5240381(CASSY cassy, int ab)
      : base(cassy, ab, 5240381)
    {
      quantityBT = new B5240381(this, false);
      quantityBA = new B5240381(this, true);
      AddConfiguration(quantityBT);
      AddConfiguration(quantityBA);
    }

    #region Quantities

    private class B5240381 : CASSYQuantity, IAutoRange, IRmsMeasurement, ITare
    {
      public Tare Tare { get { return Tare.ToZero; } }

      /// <summary>
      /// Taring aims at zero by calling DoDacCompensation with 47, the same argument that
      /// MBox524042 and the other flux boxes pass.
      /// </summary>
      public void DoTare()
      {
        DoDacCompensation(47);
      }

      public override bool MeasurementOriginOfInput { get { return true; } }
      public override bool IsFastOscilloscopeChannel { get { return true; } }

      public B5240381(CASSYIO input, bool axial)
        : base(input, "Magnetic Flux", "B", axial ? "axial" : "tang.")
      {
        // Example: with axial true the ±1 T range gets Box1V | Pot1, and with axial false it gets
        // Box1V | Pot0.
        CASSYRanges p = axial ? CASSYRanges.Pot1 : CASSYRanges.Pot0;

        Ranges.Add(new CASSYRange((CASSYRanges.Box1V | p), 1, -1, 1, 0.5, 3, Units.Tesla));
        Ranges.Add(new CASSYRange((CASSYRanges.Box0V3 | p), 1, -0.3, 0.3, 0.1, 4, Units.Tesla));
        Ranges.Add(new CASSYRange((CASSYRanges.Box0V1 | p), 1, -0.1, 0.1, 0.05, 4, Units.Tesla));
        Ranges.Add(new CASSYRange((CASSYRanges.Box0V03 | p), 1, -0.03, 0.03, 0.01, 5, Units.Tesla));
        Ranges.Add(new CASSYRange((CASSYRanges.Box0V01 | p), 1, -0.01, 0.01, 0.005, 5, Units.Tesla));
        // Index 3 starts both quantities at ±0.03 T.
        RangeIndex = 3;
      }
    }
    #endregion
  }
}
