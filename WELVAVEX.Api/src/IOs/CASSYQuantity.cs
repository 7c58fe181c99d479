using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using WELVAVEX.Components;

namespace WELVAVEX.Api.IOs
{
  /// <summary>
  /// An input or induced quantity.
  /// </summary>
  /// <remarks>
  /// <para>An input quantity represents a source which measures a physical quantity as voltage U or current I.</para>
  /// <para>An induced quantity is calculated from the value of an other input or induced quantity and a value which is freely user-definable. Induced quantities may built a hierarchical structure.</para>
  /// </remarks>
  public abstract class CASSYQuantity : ICASSYQuantity, IQuantity, IText, ISelectedTreeNode
  {
    /// <summary>
    /// Gets the type of the calibration.
    /// </summary>
    /// <value>The type of the calibration.</value>
    internal virtual CalibrationType CalibrationType
    { get { return CalibrationType.None; } }


    internal virtual bool DefaultOpen
    { get { return true; } }


    CASSYIO input;

    /// <summary>
    /// Gets the type of this quantity according to the <see cref="IOs.QuantityType"/> enumeration.
    /// </summary>
    /// <value>The quantity type.</value>
    public virtual QuantityType QuantityType
    { get { return QuantityType.Input; } }


    /// <summary>
    /// Gets the associated input or output.
    /// </summary>
    /// <value>The associated input or output.</value>
    public CASSYIO Input
    { get { return input; } }

    /// <summary>
    /// Gets the parent CASSY.
    /// </summary>
    /// <value>The parent CASSY.</value>
    public CASSY CASSY
    { get { return Input.CASSY; } }

    internal ITimer TimerCASSY
    { get { return Input.TimerCASSY; } }

    internal ITimer2 TimerCASSY2
    { get { return Input.TimerCASSY2; } }

    internal IOscilloscope OscilloscopeCASSY
    { get { return Input.OscilloscopeCASSY; } }

    internal IOscilloscope2 OscilloscopeCASSY2
    { get { return Input.OscilloscopeCASSY2; } }

    double oscilloscopeInterval;

    internal double OscilloscopeInterval
    { get { return oscilloscopeInterval; } }

    int pretriggerCount;

    /// <summary>
    /// Gets the number of pretrigger values of the current or last oscilloscope.
    /// </summary>
    internal int PretriggerCount
    { get { return pretriggerCount; } }

    int oscilloscopeCount;

    /// <summary>
    /// Gets the number of values of the current or last oscilloscope.
    /// </summary>
    internal int OscilloscopeCount
    { get { return oscilloscopeCount; } }

    /// <summary>
    /// Gets clamp input A (1) or input B (2).
    /// </summary>
    /// <value>The clamp input A (1) or input B (2).</value>
    public virtual int AB
    { get { return Input.AB; } }


    /// <summary>
    /// Gets the long name of this quantity in the current culture.
    /// </summary>
    /// <value>The long name.</value>
    public string Name
    { get { return this.name; } }

    /// <summary>
    /// Gets the symbol of this quantity including a trailing "1" or "2" for input A/B.
    /// </summary>
    /// <value>The symbol.</value>
    public virtual string Symbol
    { get { return GetSymbol(); } }

    /// <summary>
    /// Gets the comment.
    /// </summary>
    /// <remarks>The comment is defined by the language-specific comment file shipped with CASSY Lab 2 and AviX. If a (user interface) language is set for which no language-specific comment file is available, comments must be retrieved in the default language (English).</remarks>
    /// <value>The comment.</value>
    public string Comment
    { get { return this.comment; } }

    /// <summary>
    /// Gets the name, symbol, and comment of this quantity.
    /// </summary>
    /// <value>The text.</value>
    public virtual string Text
    { get { return Name + " $" + Symbol + (string.IsNullOrEmpty(Comment) ? "$" : "$ (" + Comment + ")"); } }

    /// <summary>
    /// Gets a tooltip text of this quantity in simplified form.
    /// </summary>
    /// <value>The tooltip text.</value>
    /// <seealso cref="MathString"/>
    /// <seealso cref="MathString.ConvertToToolTipText(string)"/>
    public string ToolTipText
    { get { return MathString.ConvertToToolTipText(Text); } }


    /// <summary>
    /// Determines whether this quantity has been selected for measuring.
    /// </summary>
    /// <value>true if the quantity has been selected for measuring (checked) , false otherwise.</value>
    public bool Selected
    {
      // Selection is held by the input, not by this quantity.
      get { return Input.SelectedQuantities.Contains(this); }
      set
      {
        if (value)
          Input.Select(this, true);
        else
          Input.Unselect(this);
      }
    }
    /// <summary>
    /// Gets a value indicating whether this quantity can be selected under the current circumstances in addition to the selected quantities.
    /// </summary>
    /// <seealso cref="Selected"/>
    public bool SelectableInAddition
    {
      get { return Input.SelectableInAddition(this); }
    }

    bool visible;

    /// <summary>
    /// Determines whether this quantity is visible on the user interface.
    /// </summary>
    /// <value>true if the quantity is visible, false otherwise.</value>
    public bool Visible
    {
      get { return visible; }
      internal set { SetVisible(value); }
    }

    /// <summary>
    /// Gets a value indicating whether the <see cref="Measurement"/> and <see cref="Origin"/> properties are identical with values of the associated input.
    /// </summary>
    /// <value>
    ///   <c>true</c> if the <see cref="Measurement"/> and <see cref="Origin"/> properties are identical with values of the associated input; otherwise, <c>false</c>.
    /// </value>
    public virtual bool MeasurementOriginOfInput
    { get { return false; } }

    Measurement measurement;

    /// <summary>
    /// Gets or sets the measurement for arithmetic mean value, root-mean-square value, peak value, AC mean value, or instantaneous value of the quantity according to the <see cref="IOs.Measurement"/> enumeration.
    /// </summary>
    /// <value>The measurement.</value>
    public Measurement Measurement
    {
      get { return this.measurement; }
      set { SetMeasurement(value); }
    }

    /// <summary>
    /// Gets or sets the factor of the straight line equation which converts the value into an <see cref="Measurement.Rms"/> value for AviX displays.
    /// This value will be ignored unless the Show method of the display interface is called with a value for the parameter openValues which contains a quote ' after the number of displayed values.
    /// </summary>
    /// <value>The RMS factor.</value>
    public virtual double RmsFactor
    { get { return GetRmsFactor(); } }

    /// <summary>
    /// Gets a value indicating whether and the lowest, composite, and highest mean time value are support for another mean time for this quantity.
    /// </summary>
    /// <value>
    ///   <c>true</c> if and the lowest, composite, and highest mean time value are support for another mean time for this quantity; otherwise, <c>false</c>.
    /// </value>
    public bool VariableMeanTime
    { get { return Input.VariableMeanTime; } }

    /// <summary>
    /// Gets or sets the mean time factor, duration of the measuring interval in seconds.
    /// Autoranging requires a VariableMeanTime of this quantity to be false.
    /// </summary>
    /// <value>The mean time.</value>
    public double MeanTime
    {
      get { return Input.MeanTime; }
      set { SetMeanTime(value); }
    }

    Origin origin;

    /// <summary>
    /// Gets or sets the origin of the scale according to the <see cref="IOs.Origin"/> enumeration.
    /// Autoranging must be switched off for origins different than <see cref="Origin.Center"/>.
    /// </summary>
    /// <value>The origin.</value>
    public Origin Origin
    {
      get { return origin; }
      set { SetOrigin(value); }
    }

    Calibration calibration;

    /// <summary>
    /// Gets the calibration status of the current value according to the <see cref="IOs.Calibration"/> enumeration.
    /// </summary>
    /// <value>The calibration.</value>
    public virtual Calibration Calibration
    {
      get { return calibration; }
      internal set { calibration = value; }
    }

    /// <summary>
    /// Gets a value indicating whether the slow oscilloscope should be preferred with oscilloscope times longer than 500 ms per interval even though the fast oscilloscope is supported.
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance prefers the slow oscilloscope; otherwise, <c>false</c>.
    /// </value>
    public virtual bool PreferSlowOscilloscope
    { get { return false; } }

    /// <summary>
    /// Gets a value indicating whether this quantity will be measure by the slow oscilloscope.
    /// </summary>
    /// <value>
    ///   <c>true</c> if is a slow oscilloscope channel; otherwise, <c>false</c>.
    /// </value>
    public virtual bool IsSlowOscilloscopeChannel
    { get { return true; } }

    /// <summary>
    /// Gets a value indicating whether this quantity will be measure by the slow oscilloscope for spectroscopy.
    /// </summary>
    /// <value>
    ///   <c>true</c> if is slow oscilloscope M channel; otherwise, <c>false</c>.
    /// </value>
    public virtual bool IsMcaOscilloscopeChannel
    { get { return false; } }

    /// <summary>
    /// Gets a value indicating whether this quantity will be measure by the fast oscilloscope.
    /// </summary>
    /// <value>
    ///   <c>true</c> if is a fast oscilloscope channel; otherwise, <c>false</c>.
    /// </value>
    public virtual bool IsFastOscilloscopeChannel
    { get { return false; } }

    /// <summary>
    /// Gets a value indicating whether this quantity is supported as analog trigger channel.
    /// </summary>
    /// <value>
    ///   <c>true</c> if is a analog trigger channel; otherwise, <c>false</c>.
    /// </value>
    public virtual bool IsAnalogTriggerChannel
    { get { return true; } }

    /// <summary>
    /// Gets a value indicating whether this quantity is supported as 8-bit digital trigger channel.
    /// </summary>
    /// <value>
    ///   <c>true</c> if is a digital trigger channel; otherwise, <c>false</c>.
    /// </value>
    public virtual bool IsDigitalTriggerChannel
    { get { return false; } }

    /// <summary>
    /// Gets a value indicating whether this quantity is supported as 8-bit digital trigger channel with edge trigger conditions.
    /// </summary>
    /// <value>
    ///   <c>true</c> if is a digital trigger channel supporting edge trigger conditions; otherwise, <c>false</c>.
    /// </value>
    public virtual bool IsEdgeTriggerChannel
    { get { return true; } }

    /// <summary>
    /// Gets a value indicating whether averaging should not be performed on the value which has been read while measuring with the fast oscilloscope.
    /// </summary>
    /// <value>
    ///   <c>true</c> if the value is directly measured using the fast oscilloscope and should be displayed without averaging; otherwise, <c>false</c>.
    /// </value>
    public virtual bool HasConstantFastOscilloscopeValues
    { get { return false; } }

    MeasurementMode oscilloscopeMode;

    /// <summary>
    /// Gets or sets the oscilloscope mode according to the <see cref="MeasurementMode"/> enumeration.
    /// </summary>
    /// <value>The oscilloscope mode.</value>
    public MeasurementMode OscilloscopeMode
    {
      get { return oscilloscopeMode; }
      set { SetOscilloscopeMode(value); }
    }


    EventCollection<CASSYRange> ranges;

    /// <summary>
    /// Gets the collection of available ranges.
    /// </summary>
    /// <value>The ranges.</value>
    public EventCollection<CASSYRange> Ranges
    { get { return ranges; } }

    int rangeIndex;

    /// <summary>
    /// Gets or sets the index of the range.
    /// </summary>
    /// <value>The index of the range.</value>
    public int RangeIndex
    {
      get { return rangeIndex; }
      set { SetRangeIndex(value); }
    }

    /// <summary>
    /// Gets the current range.
    /// </summary>
    /// <value>The range.</value>
    public CASSYRange Range
    { get { return Ranges[RangeIndex]; } }


    /// <summary>
    /// Gets the lower limit of the scale range in the current unit.
    /// </summary>
    /// <value>The lower limit.</value>
    public double Min
    { get { return Range.GetDisplayedMin(Measurement, Origin); } }

    /// <summary>
    /// Gets the upper limit of the scale range in the current unit.
    /// </summary>
    /// <value>The upper limit.</value>
    public double Max
    { get { return Range.GetDisplayedMax(Measurement, Origin); } }

    /// <summary>
    /// Gets the scale in the current unit.
    /// </summary>
    /// <value>The scale.</value>
    public double Scale
    { get { return Range.Scale; } }

    /// <summary>
    /// Gets the number of digits after the decimal point for the value display.
    /// </summary>
    /// <value>The number of digits after the decimal point.</value>
    public int Dec
    { get { return Range.Dec; } }

    /// <summary>
    /// Gets a value indicating whether the number of digits after the decimal point is the same for all quantities.
    /// </summary>
    /// <value>
    ///   <c>true</c> if the values use the same number of digits after the decimal point; otherwise, <c>false</c>.
    /// </value>
    public bool DecForAll
    { get { return false; } }

