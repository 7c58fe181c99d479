using System;
using System.Collections.Generic;

namespace WELVAVEX.Api.IOs
{
  /// <summary>
  /// Wrapper for a CASSY acceleration measured with interruptor assembly.
  /// </summary>
  internal abstract class CASSYAccelerationTimerQuantity : CASSYQuantity, IRangeMax, IOrigin
  {
    #region CASSYAccelerationTimerQuantity declarations

    /// <summary>
    /// NaN after InitRange, so the first time reading always counts as new.
    /// </summary>
    private double lastTimeE;

    #endregion

    #region Properties

    /// <summary>
    /// Gets the velocity quantity the back interruptor assembly.
    /// </summary>
    public abstract CASSYQuantity QuantityVE
    {
      get;
    }

    /// <summary>
    /// Gets the velocity quantity the front interruptor assembly.
    /// </summary>
    public abstract CASSYQuantity QuantityVF
    {
      get;
    }

    /// <summary>
    /// Gets the time quantity the back interruptor assembly.
    /// </summary>
    public abstract CASSYQuantity QuantityTimeE
    {
      get;
    }

    /// <summary>
    /// Gets the time quantity the front interruptor assembly.
    /// </summary>
    public abstract CASSYQuantity QuantityTimeF
    {
      get;
    }

    /// <summary>
    /// Gets or sets the maximum of the range.
    /// </summary>
    public double RangeMax
    {
      get { return Range.Max; }
      // The range is symmetric around zero, e.g. 2 gives -2..2 with precision 0.04. Non-positive
      // values are ignored.
      set { if (value > 0) { Range.Min = -value; Range.Max = value; Range.Precision = Range.Width / 100; } }
    }

    /// <summary>
    /// Gets a value indicating whether the quantity is a slow oscilloscope channel.
    /// </summary>
    public override bool IsSlowOscilloscopeChannel
    {
      get { return false; }
    }

    /// <summary>
    /// Gets a value indicating whether the quantity is a fast oscilloscope channel.
    /// </summary>
    public override bool IsFastOscilloscopeChannel
    {
      get { return true; }
    }

    /// <summary>
    /// Gets a value indicating whether the quantity can be used for triggering the analog input A.
    /// </summary>
    public override bool IsAnalogTriggerChannel
    {
      get { return false; }
    }

    /// <summary>
    /// Gets a value indicating whether the quantity can be used for triggering the digital input X1.
    /// </summary>
    public override bool IsDigitalTriggerChannel
    {
      get { return false; }
    }

    /// <summary>
    /// Gets the default x axis quantity.
    /// </summary>
    public override WELVAVEX.Components.IQuantity DefaultXQuantity
    {
      get { return QuantityTimeF; }
    }

    #endregion

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the CASSYAccelerationTimerQuantity class.
    /// </summary>
    public CASSYAccelerationTimerQuantity(CASSYIO input, string name, string symbol, string comment)
      : base(input, Properties.Resources.QuantityAcceleration, "a", comment)
    {
      Ranges.Add(new CASSYRange(CASSYRanges.Unchanged, 1, -1, 1, .5, 2, Units.MeterPerSecond2));
    }

    #endregion

    #region Methods

    internal override void InitRange()
    {
      lastTimeE = double.NaN;
    }

    internal override void SetMeasuredValue()
    {
      double velocityE = QuantityVE.Value;
      double velocityF = QuantityVF.Value;
      double timeE = QuantityTimeE.Value;
      double timeF = QuantityTimeF.Value;

      // A new back-barrier time starts a new passage and clears the previous acceleration.
      if (timeE != lastTimeE)
      {
        MeasuredValue = double.NaN;
        lastTimeE = timeE;
      }

      // Computed only once per passage and only after the front barrier is passed later than the
      // back one, e.g. (1.5 - 0.5) / (2.0 - 1.0) = 1.
      if (timeF > timeE && double.IsNaN(MeasuredValue))
        MeasuredValue = (velocityF - velocityE) / (timeF - timeE);
    }

    internal override OscilloscopeStates SetOscilloscopeValues(IOscilloscope triggeringOscilloscope)
    {
      List<double> velocityE = QuantityVE.values;
      List<double> velocityF = QuantityVF.values;
      List<double> timeE = QuantityTimeE.values;
      List<double> timeF = QuantityTimeF.values;

      // Starts at the number of values already computed and extends only to the shortest of the
      // four source lists, so each index is computed once after all its inputs exist.
      for (int i = values.Count, J = Math.Min(velocityE.Count, Math.Min(velocityF.Count, Math.Min(timeE.Count, timeF.Count))); i < J; i++)
        values.Add((velocityF[i] - velocityE[i]) / (timeF[i] - timeE[i]));

      // Always reports Stopped; this quantity only derives from the velocity and time lists.
      return OscilloscopeStates.Stopped;
    }

    #endregion
  }

  /// <summary>
  /// Wrapper for a CASSY acceleration measured with interruptor assembly.
  /// </summary>
  internal abstract class CASSYAccelerationTimerQuantity<TInputClass> : CASSYAccelerationTimerQuantity where TInputClass : CASSYIO
  {
    private TInputClass input;

    #region Properties

    /// <summary>
    /// Gets the parent input of the quantity.
    /// </summary>
    public TInputClass Input
    {
      get { return input; }
    }

    #endregion

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the CASSYAccelerationTimerQuantity class.
    /// </summary>
    protected CASSYAccelerationTimerQuantity(TInputClass input, string name, string symbol) : this(input, name, symbol, "")
    {
    }

    /// <summary>
    /// Initializes a new instance of the CASSYAccelerationTimerQuantity class.
    /// </summary>
    protected CASSYAccelerationTimerQuantity(TInputClass input, string name, string symbol, string comment) :
      base(input, name, symbol, comment)
    {
      this.input = input;
    }

    #endregion
  }
}
