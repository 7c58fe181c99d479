/*
 * Models a box with voltage and current quantities whose behaviour depends on how many of them are
 * selected and on the class of the CASSY carrying the box. With at most one selected, the base
 * compatibility rules apply over SensorsPocketMobileUmisCollection. With both selected, only
 * Pocket and Pocket2 are accepted. The nested quantities read Input.SelectedQuantities and
 * CASSY.CASSYClassType on every get, so their symbol, AB and fast-oscilloscope flag can change
 * after construction.
 */
using System;
using System.Collections.ObjectModel;

namespace WELVAVEX.Api.IOs
{
  public class MBox5240621 : CASSYIO
  {
    private CASSYQuantity quantityU;
    private CASSYQuantity quantityI;

    public CASSYQuantity QuantityU
    {
      get { return quantityU; }
    }

    public CASSYQuantity QuantityI
    {
      get { return quantityI; }
    }

    public override ReadOnlyCollection<CASSYTypes> CompatibleCASSYs
    {
      get { return SensorsPocketMobileUmisCollection; }
    }

    internal override bool IsCompatibleTo(CASSY compCASSY)
    {
      if (SelectedQuantities.Count <= 1)
        return base.IsCompatibleTo(compCASSY);
      else
        return (compCASSY.CASSYClassType == CASSYTypes.Pocket || compCASSY.CASSYClassType == CASSYTypes.Pocket2);
    }

    public MBox5240621(CASSY cassy, int ab)
      : base(cassy, ab, 5240621)
    {
      quantityU = new U5240621(this);
      quantityI = new I5240621(this);
      AddConfiguration(quantityU);
      AddConfiguration(quantityI);
    }

    #region Quantities
    private class U5240621 : CASSYQuantity, IAutoRange, IRmsMeasurement, ITare
    {
      public Tare Tare { get { return Tare.ToZero; } }

      public void DoTare()
      {
        DoOffsetCompensation();
      }

      public override string Symbol
      {
        get
        {
          // On a Sensor2 the symbol gains a prime, so U becomes U'.
          if (CASSY.CASSYClassType == CASSYTypes.Sensor2)
            return base.Symbol + "'";
          else
            return base.Symbol;
        }
      }

      public override bool MeasurementOriginOfInput
      {
        get { return true; }
      }

      public override bool IsFastOscilloscopeChannel
      {
        // The quantity is fast only while fewer than two quantities are selected or the CASSY is a
        // Pocket or Pocket2. Selecting both quantities on any other class turns this off for both
        // of them.
        get { return (Input.SelectedQuantities.Count < 2 || CASSY.CASSYClassType == CASSYTypes.Pocket || CASSY.CASSYClassType == CASSYTypes.Pocket2); }
      }

      public U5240621(CASSYIO input)
        : base(input, "Voltage", "U")
      {
        // Six voltage ranges share the factor 33.33 and run from ±30 V down to ±0.1 V. Index 1
        // starts at ±10 V.
        Ranges.Add(new CASSYRange(CASSYRanges.Box1V, 33.33, -30, 30, 10, 2, Units.Volt));
        Ranges.Add(new CASSYRange(CASSYRanges.Box0V3, 33.33, -10, 10, 5, 2, Units.Volt));
        Ranges.Add(new CASSYRange(CASSYRanges.Box0V1, 33.33, -3, 3, 1, 3, Units.Volt));
        Ranges.Add(new CASSYRange(CASSYRanges.Box0V03, 33.33, -1, 1, 0.5, 3, Units.Volt));
        Ranges.Add(new CASSYRange(CASSYRanges.Box0V01, 33.33, -0.3, 0.3, 0.1, 4, Units.Volt));
        Ranges.Add(new CASSYRange(CASSYRanges.Box0V003, 33.33, -0.1, 0.1, 0.05, 4, Units.Volt));
        RangeIndex = 1;
      }
    }

    private class I5240621 : CASSYQuantity, IAutoRange, IRmsMeasurement, ITare
    {
      public Tare Tare { get { return Tare.ToZero; } }

      public void DoTare()
      {
        DoOffsetCompensation();
      }

      /// <summary>
      /// On a Pocket or Pocket2 the current reports AB 1 whatever the input's own AB is. On any
      /// other class it uses the inherited value.
      /// </summary>
      public override int AB
      {
        get
        {
          if (CASSY.CASSYClassType == CASSYTypes.Pocket || CASSY.CASSYClassType == CASSYTypes.Pocket2)
            return 1;
          else
            return base.AB;
        }
      }

      public override string Symbol
      {
        get
        {
          if (CASSY.CASSYClassType == CASSYTypes.Sensor2)
            return base.Symbol + "'";
          else
            return base.Symbol;
        }
      }

      public override bool MeasurementOriginOfInput
      {
        get { return true; }
      }

      public override bool IsFastOscilloscopeChannel
      {
        get { return (Input.SelectedQuantities.Count < 2 || CASSY.CASSYClassType == CASSYTypes.Pocket || CASSY.CASSYClassType == CASSYTypes.Pocket2); }
      }

      public I5240621(CASSYIO input)
        : base(input, "Current", "I")
      {
        // The current ranges add the SD0 bit to each Box code and share the factor 3.333. Index 1
        // starts at ±1 A.
        Ranges.Add(new CASSYRange(CASSYRanges.Box1V | CASSYRanges.SD0, 3.333, -3, 3, 1, 3, Units.Ampere));
        Ranges.Add(new CASSYRange(CASSYRanges.Box0V3 | CASSYRanges.SD0, 3.333, -1, 1, 0.5, 3, Units.Ampere));
        Ranges.Add(new CASSYRange(CASSYRanges.Box0V1 | CASSYRanges.SD0, 3.333, -0.3, 0.3, 0.1, 4, Units.Ampere));
        Ranges.Add(new CASSYRange(CASSYRanges.Box0V03 | CASSYRanges.SD0, 3.333, -0.1, 0.1, 0.05, 4, Units.Ampere));
        RangeIndex = 1;
      }
    }
    #endregion
  }
}