    /// <summary>
    /// Gets the current unit of the current range.
    /// </summary>
    /// <value>The unit.</value>
    public string Unit
    { get { return Range.Unit; } }

    /// <summary>
    /// Gets a value indicating whether this quantity is a sensor quantity with a <see cref="SensorMI"/> equipped box.
    /// </summary>
    /// <value>
    ///   <c>true</c> if this quantity is a sensor; otherwise, <c>false</c>.
    /// </value>
    public bool IsSensor
    { get { return (Range.Range1 & CASSYRanges.U10VB) == 0; } }

    /// <summary>
    /// Gets the trigger bits to wait for when performing a basic trigger or FFT trigger condition of a given range.
    /// </summary>
    public virtual TriggerBits TriggerBits
    {
      get
      {
        // Sensor ranges, those without the U10VB bit, use the sensor trigger bits.
        if (IsSensor)
          return (AB != 0) ? TriggerBits.SensorB : TriggerBits.SensorA;
        else
          return (AB != 0) ? TriggerBits.InputB : TriggerBits.InputA;
      }
    }

    double measuredValue;

    /// <summary>
    /// Gets or sets the measured value.
    /// </summary>
    /// <value>The measured value.</value>
    public double MeasuredValue
    {
      get { return this.measuredValue; }
      set { SetMeasuredValue(value); }
    }

    /// <summary>
    /// Gets the measured value after linear conversion. This is the value which will be displayed.
    /// The <see cref="Factor"/> and <see cref="Offset"/> properties of the linear conversion are defined in the <see cref="CASSYQuantity"/> class.
    /// </summary>
    /// <value>The value after linear conversion.</value>
    public virtual double Value
    { get { return MeasuredValue * Factor + Offset; } }

    /// <summary>
    /// Gets a value indicating whether the <see cref="Value"/> property has a valid value.
    /// </summary>
    /// <value>
    ///   <c>true</c> if the <see cref="Value"/> property has a valid value; otherwise, <c>false</c>.
    /// </value>
    public bool ValueValid
    { get { return !Double.IsNaN(Value) && !Double.IsInfinity(Value); } }

    internal List<double> pretriggerValues;
    internal List<double> values;
    ReadOnlyCollection<double> valuesReadOnlyCollection;

    /// <summary>
    /// Gets the values measured by the last oscilloscope.
    /// </summary>
    /// <value>The oscilloscope values.</value>
    public ReadOnlyCollection<double> Values
    { get { return valuesReadOnlyCollection; } }

    /// <summary>
    /// Returns an array with the same data as stored in <see cref="Values"/>.
    /// </summary>
    /// <returns>An array with values.</returns>
    public double[] GetValues()
    {
      return GetValues(values.Count);
    }

    /// <summary>
    /// Returns an array with the same data as the first values stored in <see cref="Values"/>.
    /// The number of elements retrieved is the lesser of maxCount and the actual number of values present in <see cref="Values"/>.
    /// </summary>
    /// <param name="maxCount">The maximal number of values queried.</param>
    /// <returns>An array with values.</returns>
    public double[] GetValues(int maxCount)
    {
      // maxCount must not be negative, or the array creation throws. The result is a copy that
      // later changes to values do not affect.
      double[] values = new double[Math.Min(this.values.Count, maxCount)];
      for (int i = 0; i < values.Length; i++)
        values[i] = this.values[i];
      return values;
    }

    /// <summary>
    /// Gets the default x quantity for this quantity which will be used by FFT, spectroscopy M/k and GETSIG.
    /// </summary>
    /// <value>The default x quantity.</value>
    public virtual IQuantity DefaultXQuantity
    { get { return null; } }

    /// <summary>
    /// Gets a value indicating whether this quantity is an <see cref="Fft"/> quantity.
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance is an FFT quantity; otherwise, <c>false</c>.
    /// </value>
    public bool IsFft
    { get { return false; } }

    /// <summary>
    /// Gets a value indicating whether this quantity is an <see cref="M"/> quantity for the energy axis.
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance is an M quantity for the energy axis; otherwise, <c>false</c>.
    /// </value>
    public virtual bool IsMcaX
    { get { return false; } }

    /// <summary>
    /// Gets a value indicating whether this quantity is an <see cref="M"/> quantity for the counts axis.
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance is an M quantity for the counts axis; otherwise, <c>false</c>.
    /// </value>
    public virtual bool IsMcaY
    { get { return false; } }

    /// <summary>
    /// Gets a value indicating whether this quantity is a <see cref="Parameter"/> quantity.
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance is a parameter; otherwise, <c>false</c>.
    /// </value>
    public bool IsManualParameter
    { get { return false; } }

    /// <summary>
    /// Gets a value indicating whether this quantity is a digital input quantity trough which the state of a high or low signal is measured.
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance has a high or low state; otherwise, <c>false</c>.
    /// </value>
    public virtual bool Binary
    { get { return false; } }

    /// <summary>
    /// Gets a value indicating the color from the value.
    /// </summary>
    /// <value>The color.</value>
    public virtual Color ValueColor
    { get { return Color.Red; } }

    /// <summary>
    /// Gets a value indicating the text instead of the value display.
    /// </summary>
    /// <value>The text in stead of the value display.</value>
    public virtual string ValueText
    { get { return null; } }

    /// <summary>
    /// Gets the string of the current value.
    /// </summary>
    /// <value>The value string.</value>
    public string ValueString
    { get { return GetValueString(Value); } }

    /// <summary>
    /// Gets the string of the current value and unit.
    /// </summary>
    /// <value>The value unit string.</value>
    public string ValueUnitString
    { get { return GetValueUnitString(Value); } }

    /// <summary>
    /// Gets the string of the current symbol, value, and unit.
    /// </summary>
    /// <value>The symbol value unit string.</value>
    public string SymbolValueUnitString
    { get { return GetSymbolValueUnitString(Value); } }


    bool autoRange;

    /// <summary>
    /// Gets or sets the value of the auto range feature of this quantity.
    /// Must be <c>false</c> unless <see cref="IAutoRange"/> has been implemented.
    /// </summary>
    /// <value>The state of the auto range feature.</value>
    public bool AutoRange
    {
      get { return autoRange; }
      set { autoRange = value; }
    }

    bool overRange;

    /// <summary>
    /// Gets a value indicating whether this quantity has reached the upper limit of the scale range.
    /// </summary>
    /// <value>
    ///   <c>true</c> if the quantity is beyond the upper range; otherwise, <c>false</c>.
    /// </value>
    public bool OverRange
    {
      get { return overRange; }
      internal set { overRange = value; }
    }

    bool underRange;

    /// <summary>
    /// Gets a value indicating whether this quantity has reached the lower limit of the scale range.
    /// </summary>
    /// <value>
    ///   <c>true</c> if the quantity is below the lower range; otherwise, <c>false</c>.
    /// </value>
    public bool UnderRange
    {
      get { return underRange; }
      internal set { underRange = value; }
    }

    double factor;

    /// <summary>
    /// Gets or sets the factor <i>a</i> of the straight line equation for the linear conversion <i>y</i> = <i>ax</i> + <i>b</i> where <i>x</i> is a measured value and <i>y</i> the value used for display.
    /// <see cref="Offset"/> defines the other factor <i>b</i> of the amount (shift) parallel to the <i>y</i>-axis.
    /// </summary>
    /// <value>The factor.</value>
    public double Factor
    {
      get { return factor; }
      set { SetFactor(value); }
    }

    double offset;

    /// <summary>
    /// Gets or sets the factor <i>b</i> of the straight line equation for the linear conversion <i>y</i> = <i>ax</i> + <i>b</i> where <i>x</i> is a measured value and <i>y</i> the value used for display.
    /// <see cref="Factor"/> defines the other factor <i>a</i> of the stretch (expansion/compression) in <i>y</i> direction.
    /// </summary>
    /// <value>The offset.</value>
    public double Offset
    {
      get { return offset; }
      set { SetOffset(value); }
    }

    /// <summary>
    /// Gets the default value of the <see cref="Factor"/> property.
    /// </summary>
    /// <value>The default factor.</value>
    public virtual double DefaultFactor
    { get { return 1; } }

    /// <summary>
    /// Gets the default value of the <see cref="Offset"/> property.
    /// </summary>
    /// <value>The default offset.</value>
    public virtual double DefaultOffset
    { get { return 0; } }

    /// <summary>
    /// Occurs when the name of this quantity has been changed.
    /// </summary>
    public event EventHandler NameChanged;

    /// <summary>
    /// Occurs when the symbol of this quantity has been changed.
    /// </summary>
    public event EventHandler SymbolChanged;

    /// <summary>
    /// Occurs when the user-visible name, symbol, or comment of this quantity has been changed.
    /// </summary>
    public event EventHandler TextChanged;

    /// <summary>
    /// Occurs when the state <see cref="Selected"/> has been changed.
    /// </summary>
    public event EventHandler SelectedChanged;

    /// <summary>
    /// Occurs when the state <see cref="Visible"/> has been changed.
    /// </summary>
    public event EventHandler VisibleChanged;

    /// <summary>
    /// Occurs when the <see cref="RangeIndex"/> or <see cref="Range"/> has been changed.
    /// </summary>
    public event EventHandler RangeChanged;

    /// <summary>
    /// Occurs when the <see cref="Measurement"/> of the value has been changed.
    /// </summary>
    public event EventHandler MeasurementChanged;

    /// <summary>
    /// Occurs when the <see cref="Origin"/> of the scale has been changed.
    /// </summary>
    public event EventHandler OriginChanged;

    /// <summary>
    /// Occurs when the <see cref="MeanTime"/> has been changed.
    /// </summary>
    public event EventHandler MeanTimeChanged;

    /// <summary>
    /// Occurs when one or more of the factor, offset, or the state (<see cref="Calibration"/>) of a standard sensor calibration has been changed.
    /// </summary>
    public event EventHandler GlobalCalibrationChanged;

    /// <summary>
    /// Occurs when the value has been changed.
    /// </summary>
    public event EventHandler ValueChanged;

    /// <summary>
    /// Occurs when the oscilloscope mode has been changed.
    /// </summary>
    public event EventHandler OscilloscopeModeChanged;


    /// <summary>
    /// Voltage subtracted from every raw Range1 reading. It starts at zero and is set by the DAC
    /// compensation methods.
    /// </summary>
    internal double dacOffset;

    /// <summary>
    /// Initializes a new instance of the <see cref="CASSYQuantity"/> class.
    /// </summary>
    protected CASSYQuantity(CASSYIO input, string name, string symbol)
      : this(input, name, symbol, "")
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="CASSYQuantity"/> class.
    /// </summary>
    protected CASSYQuantity(CASSYIO input, string name, string symbol, string comment)
    {
      this.input = input;
      this.name = name;
      this.symbol = symbol;
      this.comment = comment;

      // The input supplies the default measurement here; Read(XmlReader) resets to
      // Measurement.Normal instead, matching what Write omits.
      measurement = Input.DefaultMeasurement;
      origin = Origin.Center;
      measuredValue = Double.NaN;

      // The handler must be attached before any range is added, so that every range's RangeChanged
      // is forwarded.
      ranges = new EventCollection<CASSYRange>();
      ranges.ItemAdded += ranges_RangeAdded;

      pretriggerValues = new List<double>();
      values = new List<double>();
      // The read-only wrapper shares the values list, so Values reflects every later Add and
      // Clear. values must therefore never be replaced by a new list.
      valuesReadOnlyCollection = new ReadOnlyCollection<double>(values);

      // The input registers this quantity before factor and offset are set and before any derived
      // constructor body has run.
      Input.AddQuantity(this);

      // DefaultFactor, DefaultOffset and ReadCalibration are virtual and run from this
      // constructor, so overrides see derived fields still at their default values.
      factor = DefaultFactor;
      offset = DefaultOffset;

      visible = true;

      // A device calibration read here replaces the default factor and offset.
      ReadCalibration();
    }


    void ranges_RangeAdded(object sender, ListEventArgs<CASSYRange> e)
    {
      e.Item.RangeChanged += cassyRange_RangeChanged;
    }

    void cassyRange_RangeChanged(object sender, EventArgs e)
    {
      // Changes of ranges other than the current one are ignored.
      if (sender == Range)
        OnRangeChanged();
    }


    /// <summary>
    /// Reads configuration from a CASSY Lab 2 configuration (*.cws) file.
    /// </summary>
    /// <param name="reader">The stream reader.</param>
    /// <param name="writer">The stream writer.</param>
    public void Read(AnsiStreamReader reader, TextWriter writer)
    {
      IEditQuantity editQuantity = this as IEditQuantity;
      IRangeMax rangeMax = this as IRangeMax;
      IGateTime gateTime = this as IGateTime;
      IRadius radiusQuantity = this as IRadius;
      ITimerStart timerStart = this as ITimerStart;
      ITimerStop timerStop = this as ITimerStop;
      ITimerInvertEdges timerInvertEdges = this as ITimerInvertEdges;
      ITimerPendulum timerPendulum = this as ITimerPendulum;
      ICanLinFilter canLinFilter = this as ICanLinFilter;
      ICanLinBus canLinBus = this as ICanLinBus;
      IPersistent persistent = this as IPersistent;

      // header
      writer.WriteLine(reader.PeekLine());

      // Setters are used here, so each assignment raises its change event and RangeIndex runs
      // ExitRange and InitRange.
      Measurement = (Measurement)reader.PeekParameterAsInt(3);
      Origin = (Origin)reader.PeekParameterAsInt(4);
      RangeIndex = reader.PeekParameterAsInt(6);
      if (gateTime != null) gateTime.GateTime = reader.PeekParameterAsDouble(10);
      if (radiusQuantity != null) radiusQuantity.Radius = reader.PeekParameterAsDouble(11);
      if (timerStart != null) timerStart.TimerStart = reader.PeekParameterAsBoolean(13);
      if (timerStop != null)
      {
        timerStop.TimerStop = reader.PeekParameterAsBoolean(14);
        timerStop.TimerStopCount = reader.PeekParameterAsInt(15);
      }
      if (timerInvertEdges != null) timerInvertEdges.TimerInvertEdges = reader.PeekParameterAsBoolean(16);
      if (timerPendulum != null) timerPendulum.TimerPendulum = reader.PeekParameterAsBoolean(17);
      // IPersistent reads twice: with false after the header parameters, and with true after the
      // text lines.
      if (persistent != null) persistent.ReadAttributes(reader, false);

      // range
      reader.ReadLine(); // skip CASSY Lab min and max value

      // Each ReadLine advances one line, so these calls must stay in file order; reordering shifts
      // every following field.
      string name = reader.ReadLine();
      string symbol = reader.ReadLine();
      string unit = reader.ReadLine();
      double min = reader.PeekParameterAsDouble(0);
      double max = reader.PeekParameterAsDouble(1);
      int dec = reader.PeekParameterAsInt(4);
      int mValue = reader.PeekParameterAsInt(6);

      string comment = reader.ReadLine();


      if (editQuantity != null)
      {
        editQuantity.Name = name;
        editQuantity.Symbol = symbol;
        editQuantity.Unit = unit;
        editQuantity.Min = min;
        editQuantity.Max = max;
        editQuantity.Dec = dec;
      }
      if (rangeMax != null)
      {
        rangeMax.RangeMax = max;
        // When parameter 6 is 1, the maximum is stored multiplied by 1000.
        if (mValue == 1)
          rangeMax.RangeMax *= 1e3;
      }


      // The text lines are echoed to writer in the same order even when the quantity cannot edit
      // them.
      writer.WriteLine(name);
      writer.WriteLine(symbol);
      writer.WriteLine(unit);
      writer.WriteLine(comment);

      if (persistent != null) persistent.ReadAttributes(reader, true);

      if (canLinFilter != null)
      {
        // The CAN/LIN block follows: an id line, then parameters 2 to 4 for bit start, bit count
        // and display mode, before the last ReadLine moves on.
        canLinFilter.Id = reader.ReadLine();
        canLinFilter.DataBitStart = reader.PeekParameterAsInt(2);
        canLinFilter.DataBitCount = reader.PeekParameterAsInt(3);

        if (canLinBus != null) canLinBus.Display = (CanLinDisplay)reader.PeekParameterAsInt(4);

        reader.ReadLine();
      }
    }


    /// <summary>
    /// Reads the configuration and state of CASSY Lab 2, AviX, or LabVIEW from an XML document.
    /// </summary>
    /// <param name="xml">The XML reader.</param>
    /// <exception cref="XmlException">Reading the XML elements failed.</exception>
    public void Read(XmlReader xml)
    {
      // Moves to the next "quantity" sibling when the reader is positioned elsewhere.
      if (xml.Name != "quantity")
        xml.ReadToNextSibling("quantity");

      // Defaults are restored first because Write omits measurement Normal, origin Center, factor
      // 1, offset 0 and an invalid value, so a missing attribute means the default. Fields are
      // assigned directly: no change event is raised, InitRange and ExitRange do not run, and
      // nothing is written to the device.
      measurement = Measurement.Normal;
      origin = Origin.Center;
      measuredValue = Double.NaN;
      factor = 1;
      offset = 0;
      IEditQuantity editQuantity = this as IEditQuantity;
      IRangeQuantity rangeQuantity = this as IRangeQuantity;
      IAutoRange autoRange = this as IAutoRange;
      IRangeMax rangeMax = this as IRangeMax;
      IGateTime gateTime = this as IGateTime;
      IRadius radiusQuantity = this as IRadius;
      ITimerStop timerStop = this as ITimerStop;
      ITimerInvertEdges timerInvertEdges = this as ITimerInvertEdges;
      ITimerPendulum timerPendulum = this as ITimerPendulum;
      ICanLinFilter canLinFilter = this as ICanLinFilter;
      ICanLinBus canLinBus = this as ICanLinBus;
      IPersistent persistent = this as IPersistent;
      IRunPersistent runPersistent = this as IRunPersistent;

      // Attribute order does not matter. Unknown names, including "selected", go to IPersistent
      // when it is implemented and are ignored otherwise.
      for (int i = 0; i < xml.AttributeCount; i++)
      {
        xml.MoveToAttribute(i);
        switch (xml.Name)
        {
          case "rangeindex":
            rangeIndex = xml.ReadContentAsInt();
            break;
          case "measurement":
            measurement = (Measurement)xml.ReadContentAsInt();
            break;
          case "origin":
            origin = (Origin)xml.ReadContentAsInt();
            break;
          case "value":
            measuredValue = xml.ReadContentAsDouble();
            break;
          case "factor":
            factor = xml.ReadContentAsDouble();
            break;
          case "offset":
            offset = xml.ReadContentAsDouble();
            break;
          case "name":
            if (editQuantity != null) editQuantity.Name = xml.ReadContentAsString();
            break;
          case "symbol":
            if (editQuantity != null) editQuantity.Symbol = xml.ReadContentAsString();
            break;
          case "unit":
            if (editQuantity != null) editQuantity.Unit = xml.ReadContentAsString();
            break;
          case "min":
            if (editQuantity != null) editQuantity.Min = xml.ReadContentAsDouble();
            if (rangeQuantity != null) rangeQuantity.Min = xml.ReadContentAsDouble();
            break;
          case "max":
            if (editQuantity != null) editQuantity.Max = xml.ReadContentAsDouble();
            if (rangeQuantity != null) rangeQuantity.Max = xml.ReadContentAsDouble();
            if (persistent != null) persistent.ReadAttribute(xml);
            break;
          case "dec":
            if (editQuantity != null) editQuantity.Dec = xml.ReadContentAsInt();
            if (rangeQuantity != null) rangeQuantity.Dec = xml.ReadContentAsInt();
            break;
          case "autorange":
            if (autoRange != null) autoRange.AutoRange = xml.ReadContentAsBoolean();
            break;
          case "rangemax":
            if (rangeMax != null) rangeMax.RangeMax = xml.ReadContentAsDouble();
            break;
          case "gatetime":
            if (gateTime != null) gateTime.GateTime = xml.ReadContentAsDouble();
            break;
          case "radius":
            if (radiusQuantity != null) radiusQuantity.Radius = xml.ReadContentAsDouble();
            break;
          case "timerstop":
            if (timerStop != null) timerStop.TimerStop = xml.ReadContentAsBoolean();
            break;
          case "timerstopcount":
            if (timerStop != null) timerStop.TimerStopCount = xml.ReadContentAsInt();
            break;
          case "timerinvertedges":
            if (timerInvertEdges != null) timerInvertEdges.TimerInvertEdges = xml.ReadContentAsBoolean();
            break;
          case "timerpendulum":
            if (timerPendulum != null) timerPendulum.TimerPendulum = xml.ReadContentAsBoolean();
            break;
          case "canlinid":
            if (canLinFilter != null) canLinFilter.Id = xml.ReadContentAsString();
            break;
          case "canlindatabitstart":
            if (canLinFilter != null) canLinFilter.DataBitStart = xml.ReadContentAsInt();
            break;
          case "canlindatabitcount":
            if (canLinFilter != null) canLinFilter.DataBitCount = xml.ReadContentAsInt();
            break;
          case "canlindisplay":
            if (canLinBus != null) canLinBus.Display = (CanLinDisplay)xml.ReadContentAsInt();
            break;
          default:
            if (persistent != null) persistent.ReadAttribute(xml);
            break;
        }
      }

      // Child elements are read only when the quantity reports loaded data; otherwise the whole
      // element is skipped.
      if (runPersistent != null && runPersistent.LoadedCount > 0)
      {
        xml.ReadStartElement();
        runPersistent.ReadElements(xml);
        xml.ReadEndElement();
      }
      else
        xml.Skip();

      // Runs after the attributes so a device calibration overrides the factor and offset from the
      // file, and Calibration is recomputed from them.
      ReadCalibration();
    }

    /// <summary>
    /// Writes the configuration and state from CASSY Lab 2, AviX, or LabVIEW to an XML document.
    /// </summary>
    /// <param name="xml">The XML writer.</param>
    /// <exception cref="XmlException">Writing the XML elements failed.</exception>
    public void Write(XmlWriter xml)
    {
      // Only non-default values are written. Read(XmlReader) restores the defaults for missing
      // attributes, so both lists must change together.
      xml.WriteStartElement("quantity");
      if (Selected)
        xml.WriteAttributeString("selected", XmlConvert.ToString(Selected));
      xml.WriteAttributeString("rangeindex", XmlConvert.ToString(rangeIndex));
      if (measurement != Measurement.Normal)
        xml.WriteAttributeString("measurement", XmlConvert.ToString((int)measurement));
      if (origin != Origin.Center)
        xml.WriteAttributeString("origin", XmlConvert.ToString((int)origin));
      // Written only when the displayed value is finite, but the stored number is the raw
      // MeasuredValue, without Factor and Offset.
      if (ValueValid)
        xml.WriteAttributeString("value", XmlConvert.ToString(measuredValue));
      if (factor != 1)
        xml.WriteAttributeString("factor", XmlConvert.ToString(factor));
      if (offset != 0)
        xml.WriteAttributeString("offset", XmlConvert.ToString(offset));

      IEditQuantity editQuantity = this as IEditQuantity;
      IRangeQuantity rangeQuantity = this as IRangeQuantity;
      IAutoRange autoRange = this as IAutoRange;
      IRangeMax rangeMax = this as IRangeMax;
      IGateTime gateTime = this as IGateTime;
      IRadius radiusQuantity = this as IRadius;
      ITimerStop timerStop = this as ITimerStop;
      ITimerInvertEdges timerInvertEdges = this as ITimerInvertEdges;
      ITimerPendulum timerPendulum = this as ITimerPendulum;
      ICanLinFilter canLinFilter = this as ICanLinFilter;
      ICanLinBus canLinBus = this as ICanLinBus;
      IPersistent persistent = this as IPersistent;
      IRunPersistent runPersistent = this as IRunPersistent;

      // A quantity implementing both interfaces writes min, max and dec once, taken from
      // IEditQuantity.
      if (editQuantity != null)
      {
        xml.WriteAttributeString("name", editQuantity.Name);
        xml.WriteAttributeString("symbol", editQuantity.Symbol);
        xml.WriteAttributeString("unit", editQuantity.Unit);
        xml.WriteAttributeString("min", XmlConvert.ToString(editQuantity.Min));
        xml.WriteAttributeString("max", XmlConvert.ToString(editQuantity.Max));
        xml.WriteAttributeString("dec", XmlConvert.ToString(editQuantity.Dec));
      }
      else if (rangeQuantity != null)
      {
        xml.WriteAttributeString("min", XmlConvert.ToString(rangeQuantity.Min));
        xml.WriteAttributeString("max", XmlConvert.ToString(rangeQuantity.Max));
        xml.WriteAttributeString("dec", XmlConvert.ToString(rangeQuantity.Dec));
      }
      if (autoRange != null)
        xml.WriteAttributeString("autorange", XmlConvert.ToString(autoRange.AutoRange));
      if (rangeMax != null)
        xml.WriteAttributeString("rangemax", XmlConvert.ToString(rangeMax.RangeMax));
      if (gateTime != null)
        xml.WriteAttributeString("gatetime", XmlConvert.ToString(gateTime.GateTime));
      if (radiusQuantity != null)
        xml.WriteAttributeString("radius", XmlConvert.ToString(radiusQuantity.Radius));
      if (timerStop != null)
      {
        xml.WriteAttributeString("timerstop", XmlConvert.ToString(timerStop.TimerStop));
        xml.WriteAttributeString("timerstopcount", XmlConvert.ToString(timerStop.TimerStopCount));
      }
      if (timerInvertEdges != null)
        xml.WriteAttributeString("timerinvertedges", XmlConvert.ToString(timerInvertEdges.TimerInvertEdges));
      if (timerPendulum != null)
        xml.WriteAttributeString("timerpendulum", XmlConvert.ToString(timerPendulum.TimerPendulum));
      if (canLinFilter != null)
      {
        xml.WriteAttributeString("canlinid", canLinFilter.Id);
        xml.WriteAttributeString("canlindatabitstart", XmlConvert.ToString(canLinFilter.DataBitStart));
        xml.WriteAttributeString("canlindatabitcount", XmlConvert.ToString(canLinFilter.DataBitCount));
      }
      if (canLinBus != null)
        xml.WriteAttributeString("canlindisplay", XmlConvert.ToString((int)canLinBus.Display));
      if (persistent != null)
        persistent.WriteAttributes(xml);

      // Child elements come after all attributes, since XmlWriter rejects attributes once element
      // content has been written.
      if (runPersistent != null)
        runPersistent.WriteElements(xml);

      xml.WriteEndElement();
    }


    /// <summary>
    /// Returns a string that contains input or output, name, symbol, and comment of the quantity.
    /// </summary>
    /// <returns>
    /// A string that contains input or output, name, symbol, and comment of the quantity.
    /// </returns>
    /// <seealso cref="Text"/>
    /// <seealso cref="ToolTipText"/>
    public override string ToString()
    {
      return Input + ": " + ToolTipText;
    }


    string name;


    string symbol;


    /// <summary>
    /// Gets the symbol for the current input of this quantity.
    /// </summary>
    /// <returns>The symbol of the quantity.</returns>
    string GetSymbol()
    {
      if (String.IsNullOrEmpty(symbol))
        return "";

      // Format number with subscript
      char lastChar = symbol[symbol.Length - 1];
      // One trailing digit stays after the socket name. With socket name "A", "U1" becomes "UA1"
      // and "I" becomes "IA". Only the last character is checked, so "U12" becomes "U1A2".
      if (Char.IsDigit(lastChar))
        return symbol.Substring(0, symbol.Length - 1) + Input.SocketName + lastChar;
      else
        return symbol + Input.SocketName;
    }


    string comment;

    /// <summary>
    /// Gets the value string.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <returns>The value string.</returns>
    string GetValueString(double value)
    {
      // Dec digits with the current culture's decimal separator; for example, Dec 2 formats 1.234
      // as "1.23" or "1,23".
      return value.ToString("F" + Range.Dec.ToString(CultureInfo.InvariantCulture), CultureInfo.CurrentCulture);
    }

    /// <summary>
    /// Gets the string of the given value and unit.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <returns>The string of the given value and unit.</returns>
    string GetValueUnitString(double value)
    {
      StringBuilder valueUnit = new StringBuilder();
      // A non-null ValueText replaces the number and gets no leading space.
      string valueString = ValueText;
      if (valueString == null)
      {
        valueString = GetValueString(value);
        if (valueString[0] != '-') // avoid hyphen-minus sign instead of minus sign for non-negativ numbers in the combo box
          valueUnit.Append(" ");
      }
      valueUnit.Append(valueString);
      if (!String.IsNullOrEmpty(Range.Unit))
      {
        valueUnit.Append(" ");
        // A unit starting with "1/" loses its "1"; for example, "1/s" shows as " 5.00 /s".
        valueUnit.Append(Range.Unit.StartsWith("1/", StringComparison.Ordinal) ? Range.Unit.Substring(1) : Range.Unit);
      }
      return valueUnit.ToString();
    }

    /// <summary>
    /// Gets the string of the current symbol, given value, and current unit.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <returns>The string of the current symbol, given value, and current unit.</returns>
    string GetSymbolValueUnitString(double value)
    {
      return MathString.ConvertToToolTipText(Symbol) + " = " + GetValueUnitString(value);
    }


    /// <summary>
    /// Raises the <see cref="NameChanged"/> event.
    /// </summary>
    protected void OnNameChanged()
    {
      if (NameChanged != null)
        NameChanged(this, EventArgs.Empty);
    }

    /// <summary>
    /// Raises the <see cref="SymbolChanged"/> event.
    /// </summary>
    internal void OnSymbolChanged()
    {
      if (SymbolChanged != null)
        SymbolChanged(this, EventArgs.Empty);
    }

    /// <summary>
    /// Raises the <see cref="TextChanged"/> event.
    /// </summary>
    protected void OnTextChanged()
    {
      if (TextChanged != null)
        TextChanged(this, EventArgs.Empty);
    }


    /// <summary>
    /// Shows only the selected quantity of the sensor quantities and hides the others.
    /// </summary>
    static void SetVisibleSensorQuantity(ReadOnlyCollection<CASSYQuantity> list, CASSYQuantity changedQuantity)
    {
      // When the changed quantity is selected, exactly one quantity of the list stays visible.
      // When it is unselected and none is visible, the first is shown, so the list must not be
      // empty then.
      if (changedQuantity.Selected)
      {
        foreach (CASSYQuantity quantity in list)
          if (quantity != changedQuantity)
            quantity.Visible = false;
        changedQuantity.Visible = true;
      }
      else
      {
        bool visible = false;
        foreach (CASSYQuantity quantity in list)
          if (quantity.Visible)
          {
            visible = true;
            break;
          }
        if (!visible)
          list[0].Visible = true;
      }
    }


    /// <summary>
    /// Raises the <see cref="SelectedChanged"/> event.
    /// </summary>
    internal void OnSelectedChanged()
    {
      if (SelectedChanged != null)
        SelectedChanged(this, EventArgs.Empty);
    }


    /// <summary>
    /// Sets the visibility state.
    /// </summary>
    void SetVisible(bool value)
    {
      if (visible != value)
      {
        visible = value;
        OnVisibleChanged();
      }
    }

    /// <summary>
    /// Raises the VisibleChanged event.
    /// </summary>
    void OnVisibleChanged()
    {
      if (VisibleChanged != null)
        VisibleChanged(this, EventArgs.Empty);
    }


    /// <summary>
    /// Sets the origin.
    /// </summary>
    void SetOrigin(Origin value)
    {
      if (origin != value)
      {
        origin = value;
        // When this quantity shares measurement and origin with its input, the value is pushed to
        // the input too.
        if (MeasurementOriginOfInput)
          Input.Origin = value;
        OnOriginChanged();
      }
    }

    /// <summary>
    /// Raises the OriginChanged event.
    /// </summary>
    void OnOriginChanged()
    {
      if (OriginChanged != null)
        OriginChanged(this, EventArgs.Empty);
      // Min and Max depend on the origin, so RangeChanged is raised as well.
      OnRangeChanged();
    }


    /// <summary>
    /// Sets the measurement.
    /// </summary>
    void SetMeasurement(Measurement value)
    {
      if (measurement != value)
      {
        this.measurement = value;
        if (MeasurementOriginOfInput)
          Input.Measurement = value;
        OnMeasurementChanged();
      }
    }

    /// <summary>
    /// Raises the MeasurementChanged event.
    /// </summary>
    protected virtual void OnMeasurementChanged()
    {
      if (MeasurementChanged != null)
        MeasurementChanged(this, EventArgs.Empty);
      // Min and Max depend on the measurement, so RangeChanged is raised as well.
      OnRangeChanged();
    }

    /// <summary>
    /// Gets the factor of the straight line equation to convert the value into an <see cref="Measurement.Rms"/> value for AviX displays.
    /// </summary>
    double GetRmsFactor()
    {
      // Rms and AC give 0.7, Peak gives 1, and every other measurement gives 0.
      switch (Measurement)
      {
        case Measurement.Rms: case Measurement.AC:
          return 0.7;
        case Measurement.Peak:
          return 1;
        default:
          return 0;
      }
    }


    /// <summary>
    /// Sets the mean time.
    /// </summary>
    void SetMeanTime(double value)
    {
      // NaN is ignored.
      if (!Double.IsNaN(value))
      {
        Input.MeanTime = value; // Input.OnMeanTimeChanged() indirectly calls this.OnMeanTimeChanged()
        OnMeanTimeChanged();
      }
    }

    /// <summary>
    /// Raises the MeanTimeChanged event.
    /// </summary>
    internal void OnMeanTimeChanged()
    {
      if (MeanTimeChanged != null)
        MeanTimeChanged(this, EventArgs.Empty);
    }


    /// <summary>
    /// Set when the oscilloscope is switched off, so the next SetMeasuredValue raises ValueChanged
    /// even for an unchanged number.
    /// </summary>
    bool oscilloscopeStopped;

    /// <summary>
    /// Sets the oscilloscope mode.
    /// </summary>
    void SetOscilloscopeMode(MeasurementMode value)
    {
      if (oscilloscopeMode != value)
      {
        oscilloscopeMode = value;
        // Switching off marks the value as stale for the next SetMeasuredValue.
        if (oscilloscopeMode == MeasurementMode.SingleMeasurement)
          oscilloscopeStopped = true;
        if (OscilloscopeModeChanged != null)
          OscilloscopeModeChanged(this, EventArgs.Empty);
      }
    }


    /// <summary>
    /// Sets the range index.
    /// </summary>
    void SetRangeIndex(int value)
    {
      // value must be a valid index into Ranges; Range throws otherwise.
      if (rangeIndex != value)
      {
        // ExitRange runs while the old index is current, and InitRange runs after the new index is
        // set; swapping them would stop or start the wrong range.
        ExitRange();
        rangeIndex = value;
        InitRange();
        // The old reading belongs to the old range and is discarded.
        MeasuredValue = Double.NaN;
        OverRange = false;
        OnRangeChanged();
      }
    }

    /// <summary>
    /// Raises the <see cref="RangeChanged"/> event.
    /// </summary>
    protected virtual void OnRangeChanged()
    {
      if (RangeChanged != null)
        RangeChanged(this, EventArgs.Empty);
    }


    /// <summary>
    /// Raises the GlobalCalibrationChanged event.
    /// </summary>
    protected void OnGlobalCalibrationChanged()
    {
      if (GlobalCalibrationChanged != null)
        GlobalCalibrationChanged(this, EventArgs.Empty);
    }


    /// <summary>
    /// Initializes the <see cref="Range"/>.
    /// </summary>
    internal virtual void InitRange()
    {
    }

    /// <summary>
    /// Stops the <see cref="Range"/>.
    /// </summary>
    internal virtual void ExitRange()
    {
    }


    /// <summary>
    /// True from the call that initialized a box until a call finds it no longer valid.
    /// </summary>
    bool sensorBoxInitialized;

    /// <summary>
    /// Initializes the range for a sensor box freshly connected to or set switches on an already connected sensor box.
    /// </summary>
    /// <returns>true if the sensor box has been initialized, false otherwise.</returns>
    protected internal bool InitRangeForNewSensorBox()
    {
      // Returns true only on the call where the box becomes valid, so InitRange runs once per
      // connection. After the box turns invalid, the next valid call initializes again.
      Input.SetSensorBoxValid();
      if (sensorBoxInitialized)  // (again) initialized
      {
        if (!Input.SensorBoxValid)  // not initialized anymore (only Lock errors)
          sensorBoxInitialized = false;
        return false;
      }
      else if (Input.SensorBoxValid)  // just now initialized
      {
        if (!CASSY.IsI2CSensorBox(AB))
          System.Threading.Thread.Sleep(100);  // Wait until the M-range serial number is ready.
        InitRange();
        sensorBoxInitialized = true;
        return true;
      }
      else   // not initialized
        return false;
    }

    /// <summary>
    /// Resets the timer module to the TimerModes.Off and clears the timer setting.
    /// Must be called after <see cref="CASSY.DisableProgrammingSockets"/> unless <see cref="CASSY.UseTimer"/> is false.
    /// </summary>
    protected void ResetTimerCASSY()
    {
      if (Selected)
      {
        // Runs only for a selected quantity; a missing timer module and device errors are
        // swallowed.
        try
        {
          TimerCASSY.ResetTimer(AB, TimerModes.Off, false, 0, 0, TimerEdges.Off, TimerEdges.Off);
        }
        catch (System.NullReferenceException) { }
        catch (CASSYException) { }
      }
    }

    /// <summary>
    /// Starts the function generator on an output if this input quantity shares the plug with an output.
    /// </summary>
    /// <param name="all">If set to <c>true</c>, the second function generator either start automatically on demand (not available yet) or synchronously (<c>all = true</c>).</param>
    /// <returns>true when the quantity shares the plug with an output, false otherwise.</returns>
    internal bool StartFunctionGenerator(bool all)
    {
      if (Selected)
      {
        // When CASSY does not implement IFunctionGenerator, the cast gives null and the
        // NullReferenceException is caught, so false also means no function generator.
        try
        {
          (CASSY as IFunctionGenerator).StartFunctionGenerator(all);
          return true;
        }
        catch (System.NullReferenceException) { }
        catch (CASSYException) { }
      }
      return false;
    }

    /// <summary>
    /// Stops the function generator on an output if this input quantity shares the plug with an output.
    /// </summary>
    /// <param name="all">If set to <c>true</c>, the second function generator either start automatically on demand (not available yet) or synchronously (<c>all = true</c>).</param>
    /// <returns>true when the quantity shares the plug with an output, false otherwise.</returns>
    internal bool StopFunctionGenerator(bool all)
    {
      if (Selected)
      {
        try
        {
          (CASSY as IFunctionGenerator).StopFunctionGenerator(all);
          return true;
        }
        catch (System.NullReferenceException) { }
        catch (CASSYException) { }
      }
      return false;
    }


    /// <summary>
    /// Reads the calibration.
    /// </summary>
    internal virtual void ReadCalibration()
    {
      // Starts from the state implied by the current factor and offset.
      calibration = factor != 1 || offset != 0 ? Calibration.On : Calibration.Off;
      if (CalibrationType != CalibrationType.None)
      {
        try
        {
          // factor is an out argument, so it holds whatever the call assigned even when the call
          // returns false. Only a true result switches the calibration on.
          if (CASSY.GetCalibrationValue(AB, CalibrationType, out factor))
            calibration = Calibration.On;

          // pH and O2 calibrations also carry an offset, stored under the matching offset type.
          switch (CalibrationType)
          {
            case CalibrationType.pHFactor:
              if (CASSY.GetCalibrationValue(AB, CalibrationType.pHOffset, out offset))
                calibration = Calibration.On;
              break;
            case CalibrationType.O2Factor:
              if (CASSY.GetCalibrationValue(AB, CalibrationType.O2Offset, out offset))
                calibration = Calibration.On;
              break;
          }

          // A factor of exactly 1 with offset 0 counts as uncalibrated even when the device
          // reported values.
          if (factor == 1 && offset == 0)
            calibration = Calibration.Off;
        }
        catch (CASSYException) { }
        // Value depends on factor and offset, so listeners are notified whenever a device
        // calibration type exists, including after a device error.
        OnValueChanged()  ;
      }
    }

    /// <summary>
    /// Reads the calibration values from a I2C EEPOM equipped sensor box M-range header.
    /// </summary>
    /// <returns>An array with calibration values.</returns>
    CalibrationValue[] ReadSensorMCalibrationValues()
    {
      try
      {
        // The word at 0x402 packs the range count (bits 0-7), the table selector (bits 8-15) and
        // the header address (bits 16-31). For example, 0x01000504 gives 4 ranges, table 5 and
        // header 0x0100.
        int value = Input.CASSY.GetI2CData(AB, 0x402);
        int rangeCount = value & 0xFF;
        int hmTable = (value >> 1 * 8) & 0xFF;
        int hmHeader = (value >> 2 * 8) & 0xFFFF;

        int index = Input.IndexOf(this);

        // 0xFF and 0xFFFF count as absent, and this quantity's index on the input must be below
        // the range count.
        if (hmHeader != 0xFFFF && rangeCount != 0xFF && index >= 0 && index < rangeCount)
        {
          // The header holds one word per quantity: the entry count in bits 0-15 and the first
          // entry's address in bits 16-31. Entries follow at consecutive addresses; for example,
          // count 3 at 0x0120 gives 0x0120, 0x0121 and 0x0122.
          value = Input.CASSY.GetI2CData(AB, hmHeader + index);
          int calibrationCount = value & 0xFFFF;
          hmHeader = (value >> 2 * 8) & 0xFFFF;

          if (calibrationCount != 0xFFFF && hmHeader != 0xFFFF)
          {
            CalibrationValue[] calibrationValues = new CalibrationValue[calibrationCount];
            for (int i = 0; i < calibrationCount; i++)
              calibrationValues[i] = new CalibrationValue(Input, hmHeader++, hmTable);
            return calibrationValues;
          }
        }
      }
      catch (CASSYException) { }
      // Every failure ends in an empty array, never null.
      return new CalibrationValue[] {};
    }

    /// <summary>
    /// Reads the calibration values from a I2C EEPOM equipped sensor box M header.
    /// Range 0 must be read before first.
    /// </summary>
    protected void ReadSensorMCalibration()
    {
      // A range left out of the table, or a deleted table, goes back to the range's own values.
      foreach (CASSYRange range in Ranges)
        range.ResetCalibration();
      if (Ranges.Count > 0)
        foreach (CalibrationValue value in ReadSensorMCalibrationValues())
        {
          // Bit n of the mask stands for range n, so every value is offered to all ranges, each
          // with its own bit.
          for (int hmRange = 0; hmRange < Ranges.Count; hmRange++)
            Ranges[hmRange].SetCalibrationValue(1 << hmRange, value);
        }
    }

    /// <summary>
    /// Reads the calibration values for a given range and calibration type from a I2C EEPOM equipped sensor box M-range header.
    /// </summary>
    /// <param name="rangeMask">The M-range bit mask.</param>
    /// <param name="calibrationType">The calibration type according to the <see cref="CalibrationValueType"/> enumeration.</param>
    /// <returns>The calibration values.</returns>
    protected double ReadSensorMCalibrationValue(int rangeMask, CalibrationValueType calibrationType)
    {
      foreach (CalibrationValue value in ReadSensorMCalibrationValues())
        if (value.RangeMask == rangeMask && value.ValueType == calibrationType)
          return value.Value;
      // NaN when no entry matches both mask and type.
      return Double.NaN;
    }

    /// <summary>
    /// Rewrites values in a I2C EEPOM equipped sensor box M-range header.
    /// </summary>
    /// <param name="values">The new calibration values.</param>
    public void WriteSensorMCalibrationValues(params CalibrationValue[] values)
    {
      // Writes only while the box identifier at 0x400 matches the input's sensor box, so values
      // never go to a different box.
      if (CASSY.GetI2CData(AB, 0x400) != Input.SensorBox)
        return;

      bool changed = false;
      // Only entries already present are rewritten, and only when the value differs. New values
      // without a matching entry are dropped, and failed rewrites are skipped.
      foreach (CalibrationValue value in ReadSensorMCalibrationValues())
        foreach (CalibrationValue valueNew in values)
          if (value.RangeMask == valueNew.RangeMask && value.ValueType == valueNew.ValueType && value.Value != valueNew.Value)
          {
            try
            {
              value.Rewrite(valueNew.Value);
              changed = true;
            }
            catch (CASSYException) { }
            break;
          }

      // Reading the calibration again makes factor and offset follow the new entries.
      if (changed)
        ReadCalibration();
    }
    

    /// <summary>
    /// Sets the linear scale factor.
    /// </summary>
    void SetFactor(double value)
    {
      if (factor != value)
      {
        factor = value;
        // Exactly 1 and 0 mean the calibration is off.
        calibration = factor == 1 && offset == 0 ? Calibration.Off : Calibration.On;
        if (CalibrationType  != CalibrationType.None)
        {
          try
          {
            // Only the factor goes to the device here; SetOffset writes the offset.
            CASSY.SetCalibrationFaktor(AB, CalibrationType, Factor);
            if (factor == 1 && offset == 0)
              calibration = Calibration.Off;
          }
          catch (CASSYException) { }
        }
        OnValueChanged();
      }
    }

    /// <summary>
    /// Sets the linear scale offset.
    /// </summary>
    void SetOffset(double value)
    {
      if (offset != value)
      {
        offset = value;
        calibration = factor == 1 && offset == 0 ? Calibration.Off : Calibration.On;
        if (CalibrationType  != CalibrationType.None)
        {
          try
          {
            // Only pH and O2 calibrations keep an offset on the device.
            if (CalibrationType == CalibrationType.pHFactor)
              CASSY.SetCalibrationOffset(AB, CalibrationType.pHOffset, Offset);
            if (CalibrationType == CalibrationType.O2Factor)
              CASSY.SetCalibrationOffset(AB, CalibrationType.O2Offset, Offset);
            if (factor == 1 && offset == 0)
              calibration = Calibration.Off;
          }
          catch (CASSYException) { }
        }
        OnValueChanged();
      }
    }


    /// <summary>
    /// Calculates the SI unit value from a voltage value measured at the 8-pin DIN plug.
    /// </summary>
    /// <param name="xValue">The voltage in Volts.</param>
    /// <param name="yValue">The value measured in the second range.</param>
    /// <returns>The final value.</returns>
    protected virtual double GetSensorBoxValue(double xValue, double yValue)
    {
      // The base conversion ignores yValue; overrides for two-range sensors use it.
      return xValue * Range.BoxScale;
    }


#pragma warning disable 1591
    /// <summary>
    /// Finds the AD count in -2000..2000 whose displayed value lies closest to y, by bisection. The
    /// displayed value uses the same conversion chain as Value, with the cached yValue. The search
    /// assumes the conversion is monotonic over that span. A y outside the span ends at the nearer
    /// end. The 4000-count span needs about 12 halvings.
    /// </summary>
    internal int GetTriggerInt(double y)
#pragma warning restore 1591
    {
      int low = -2000;
      int high = 2000;
      double valueLow = GetSensorBoxValue(CASSY.ADToVA(low, Range.Range1) - dacOffset - Range.BoxOffset, yValue) * Factor + Offset;
      double valueHigh = GetSensorBoxValue(CASSY.ADToVA(high, Range.Range1) - dacOffset - Range.BoxOffset, yValue) * Factor + Offset;

      // A negative Factor or a falling box characteristic makes the count-to-value map decreasing.
      // Swapping the ends keeps low on the smaller value, so the comparisons below stay valid.
      if (valueLow > valueHigh)
      {
        int tempInt = low;
        low = high;
        high = tempInt;
        double tempDouble = valueLow;
        valueLow = valueHigh;
        valueHigh = tempDouble;
      }

      do
      {
        // Integer midpoint; with low = -2000 and high = 2000 the first probe is count 0.
        int mid = (low + high) / 2;
        double valueMid = GetSensorBoxValue(CASSY.ADToVA(mid, Range.Range1) - dacOffset - Range.BoxOffset, yValue) * Factor + Offset;

        if (y < valueMid)
        {
          high = mid;
          valueHigh = valueMid;
        }
        else if (y > valueMid)
        {
          low = mid;
          valueLow = valueMid;
        }
        else
          return mid;
      }
      while (Math.Abs(high - low) > 1);

      // The loop stops with low and high one count apart. The count whose value is closer to y
      // wins, and a tie goes to low.
      return Math.Abs(valueHigh - y) < Math.Abs(valueLow - y) ? high : low;
    }


    DateTime timeoutTime;

    /// <summary>
    /// Starts a timeout timer.
    /// </summary>
    protected void StartTimeout()
    {
      timeoutTime = DateTime.Now;
    }

    /// <summary>
    /// Determines whether the timeout timer has timed out.
    /// </summary>
    /// <param name="seconds">The interval of the timeout timer in s.</param>
    protected bool IsTimeout(double seconds)
    {
      // Seconds are converted to 100 ns ticks; for example, 1.4 s gives 14 000 000 ticks.
      return DateTime.Now > timeoutTime + new System.TimeSpan((long)(seconds * 1e7));
    }


    /// <summary>
    /// Time of the last second-range query; yValue keeps its result between queries.
    /// </summary>
    DateTime yTime;
    double yValue;

    /// <summary>
    /// Sends a pending quantity query and takes the return value as measured value.
    /// </summary>
    internal virtual void SetMeasuredValue()
    {
      OverRange = false;
      UnderRange = false;

      // Only one quantity of an input may have a query pending. The first caller claims the input
      // and starts the timeout. It keeps the claim until a read succeeds or the timeout expires.
      if (Input.PendingQuantity == null)
      {
        Input.PendingQuantity = this;
        StartTimeout();
      }

      bool logRangeSet = Range.Range1 != Range.Range2; // logarithmic range of temperature sensor ?

      // The second range is queried at most once per 0.9 s plus mean time. Its result stays in
      // yValue for the conversions in between, including GetTriggerInt and oscilloscope values.
      if (logRangeSet && DateTime.Now - yTime > new System.TimeSpan((long)((0.9 + CASSY.MeanTime) * 1e7))) // get value for other range only from time to time
      { // second value query and conversion
        try
        {
          switch (this.Measurement)
          {
            case Measurement.Normal:
              yValue = CASSY.GetInput(AB, Range.Range2);
              break;
            case Measurement.Mean:
              yValue = CASSY.GetMinMaxMeanInput(AB, Range.Range2).Mean;
              break;
            case Measurement.Rms:
              yValue = CASSY.GetMinMaxMeanInput(AB, Range.Range2).Rms;
              break;
            case Measurement.Peak:
              yValue = CASSY.GetMinMaxMeanInput(AB, Range.Range2).Peak;
              break;
            case Measurement.AC:
              yValue = CASSY.GetMinMaxMeanInput(AB, Range.Range2).AC;
              break;
          }
          yTime = DateTime.Now;
          StartTimeout();
        }
        catch (CASSYException)
        {
          // Before the timeout the call returns with the claim kept and tries again on the next
          // call.
          if (!IsTimeout(0.9 + CASSY.MeanTime))
            return;
          Input.PendingQuantity = null;
          MeasuredValue = Double.NaN;
        }
      }

      bool checkDetection = true;
      try
      { // value query and conversion
        double xValue = 0;
        double rms;
        switch (this.Measurement)
        {
          case Measurement.Normal:
            xValue = CASSY.GetInput(AB, Range.Range1) - dacOffset - Range.BoxOffset;
            break;
          case Measurement.Mean:
            MinMaxMean meanValues = CASSY.GetMinMaxMeanInput(AB, Range.Range1);
            xValue = meanValues.Mean - dacOffset - Range.BoxOffset;
            break;
          case Measurement.Rms:
            MinMaxMean rmsValues = CASSY.GetMinMaxMeanInput(AB, Range.Range1);
            rms = rmsValues.Rms;
            // Offsets are removed in quadrature. For example, rms 0.5 V with dacOffset 0.3 V and
            // no box offset gives 0.4 V. Math.Abs avoids NaN when the offsets exceed the reading.
            xValue = Math.Sqrt(Math.Abs(rms * rms - dacOffset * dacOffset - Range.BoxOffset * Range.BoxOffset));  // assumes independence of offsets
            break;
          case Measurement.Peak:
            MinMaxMean peakValues = CASSY.GetMinMaxMeanInput(AB, Range.Range1);
            // Peak and AC readings are used without offset correction.
            xValue = peakValues.Peak;
            break;
          case Measurement.AC:
            xValue = CASSY.GetMinMaxMeanInput(AB, Range.Range1).AC;
            break;
        }

        OverRange = CASSY.OverRange;
        UnderRange = CASSY.UnderRange;
        // From here on, an exception comes from the conversion, not from the reads. The value is
        // then dropped at once, without waiting for the timeout or detecting ranges again.
        checkDetection = false;
        switch (this.Measurement)
        {
          case Measurement.Rms:
          case Measurement.Peak:
          case Measurement.AC:
            MeasuredValue = Math.Abs(GetSensorBoxValue(xValue, yValue)); // avoids log of negative values
            break;
          default:
            MeasuredValue = GetSensorBoxValue(xValue, yValue);
            break;
        }
        Input.PendingQuantity = null;
      }
      catch (CASSYException)
      { // range detection
        if (checkDetection)
        {
          // Read errors are retried until 0.9 s plus mean time have passed since the timeout was
          // started.
          if (!IsTimeout(0.9 + CASSY.MeanTime))
            return;
          if (Input is Box524067 || Input is Box5240671)
            Input.InitRanges();
        }
        Input.PendingQuantity = null;
        MeasuredValue = Double.NaN;
      }
    }

    /// <summary>
    /// Sets the measured value and raising the <see cref="ValueChanged"/> event.
    /// </summary>
    void SetMeasuredValue(double value)
    {
      // NaN never equals itself, so assigning NaN raises ValueChanged every time.
      if (measuredValue != value || oscilloscopeStopped)
      {
        measuredValue = value;
        oscilloscopeStopped = false;
        OnValueChanged();
      }
    }

    /// <summary>
    /// Raises the ValueChanged event.
    /// </summary>
    protected virtual void OnValueChanged()
    {
      if (ValueChanged != null)
        ValueChanged(this, EventArgs.Empty);
    }


#pragma warning disable 1591
    internal void SetDisplayValue(IDisplay display, int displayChannel, bool finished) // called by both displays
    {
      // The over-range flag comes from the device, not from OverRange of this quantity.
      SetDisplayValue(display, displayChannel, Value, CASSY.OverRange, finished);
    }

    public void SetDisplayValue(IDisplay display, int displayChannel, double value) // called by LabVIEW
    {
      SetDisplayValue(display, displayChannel, value, false, true);
    }

    void SetDisplayValue(IDisplay display, int displayChannel, double value, bool overRange, bool finished)
    {
      if (display != null)
      {
        try
        {
          // An unfinished measurement clears the channel. An invalid value shows zero with the
          // range's digits and unit and sets the over-range flag; for example, Dec 2 and unit "V"
          // give "=0.00 V".
          if (!finished)
            display.SetDisplay(AB, displayChannel, false,  "");
          else
            if (!Double.IsNaN(value) && !Double.IsInfinity(value))
              display.SetDisplay(AB, displayChannel, overRange, Symbol + "=" + GetValueUnitString(value));
            else
              display.SetDisplay(AB, displayChannel, true, String.Format(CultureInfo.InvariantCulture, String.Format(CultureInfo.InvariantCulture, "={{0:F{0}}} {1}", Range.Dec, Range.Unit), 0));
        }
        catch (System.NullReferenceException) { }
        catch (CASSYException) { }
      }
    }
#pragma warning restore 1591


    /// <summary>
    /// False until the first block of a run has been fetched, so pretrigger padding and trimming
    /// happen once per run.
    /// </summary>
    bool triggerSync;

    internal virtual void InitOscilloscope(double timeInterval, int pretriggerValueCount, int oscilloscopeValueCount)
    {
      // Clearing the lists and triggerSync makes the next SetOscilloscopeValues pad the pretrigger
      // again.
      pretriggerValues.Clear();
      values.Clear();
      triggerSync = false;
      oscilloscopeInterval = timeInterval;
      pretriggerCount = pretriggerValueCount;
      oscilloscopeCount = oscilloscopeValueCount;

      // Gate-time quantities run InitRange again at every oscilloscope start.
      if (this is IGateTime)
        InitRange();
    }

    internal virtual void StopMeasurement()
    {
    }

    internal virtual void WaitingForTrigger()
    {
    }

    /// <summary>
    /// Fetches the next block of the current oscilloscope run into values, already converted to
    /// display values. Returns Stopped once OscilloscopeCount entries are stored, NaN pretrigger
    /// padding included. Also returns Stopped when no data could be read. Returns Run after a
    /// non-empty block, and the device status after an empty block.
    /// </summary>
    internal virtual OscilloscopeStates SetOscilloscopeValues(IOscilloscope triggeringOscilloscope)
    {
      int needValueCount = OscilloscopeCount - values.Count;
      if (needValueCount <= 0)
        return OscilloscopeStates.Stopped;

      // Queries at most 251 values when the triggering oscilloscope is an IOscilloscope2,
      // otherwise 51, and never more than are still needed.
      int queryValueCount = Math.Min(needValueCount, triggeringOscilloscope is IOscilloscope2 ? 251 : 51);

      short[] dataInt = null;

      try
      {
        if (OscilloscopeCASSY2 != null)
        {
          int offset = 0;
          // Runs only for the first block of a run, because triggerSync becomes true only after a
          // query succeeds.
          if (!triggerSync)
          {
            // cancel pretrigger from current timer
            double timerStart = (int)Math.Round(0.2E-3 / OscilloscopeInterval) * OscilloscopeInterval;  // needed
            if (triggeringOscilloscope is IOscilloscope2)
              timerStart += OscilloscopeInterval;
            if (OscilloscopeCASSY2 != triggeringOscilloscope)
              timerStart -= triggeringOscilloscope.TriggerDelay;
            if (timerStart > 0)
              OscilloscopeCASSY2.TrimOscilloscopeArray2(AB, Range.Range1, timerStart);

            // use pretrigger from current timer
            for (int runs = PretriggerCount - OscilloscopeCASSY2.MaxPretriggerCount; runs > 0;  runs--)
            {
              offset++;
              values.Add(Double.NaN);
              needValueCount--;
              if (needValueCount <= 0)
                return OscilloscopeStates.Stopped;
            }
          }

          dataInt = OscilloscopeCASSY2.GetOscilloscopeArray2(AB, Range.Range1, offset, queryValueCount);
        }
        else
        {
          if (!triggerSync)  // add pretrigger and possible additional offset
          {
            // Without the second oscilloscope, the whole pretrigger plus the trigger delay in
            // samples is padded with NaN. For example, 50 pretrigger values and a delay of 3
            // intervals add 53 entries. A negative delay reduces the padding.
            int preOffset = (int)Math.Round(triggeringOscilloscope.TriggerDelay / OscilloscopeInterval);
            for (int runs = PretriggerCount + preOffset; runs > 0;  runs--)
            {
              values.Add(Double.NaN);
              needValueCount--;
              if (needValueCount <= 0)
                return OscilloscopeStates.Stopped;
            }
          }
          // Device index of the next value: entries already stored minus the padded pretrigger
          // part. For a Sensor-class device, a negative trigger delay increases this index by the
          // delay in samples.
          int offset = values.Count - PretriggerCount;
          if (triggeringOscilloscope.TriggerDelay < 0 && CASSY.CASSYClassType == CASSYTypes.Sensor)
            offset -= (int)Math.Round(triggeringOscilloscope.TriggerDelay / OscilloscopeInterval);

          dataInt = OscilloscopeCASSY.GetOscilloscopeArray(AB, offset, queryValueCount, 1);
        }

        triggerSync = true;
      }
      catch (CASSYException) { }

      // Fallback for a device with only the slow oscilloscope, when the query above failed. It
      // reads directly from the number of entries already stored.
      if (dataInt == null && OscilloscopeCASSY != null && OscilloscopeCASSY2 == null)
      {
        try
        {
          // At a 10 µs interval only, the call first waits for the post-trigger duration less 50
          // ms. For example, 10 000 post-trigger values give 100 ms - 50 ms = 50 ms, and short
          // runs give no wait.
          if (Math.Round(1e6 * OscilloscopeInterval) == 10)
            System.Threading.Thread.Sleep(Math.Max(0, (int)Math.Round(1000 * OscilloscopeInterval * (OscilloscopeCount - PretriggerCount)) - 50)); // exact timing for immediate measurement, not possible for fast oscilloscope due to time resolution of MTrigger function (about 100 ms)
          dataInt = OscilloscopeCASSY.GetOscilloscopeArray(AB, values.Count, Math.Min(needValueCount, 51), 1);
        }
        catch (CASSYException) { }
      }

      if (dataInt == null)
        return OscilloscopeStates.Stopped;


      // Same conversion as Value: volts from the count, minus DAC and box offset, through the box
      // conversion, then Factor and Offset. Values therefore holds display values, unlike
      // MeasuredValue.
      for (int i = 0; i < dataInt.Length; i++)
        values.Add(GetSensorBoxValue(CASSY.ADToVA(dataInt[i], Range.Range1) - dacOffset - Range.BoxOffset, yValue) * Factor + Offset);

      // An empty block lets the device status decide whether the run is still going.
      if (dataInt.Length <= 0)
        return OscilloscopeCASSY.OscilloscopeStatus;
      return OscilloscopeStates.Run;
    }

    /// <summary>
    /// Time window of the run in seconds, with 0.1 ms tolerance at both ends. For example, a 1 ms
    /// interval, 10 pretrigger values and 100 values give -10.1 ms to 90.1 ms.
    /// </summary>
    internal bool IsInMeasurement(double time)
    {
      return time >= -PretriggerCount*OscilloscopeInterval - 0.0001 && time <= (OscilloscopeCount - PretriggerCount)*OscilloscopeInterval + 0.0001;
    }


    /// <summary>
    /// Toggles the SD10 wire for setting the output 10:1.
    /// SD10 is 5 V or floating.
    /// </summary>
    protected void DoSD10Toggle()
    {
      try
      {
        // The mutex keeps other single measurements from reading between the two queries; the
        // second query restores the current range.
        CASSYIOs.SingleMeasurementMutex.WaitOne();
        CASSY.GetInput(AB, CASSYRanges.SD10);
        CASSY.GetInput(AB, Range.Range1);
      }
      catch (CASSYException) { }
      finally { CASSYIOs.SingleMeasurementMutex.ReleaseMutex(); }
    }

    /// <summary>
    /// Calculates the zero offset from a reverse added offset to sighted value as factory offset.
    /// </summary>
    protected void DoOffsetCompensation()
    {
      // Sets Offset so the current display value becomes zero: Offset = -(MeasuredValue·Factor).
      // For example, Value 0.3 with Offset 0.1 gives Offset -0.2. With the fast oscilloscope the
      // last stored value is used. An empty list, a NaN entry or an invalid value leaves Offset
      // unchanged.
      if (OscilloscopeMode == MeasurementMode.FastOscilloscope)
      {
        int index = values.Count - 1;
        if (index >= 0 && !Double.IsNaN(values[index]))
          Offset = -(values[index] - Offset);
      }
      else if (ValueValid)
        Offset = -(Value - Offset);
    }

    /// <summary>
    /// Toggles the SD2 wire for the color sensor offset compensation.
    /// SD2 is 5 V or floating.
    /// </summary>
    /// <remarks>
    /// Requires Range.Range1 of a valid integical channel.
    /// Do not call ReadDataBlock, otherwise the offset may be sighted instead of the value.</remarks>
    protected void DoSD2Compensation()
    {
      try
      {
        CASSYIOs.SingleMeasurementMutex.WaitOne();
        CASSY.GetInput(AB, Range.Range1 | CASSYRanges.SD2);
        // The mutex stays held for the whole 2 s wait, blocking other single measurements.
        System.Threading.Thread.Sleep(200*10);  // settling time of LED + measurement
        CASSY.GetInput(AB, Range.Range1);
        Offset = 0;
      }
      catch (CASSYException) { }
      finally { CASSYIOs.SingleMeasurementMutex.ReleaseMutex(); }
    }

    /// <summary>
    /// Calculates the zero offset from the DC offset with SD7 open and set as factory offset.
    /// </summary>
    /// <param name="compResistor">The resistor value across R45 in Ohm.</param>
    protected void DoDacCompensation(double compResistor)
    {
      try
      {
        CASSYIOs.SingleMeasurementMutex.WaitOne();
        // Mean time is shortened to 0.1 s for the loop and set back at the end.
        double meanTimeSave = CASSY.MeanTime;
        CASSY.MeanTime = 0.1;
        CASSY.GetInput(AB, Ranges[0].Range1);

        // Starts at mid-scale of the 12-bit DA range.
        int da = 0x800;
        CASSY.SendSerialSensorData(AB, SerialMode.Spi16Bits, da);
        // At most five passes (tries 0 to 4), until the residual is below 2 counts.
        int tries = 0;
        do
        {
          // The discarded query starts a new averaging window. The wait is twice the mean time
          // plus 50 ms, i.e. 250 ms at 0.1 s.
          try {CASSY.GetMinMaxMeanInput(AB, Ranges[0].Range1);}
            catch (CASSYException) { }
          System.Threading.Thread.Sleep((int)Math.Round(2000*CASSY.MeanTime) + 50);
          dacOffset = CASSY.GetMinMaxMeanInput(AB, Ranges[0].Range1).Mean;
          // Each pass corrects the DA value by the measured offset scaled by compResistor / 50,
          // clamped to 0..0xFFF.
          da += CASSY.VAToDA(dacOffset * compResistor / 50, Ranges[0].Range1);
          if (da < 0)
            da = 0;
          if (da > 0xFFF)
            da = 0xFFF;
          CASSY.SendSerialSensorData(AB, SerialMode.Spi16Bits, da);
          tries++;
        }
        while (Math.Abs(CASSY.VAToDA(dacOffset, Ranges[0].Range1)) >= 2 && tries <= 4);

        try {CASSY.GetMinMaxMeanInput(AB, Range.Range1);}
        catch (CASSYException) { }
        System.Threading.Thread.Sleep((int)Math.Round(2000*CASSY.MeanTime) + 50);
        // The residual in the current range stays in dacOffset and is subtracted from every later
        // reading.
        dacOffset = CASSY.GetMinMaxMeanInput(AB, Range.Range1).Mean;
        // Only a residual above 500 counts gets one more correction step.
        if (Math.Abs(CASSY.VAToDA(dacOffset, Range.Range1)) > 500)
        {
          da += CASSY.VAToDA(dacOffset * compResistor / 50, Ranges[0].Range1);
          if (da < 0)
            da = 0;
          if (da > 0xFFF)
            da = 0xFFF;
          CASSY.SendSerialSensorData(AB, SerialMode.Spi16Bits, da);
          try {CASSY.GetMinMaxMeanInput(AB, Range.Range1);}
          catch (CASSYException) { }
          System.Threading.Thread.Sleep((int)Math.Round(2000*CASSY.MeanTime) + 50);
          dacOffset = CASSY.GetMinMaxMeanInput(AB, Range.Range1).Mean;
        }
        // Offset goes back to 0; dacOffset alone carries the remaining correction.
        Offset = 0;
        CASSY.MeanTime = meanTimeSave;
      }
      catch (CASSYException) { }
      finally { CASSYIOs.SingleMeasurementMutex.ReleaseMutex(); }
    }

    /// <summary>
    /// Calculates the zero offset from the DC offset with SD7 open and set as factory offset.
    /// </summary>
    protected void DoI2CDacCompensation(CASSYRange range0, CASSYRange range1)
    { // this method is similiar to DoDacCompensation
      try
      {
        CASSYIOs.SingleMeasurementMutex.WaitOne();
        double meanTimeSave = CASSY.MeanTime;
        CASSY.MeanTime = 0.1;

        // The 1.65 V start value acts as the first measured error, so the first pass already moves
        // the DA value away from mid-scale.
        range0.BoxOffset = 1.65;
        int da = 0x800;
        int tries = 0;
        do
        {
          da += CASSY.VAToDA(range0.BoxOffset, range0.Range1);
          if (da < 0)
            da = 0;
          if (da > 0xFFF)
            da = 0xFFF;
          // Volatile writes while iterating; only the final DA value is written persistently,
          // once.
          CASSY.SendSerialSensorData(AB, SerialMode.Mcp4725Volatile, da);
          try            {CASSY.GetMinMaxMeanInput(AB, range0.Range1);}
          catch (CASSYException) {}
          System.Threading.Thread.Sleep((int)Math.Round(2000*CASSY.MeanTime) + 50);
          range0.BoxOffset = CASSY.GetMinMaxMeanInput(AB, range0.Range1).Mean;
          tries++;
        }
        while (Math.Abs(CASSY.VAToDA(range0.BoxOffset, range0.Range1)) >= 2 && tries <= 4);

        CASSY.SendSerialSensorData(AB, SerialMode.Mcp4725Persistent, da);

        try
        {CASSY.GetMinMaxMeanInput(AB, range1.Range1);}
        catch (CASSYException)
        { }
        System.Threading.Thread.Sleep((int)Math.Round(2000*CASSY.MeanTime) + 50);
        // range1 gets its box offset from a single reading after the loop.
        range1.BoxOffset = CASSY.GetMinMaxMeanInput(AB, range1.Range1).Mean;
        Offset = 0;

        CASSY.MeanTime = meanTimeSave;
      }
      catch (CASSYException) { }
      finally { CASSYIOs.SingleMeasurementMutex.ReleaseMutex(); }
    }


    /// <summary>
    /// Performs auto ranging with the smallest suitable range (actually not an IAutoRange interface implementation).
    /// Auto ranging must be enabled.
    /// </summary>
    /// <seealso cref="CASSYRange.UseAsAutoRange"/>
    public virtual void DoAutoRange()
    {
      // Skipped while the value is invalid and while the fast oscilloscope runs.
      if (ValueValid && OscilloscopeMode != MeasurementMode.FastOscilloscope) // (also possible with logarithmic temperature measurement)
      {
        // Index 0 is the widest range: over range steps toward it and under range away from it.
        // Changing RangeIndex clears MeasuredValue, so a later step waits for a new reading.
        if (OverRange || Value > Range.Max || Value < Range.Min)
          if (RangeIndex > 0)
          {
            OverRange = false;
            RangeIndex--;
          }
        if (UnderRange && RangeIndex + 1 < Ranges.Count)
        {
          UnderRange = false;
          RangeIndex++;
        }
      }
    }

    /// <summary>
    /// Performs an auto log ranging with the biggest suitable range (actually not an IAutoRange interface implementation).
    /// Auto ranging must be enabled.
    /// </summary>
    /// <seealso cref="CASSYRange.UseAsAutoRange"/>
    protected void DoLogAutoRange()
    {
      if (ValueValid && OscilloscopeMode != MeasurementMode.FastOscilloscope)
      {
        // At most one step per call, and under range takes precedence over over range.
        if (UnderRange || Value < Range.Min)
        {
          if (RangeIndex + 1 < Ranges.Count)
          {
            UnderRange = false;
            RangeIndex++;
          }
        }
        else if (OverRange || Value > Range.Max)
        {
          if (RangeIndex > 0)
          {
            OverRange = false;
            RangeIndex--;
          }
        }
      }
    }


    /// <summary>
    ///  Implements a ring buffer.
    /// </summary>
    protected class RingBuffer
    {
      int capacity;

      /// <summary>
      /// Gets the number of elements contained in the ring buffer.
      /// </summary>
      /// <value>The length.</value>
      public int Length
      { get { return values.Count; } }


      /// <summary>
      /// Gets the capacity of the ring buffer.
      /// </summary>
      /// <value>The capacity.</value>
      public int Capacity
      { get { return capacity; } }


      /// <summary>
      /// Oldest value at index 0, newest at the end.
      /// </summary>
      List<double> values = new List<double>();

      /// <summary>
      /// Initializes a new instance of the <see cref="CASSYQuantity.RingBuffer"/> class.
      /// </summary>
      /// <param name="capacity">The capacity of the ring buffer.</param>
      public RingBuffer(int capacity)
      {
        // Capacity is not checked; a zero or negative capacity leaves the buffer empty after every
        // Add.
        this.capacity = capacity;
      }



      /// <summary>
      /// Clears this instance.
      /// </summary>
      public void Clear()
      {
        values.Clear();
      }

      /// <summary>
      /// Adds the specified value to this ring buffer.
      /// </summary>
      /// <param name="value">The value.</param>
      public void Add(double value)
      {
        // Keeps at most Capacity values by dropping the oldest after the add.
        values.Add(value);
        if (Length > Capacity)
          values.RemoveAt(0);
      }


      /// <summary>
      /// Gets the last value pushed into the ringbuffer or NaN if the ringbuffer is empty.
      /// </summary>
      double GetLastValue()
      {
        if (Length <= 0)
          return Double.NaN;
        return values[Length - 1];
      }

      /// <summary>
      /// Gets the last value pushed into the ringbuffer or NaN if the ringbuffer is empty.
      /// </summary>
      public double LastValue
      { get { return GetLastValue(); } }


      /// <summary>
      /// Calculates the MeanValue of the ringbuffer or NaN if the ringbuffer is empty.
      /// </summary>
      /// <returns>The mean value</returns>
      double CalculateMeanValue()
      {
        double sum = 0;
        foreach (double value in values)
        {
          sum += value;
        }
        // The explicit check returns NaN for an empty buffer.
        if (Length <= 0)
          return Double.NaN;
        return sum / Length;
      }

      /// <summary>
      /// Gets the MeanValue of the ringbuffer or NaN if the ringbuffer is empty.
      /// </summary>
      public double MeanValue
      { get { return CalculateMeanValue(); } }
    }


    /// <summary>
    /// Calculates the temperature from the NTC resistance in ohm.
    /// </summary>
    /// <remarks>Not really accurate.</remarks>
    protected abstract class Thermistor5K
    {
      /// <summary>
      /// Entry i holds -ln R at (10·i - 20) °C, i.e. -20 °C to 120 °C in 10 K steps. The logarithms
      /// are negated so the falling resistances form an ascending array for BinarySearch.
      /// </summary>
      static double[] ThermistorLogR = new[] { // ISBN 3-8335-3778-5, Data for the limit of error 1% p. 727
        -Math.Log(48500), -Math.Log(27650), -Math.Log(16325), -Math.Log(9951), -Math.Log(6247), -Math.Log(4028), -Math.Log(2663), -Math.Log(1801), -Math.Log(1244),
        -Math.Log(876), -Math.Log(628), -Math.Log(458), -Math.Log(339), -Math.Log(255), -Math.Log(194)
      };

      /// <summary>
      /// Interpolates linearly between 1/T in kelvin and ln R through the two table points that
      /// bracket the resistance, so both points are met exactly. Resistances outside the table,
      /// zero or negative ones give NaN.
      /// </summary>
      static double ToTemperature(double resistance)
      {
        int index = Array.BinarySearch<double>(ThermistorLogR, -Math.Log(resistance));
        // A miss returns the complement of the insertion point; one less is the entry just below
        // the searched value.
        if (index < 0)
          index = ~index - 1;
        if (index < 0 || index > ThermistorLogR.Length - 2) // endless loop otherwise
          return Double.NaN;
        double tOffset = 273.15;
        // For example, index 2 gives tLow = 273.15 K (0 °C) and tHigh = 283.15 K (10 °C).
        double tLow = tOffset + 10 * index - 20;
        double tHigh = tOffset + 10 * index - 10;
        double rLow = -ThermistorLogR[index];
        double rHigh = -ThermistorLogR[index + 1];
        // With a = 1/tHigh - 1/tLow the result is T = yFactor / (ln R - xOffset). Substituting
        // rLow yields tLow, and substituting rHigh yields tHigh.
        double antiDenominator = 1 / tHigh - 1 / tLow;
        double xOffset = (rLow / tHigh - rHigh / tLow) / antiDenominator;
        double yFactor = (rHigh - rLow) / antiDenominator;
        return yFactor / (Math.Log(resistance) - xOffset) - tOffset;
      }


#pragma warning disable 1591
      public static double ToTemperature524044(double ntcVoltage)
      {
        // r1 follows from the divider with 3900 Ω fed from 2.5 V. r2 is positive only while r1 <
        // 2700 Ω; any other voltage ends in NaN. For example, 0.5 V gives r1 = 975 Ω and r2 =
        // 1/(1/975 - 1/2700) ≈ 1526 Ω, between the 50 °C and 60 °C entries.
        double r1 = ntcVoltage * 3900 / (2.5 - ntcVoltage);
        double r2 = 1/(1/r1 - 1/2700.0); // R1 in parallel to R2
        return ToTemperature(r2);
      }

      public static double ToTemperature524045(double ntcVoltage)
      {
        // For example, 0.5 V gives 1/(0.001 - 0.0005) = 2000 Ω. At 1 V the denominator is zero,
        // and above 1 V it is negative; both end in NaN.
        double r = 1/(3.4 / ntcVoltage / 6800 - 1/2000.0); // Rt in parallel to 2k
        return ToTemperature(r);
      }

      public static double ToTemperature524057(double ntcVoltage)
      {
        // Same scheme with 5420 Ω from 3 V and 2210 Ω in parallel; r1 must stay below 2210 Ω.
        double r1 = ntcVoltage * 5420 / (3 - ntcVoltage);
        double r2 = 1 / (1 / r1 - 1 / 2210.0); // R1 in parallel to R2
        return ToTemperature(r2);
      }

      public static double ToTemperature524067(double ntcVoltage)
      {
        // Same scheme with 27 kΩ from 5 V and 6.8 kΩ in parallel.
        double r1 = ntcVoltage * 27000 / (5 - ntcVoltage);
        double r2 = 1 / (1 / r1 - 1 / 6800.0);
        return ToTemperature(r2);
      }

      public static double ToTemperature531836(double ntcVoltage)
      {
        // Same divider, but two parallel resistors, 27 kΩ and 10 kΩ, are removed.
        double r1 = ntcVoltage * 27000 / (5 - ntcVoltage);
        double r2 = 1 / (1 / r1 - 1 / 27000.0 - 1 / 10000.0);
        return ToTemperature(r2);
      }


      protected Thermistor5K()
      { }
#pragma warning restore 1591
    }


    /// <summary>
    /// Calculates the temperature from the NTC resistance in ohm.
    /// </summary>
    /// <remarks>Not really accurate.</remarks>
    internal protected abstract class Thermistor10K
    {
      /// <summary>
      /// Same layout as the 5 kΩ table: entry i is -ln R at (10·i - 20) °C.
      /// </summary>
      static double[] ThermistorLogR = new[] { // ISBN 3-8335-3778-5, Data for the limit of error 1% p. 726
        -Math.Log(68237), -Math.Log(42506), -Math.Log(27219), -Math.Log(17926), -Math.Log(12081), -Math.Log(8315), -Math.Log(5834), -Math.Log(4161), -Math.Log(3014),
        -Math.Log(2228), -Math.Log(1669), -Math.Log(1268), -Math.Log(974), -Math.Log(758), -Math.Log(596)
      };
      
      /// <summary>
      /// Same interpolation as in Thermistor5K; out-of-table, zero or negative resistances give
      /// NaN.
      /// </summary>
      public static double ToTemperature(double resistance)
      {
        int index = Array.BinarySearch<double>(ThermistorLogR, -Math.Log(resistance));
        if (index < 0)
          index = ~index - 1;
        if (index < 0 || index > ThermistorLogR.Length - 2) // endless loop otherwise
          return Double.NaN;
        double tOffset = 273.15;
        double tLow = tOffset + 10 * index - 20;
        double tHigh = tOffset + 10 * index - 10;
        double rLow = -ThermistorLogR[index];
        double rHigh = -ThermistorLogR[index + 1];
        double antiDenominator = 1 / tHigh - 1 / tLow;
        double xOffset = (rLow / tHigh - rHigh / tLow) / antiDenominator;
        double yFactor = (rHigh - rLow) / antiDenominator;
        return yFactor / (Math.Log(resistance) - xOffset) - tOffset;
      }
    
    
      protected Thermistor10K()
      { }
    }



    /// <summary>
    /// Calculates the temperature from the NTC resistance in ohm.
    /// </summary>
    /// <remarks>Not really accurate.</remarks>
    protected abstract class Thermistor22K
    {
      /// <summary>
      /// 33 entries: entry i is -ln R at (5·i - 40) °C, so -40 °C to 120 °C in 5 K steps. 22000 Ω
      /// sits at index 13, which is 25 °C.
      /// </summary>
      static double[] ThermistorLogR = new[] {
        -Math.Log(641004.0), -Math.Log(468038.0), -Math.Log(345469.0), -Math.Log(257644.0), -Math.Log(194045.0), -Math.Log(147521.0), -Math.Log(113159.0),
        -Math.Log(87544.0), -Math.Log(68281.0), -Math.Log(53672.0), -Math.Log(42503.0), -Math.Log(33898.0), -Math.Log(27220.0), -Math.Log(22000.0), -Math.Log(17892.0),
        -Math.Log(14638.0), -Math.Log(12045.0), -Math.Log(9965.0), -Math.Log(8288.3), -Math.Log(6928.4), -Math.Log(5819.8), -Math.Log(4911.4), -Math.Log(4163.4),
        -Math.Log(3544.6), -Math.Log(3030.2), -Math.Log(2600.9), -Math.Log(2241.0), -Math.Log(1938.0), -Math.Log(1682.0), -Math.Log(1464.9), -Math.Log(1280.0), -Math.Log(1122.0),
        -Math.Log(986.6)
      };

      static double ToTemperature(double resistance)
      {
        int index = Array.BinarySearch<double>(ThermistorLogR, -Math.Log(resistance));
        if (index < 0)
          index = ~index - 1;
        if (index < 0 || index > ThermistorLogR.Length - 2) // endless loop otherwise
          return Double.NaN;
        double tOffset = 273.15;
        // Steps are 5 K here: index 13 gives tLow = 298.15 K (25 °C) and tHigh = 303.15 K.
        double tLow = tOffset + 5 * index - 40;
        double tHigh = tOffset + 5 * index - 35;
        double rLow = -ThermistorLogR[index];
        double rHigh = -ThermistorLogR[index + 1];
        double antiDenominator = 1 / tHigh - 1 / tLow;
        double xOffset = (rLow / tHigh - rHigh / tLow) / antiDenominator;
        double yFactor = (rHigh - rLow) / antiDenominator;
        return yFactor / (Math.Log(resistance) - xOffset) - tOffset;
      }


#pragma warning disable 1591
      public static double ToTemperature52815(double ntcVoltage)
      {
        // Adding 2048 and dividing by 4095 maps a count of -2048..2047 onto 0..1. R = 22000·(1/d -
        // 1) inverts d = 22000/(22000 + R), so d = 0.5 gives 22 kΩ, i.e. 25 °C. A d of zero, 1 or
        // above yields NaN.
        double daValue = (CASSY.VAToDA(ntcVoltage, CASSYRanges.Ntc) + 2048) / (4096.0 - 1);
        return ToTemperature(22000.0 * (1/daValue - 1));
      }

      public static double ToTemperature524019(double ntcVoltage)
      {
        // Same inversion without the 2048 shift, so counts 0..4095 map onto 0..1.
        double daValue = CASSY.VAToDA(ntcVoltage, CASSYRanges.Box1V) / (4096.0 - 1);
        return ToTemperature(22000.0 * (1/daValue - 1));
      }

      protected Thermistor22K()
      { }
#pragma warning restore 1591
    }


#pragma warning disable 1591
    /// <summary>
    /// Calculates the temperature from the thermovoltage.
    /// </summary>
    public abstract class Thermoelement
    {
      /// <summary>
      /// Voltages in mV from a sample every 20 °C starting with -200 °C, ending with 1360 °C.
      /// </summary>
      static double[] ThermoVoltages = new[] {
        -5.77, -5.43, -5.03, -4.58, -4.06, -3.49, -2.87, -2.20, -1.50, -.77, .00, .80, 1.61, 2.43, 3.26, 4.10, 4.92, 5.73, 6.53, 7.33, 8.13, 8.94, 9.75, 10.57, 11.39, 12.21, 13.04,
        13.88, 14.71, 15.55, 16.40, 17.24, 18.09, 18.94, 19.79, 20.65, 21.50, 22.35, 23.20, 24.06, 24.91, 25.76, 26.61, 27.45, 28.29, 29.14, 29.97, 30.81, 31.65, 32.48, 33.30,
        34.12, 34.93, 35.75, 36.55, 37.36, 38.16, 38.95, 39.75, 40.53, 41.31, 42.09, 42.87, 43.63, 44.40, 45.16, 45.92, 46.67, 47.41, 48.15, 48.89, 49.62, 50.34, 51.05, 51.76,
        52.46, 53.16, 53.85, 54.54
      };


      /// <summary>
      /// Inverse of the table lookup: linear interpolation inside the 20 °C segment containing the
      /// temperature. Outside -200..1360 °C the first or last segment is extended. For example, 25
      /// °C gives index 11, fraction 0.25 and 0.80 + 0.25·0.81 ≈ 1.00 mV.
      /// </summary>
      static double ToThermoVoltage(double temperature)
      {
        int index = (int)Math.Floor((temperature + 200) / 20);
        if (index < 0)
          index = 0;
        if (index > ThermoVoltages.Length - 2)
          index = ThermoVoltages.Length - 2;
        // temperature / 20 + 10 equals (temperature + 200) / 20, so the first factor is the
        // position inside the segment, 0..1 within the table range.
        return (temperature / 20 - index + 10) * (ThermoVoltages[index+1] - ThermoVoltages[index]) + ThermoVoltages[index];
      }
      
      /// <summary>
      /// Calculates temperature from thermo voltage.
      /// </summary>
      /// <param name="thermoVoltage">The thermo voltage in mV.</param>
      /// <returns>Temperature in °C.</returns>
      public static double ToTemperature(double thermoVoltage)
      {
        // The table is ascending, as BinarySearch requires. Voltages outside the table are
        // extrapolated from the end segments, not rejected. For example, 1.00 mV lies between 0.80
        // (index 11) and 1.61, giving 20·(11 + 0.20/0.81) - 200 ≈ 24.9 °C.
        int index = Array.BinarySearch(ThermoVoltages, thermoVoltage);
        if (index < 0)
          index = ~index - 1;
        if (index < 0)
          index = 0;
        if (index > ThermoVoltages.Length - 2)
          index = ThermoVoltages.Length - 2;
        return 20 * (index + ((thermoVoltage - ThermoVoltages[index]) / (ThermoVoltages[index+1] - ThermoVoltages[index]))) - 200;
      }

      /// <summary>
      /// Calculates temperature from thermo voltage and temperature.
      /// </summary>
      /// <param name="thermoVoltage">The thermo voltage in mV.</param>
      /// <param name="ntcTemperature">The rough temperature of the NTC in °C.</param>
      /// <returns>Temperature in °C.</returns>
      public static double ToTemperature(double thermoVoltage, double ntcTemperature)
      {
        // The table voltage of the NTC temperature is added to the measured voltage before the
        // lookup. For example, 1.00 mV at 25 °C gives about 2.00 mV, roughly 49.6 °C.
        return ToTemperature(ToThermoVoltage(ntcTemperature) + thermoVoltage);
      }


      protected Thermoelement()
      { }
    }

    /// <summary>
    /// Calculates the temperature from the thermovoltage.
    /// </summary>
    protected abstract class PT220
    {
      /// <summary>
      /// Calculates temperature from thermo voltage.
      /// </summary>
      /// <param name="voltage">The thermo voltage in V.</param>
      /// <returns>Temperature in °C.</returns>
      public static double ToTemperature(double voltage)
      { // XP5 PT220 = 2.5 V
        // Quadratic fit in volts with no range check: 0 V gives 29.804 °C and 1 V gives 29.804 +
        // 191.85 + 6.9965 ≈ 228.65 °C.
        return 29.804 + 191.85 * voltage + 6.9965 * voltage * voltage;
      }
      
      protected PT220()
      { }
    }
#pragma warning restore 1591
  }
}
