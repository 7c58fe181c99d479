using System;
using System.Windows.Forms;
using System.Xml;
using WELVAVEX.Components;

namespace WELVAVEX.Api.IOs
{
  /// <summary>
  /// Wrapper for an external waveform quantity of a CASSY function generator.
  /// </summary>
  internal abstract class CASSYWaveformQuantity : CASSYQuantity<CASSYWaveformIO>, IWaveform, IRmsMeasurement, IShowInvalidMark
  {
    #region CASSYWaveformQuantity declarations

    private Waveforms waveform;
    private double frequency;
    private int amplitude;
    private int offset;
    private int ratio;

    #endregion

    #region Properties

    /// <summary>
    /// Gets a value indicating whether the voltage control of the quantity is active.
    /// </summary>
    public abstract bool VoltageControl
    {
      get;
    }

    private FunctionGeneratorInitStates FunctionGeneratorInitStatus
    {
      get { return GetFunctionGeneratorInitStatus(); }
    }

    /// <summary>
    /// Gets the undefinded AB index of the quantity.
    /// </summary>
    public override int AB
    {
      get { return 0; }
    }

    /// <summary>
    /// Gets a value indicating whether the quantity is of the measurement ORIGIN of the input.
    /// </summary>
    public override bool MeasurementOriginOfInput
    {
      get { return true; }
    }

    /// <summary>
    /// Gets a value indicating whether the quantity is a fast oscilloscope channel.
    /// </summary>
    public override bool IsFastOscilloscopeChannel
    {
      get { return GetFastOscilloscopeChannel(); }
    }

    /// <summary>
    /// Gets a value indicating whether an error message shall be shown when there is an input error.
    /// </summary>
    public bool ShowInvalidMark
    {
      // An invalid mark shows only when selected and some parser reports an error. The waveform
      // parser counts only for the user waveform.
      get { return Selected && !((Waveform != Waveforms.User || WaveformParser.ErrorPosition < 0) && FrequencyParser.ErrorPosition < 0 && AmplitudeParser.ErrorPosition < 0 && OffsetParser.ErrorPosition < 0 && RatioParser.ErrorPosition < 0); }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the output voltage source shall work in single shot or in endless periodic mode
    /// </summary>
    public bool SingleShot
    {
      get { return Input.SingleShot; }
      set { Input.SingleShot = value; }
    }

    /// <summary>
    /// Gets or sets the type of the current waveform.
    /// </summary>
    public Waveforms Waveform
    {
      get { return Input.Waveform; }
      set { Input.Waveform = value; }
    }

    /// <summary>
    /// Gets or sets the waveform parser of the quantity.
    /// </summary>
    public IWaveformParser WaveformParser
    {
      get { return Input.WaveformParser; }
      set { Input.WaveformParser = value; }
    }

    /// <summary>
    /// Gets or sets the frequency parser of the quantity.
    /// </summary>
    public WELVAVEX.Components.IParser FrequencyParser
    {
      get { return Input.FrequencyParser; }
      set { Input.FrequencyParser = value; }
    }

    /// <summary>
    /// Gets or sets the amplitude parser of the quantity.
    /// </summary>
    public WELVAVEX.Components.IParser AmplitudeParser
    {
      get { return Input.AmplitudeParser; }
      set { Input.AmplitudeParser = value; }
    }

    /// <summary>
    /// Gets or sets the offset parser of the quantity.
    /// </summary>
    public WELVAVEX.Components.IParser OffsetParser
    {
      get { return Input.OffsetParser; }
      set { Input.OffsetParser = value; }
    }

    /// <summary>
    /// Gets or sets the ratio parser of the quantity.
    /// </summary>
    public WELVAVEX.Components.IParser RatioParser
    {
      get { return Input.RatioParser; }
      set { Input.RatioParser = value; }
    }

    #endregion

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the CASSYWaveformQuantity class.
    /// </summary>
    protected CASSYWaveformQuantity(CASSYWaveformIO input, string name, string symbol)
      : this(input, name, symbol, "")
    {
    }

    /// <summary>
    /// Initializes a new instance of the CASSYWaveformQuantity class.
    /// </summary>
    protected CASSYWaveformQuantity(CASSYWaveformIO input, string name, string symbol, string comment)
      : base(input, name, symbol, comment)
    {
      Input.WaveformFormulaChanged += new EventHandler(Input_WaveformFormulaParsed);
      Input.SingleShotChanged += new EventHandler(Input_SingleShotChanged);
      Input.ParameterChanged += new EventHandler(Input_ParameterChanged);
      OriginChanged += new EventHandler(Output_OriginChanged);
    }

    #endregion

    #region Methods

    public void ReadAttributes(AnsiStreamReader reader, bool addedLine)
    {
    }

    public void ReadAttribute(XmlReader xml)
    {
      Input.ReadAttribute(xml);
    }

    public void WriteAttributes(XmlWriter xml)
    {
      if (Selected)
        Input.WriteAttributes(xml);
    }

    private FunctionGeneratorInitStates GetFunctionGeneratorInitStatus()
    {
      try
      {
        // Without a device the cast result is null; the catch reports Complete so no init step is
        // skipped by reason of a missing device.
        return (CASSY as IFunctionGenerator).FunctionGeneratorInitStatus;
      }
      catch (NullReferenceException) { /*Data not available*/ }

      return FunctionGeneratorInitStates.Complete;
    }
    private bool GetFastOscilloscopeChannel()
    {
      // DC depends only on the offset; the user waveform ignores the ratio; other waveforms need
      // all four parameters constant.
      return
        waveform == Waveforms.DC ? OffsetParser.IsConstant :
        waveform == Waveforms.User ? FrequencyParser.IsConstant && AmplitudeParser.IsConstant && OffsetParser.IsConstant :
        FrequencyParser.IsConstant && AmplitudeParser.IsConstant && OffsetParser.IsConstant && RatioParser.IsConstant;
    }

    private void Input_WaveformFormulaParsed(object sender, EventArgs e)
    {
      if (Selected && WaveformParser.ErrorPosition < 0)
        InitRange(FunctionGeneratorInitStates.None);
    }

    private void Input_SingleShotChanged(object sender, EventArgs e)
    {
      if (Selected)
      {
        StopFunctionGenerator(true);
        // Clears the Init bit so the generator settings are sent again.
        InitRange(FunctionGeneratorInitStatus & ~FunctionGeneratorInitStates.Init);
      }
    }

    private void Input_ParameterChanged(object sender, EventArgs e)
    {
      if (Selected)
      {
        double freq = FrequencyParser.Value;
        double amp = AmplitudeParser.Value;
        double off = OffsetParser.Value;
        double rat = RatioParser.Value;

        if (!double.IsNaN(freq) && !double.IsNaN(amp) && !double.IsNaN(off) && !double.IsNaN(rat))
        {
          // Amplitude and offset are converted to DAC units before rounding. Values outside int
          // range fall back to 0, and the ratio falls back to 50.
          amp = CASSY.VAToDA(amp, Range.Range1);
          off = CASSY.VAToDA(off, Range.Range1);

          amp = amp >= int.MinValue && amp <= int.MaxValue ? Math.Round(amp) : 0;
          off = off >= int.MinValue && off <= int.MaxValue ? Math.Round(off) : 0;
          rat = rat >= int.MinValue && rat <= int.MaxValue ? Math.Round(rat) : 50;

          // The device is reprogrammed only when a parameter changed or its init is not complete,
          // since this also runs on every measurement tick.
          if (FunctionGeneratorInitStatus != FunctionGeneratorInitStates.Complete || waveform != Waveform || frequency != freq || amplitude != amp || offset != off || ratio != rat)
          {
            waveform = Waveform;
            frequency = freq;
            amplitude = (int)amp;
            offset = (int)off;
            ratio = (int)rat;

            InitRange(FunctionGeneratorInitStatus & ~FunctionGeneratorInitStates.Init);
          }
        }
      }
    }

    private void Output_OriginChanged(object sender, EventArgs e)
    {
      InitRange(FunctionGeneratorInitStatus & ~FunctionGeneratorInitStates.Init);
    }

    internal override void InitRange()
    {
      InitRange(FunctionGeneratorInitStatus);
    }

    internal void InitRange(FunctionGeneratorInitStates initStatus)
    {
      // The UserWaveform bit in the status means the user waveform is already sent, so that upload
      // is skipped.
      if (Selected && CASSY.Valid && (initStatus & FunctionGeneratorInitStates.UserWaveform) == 0)
        try
        {
          Cursor.Current = Cursors.WaitCursor;
          double max = 0;
          double[] values = new double[WaveformParser.Length];
          bool finite = true;
          for (int i = 0; i < values.Length && finite; i++)
          {
            values[i] = WaveformParser.GetValue(i);              
            // Any infinite or NaN sample aborts the upload, leaving the previous waveform on the
            // device; the generator is still set up below.
            finite = !double.IsInfinity(values[i]) && !double.IsNaN(values[i]);
            max = Math.Max(Math.Abs(values[i]), max);
          }
          short[] waveformArray = new short[values.Length];
          for (int i = 0; i < values.Length; i++)
            waveformArray[i] = (short) (max > 0 ? Math.Round(2048 * values[i] / max) : 0);
          if (finite)
            (CASSY as IFunctionGenerator).SendWaveformArray(waveformArray);
        }
        catch (CASSYException) { /* When displaying data in external window cassy is not open, so an exception occurs. */ }
        catch (NullReferenceException) { /*Data not available*/ }
        finally { Cursor.Current = Cursors.Default; }

      if (Selected && CASSY.Valid && (initStatus & FunctionGeneratorInitStates.Init) == 0)
        try
        {
        //When meanTime is very small, mean values are not calculated correctly in some cases
        //Example: Set three values quantities to MEAN and graph the show out. If triggered, the lines representing the 
        //quantites will appear to be "striped".
        double newMeanTime = 0.1;               
          
          // Origin Left makes 0 the lower limit and Origin Right makes 0 the upper limit;
          // otherwise the full range is used.
          double newOrigin = Origin == Origin.Left ? 0 : Range.Min;
          double newInverseOrigin = Origin == Origin.Right ? 0 : Range.Max;
          IFunctionGenerator functionGenerator = CASSY as IFunctionGenerator;
          functionGenerator.SetLimits(0, Range.Range1, newOrigin, newInverseOrigin);

          if (SingleShot)
          {
            // In single-shot mode the DAC starts at 0 and the generator starts here only in slow
            // oscilloscope mode.
            functionGenerator.SetDac(0, Range.Range1, 0);
            functionGenerator.InitFunctionGenerator(Waveform, frequency, amplitude, offset, ratio);
            if (OscilloscopeMode == MeasurementMode.SlowOscilloscope)
              functionGenerator.StartFunctionGenerator(true);                
          }
          else
          {
            functionGenerator.SetDac(0, Range.Range1, offset);
            // Below 0.01 Hz, or for DC, only the DC offset is output and the generator is not
            // started.
            if (Waveform != Waveforms.DC && frequency >= 0.01)
            { 
              functionGenerator.InitFunctionGenerator(Waveform, frequency, amplitude, offset, ratio);
              functionGenerator.StartFunctionGenerator(true);
              if (frequency > 0)
              { 
                // The mean time covers whole periods: below 10 Hz one period, at most 5 s;
                // otherwise e.g. 25 Hz gives floor(2.5) / 25 = 0.08 s.
                if (frequency < 10)
                  newMeanTime = Math.Min(1 / frequency, 5);
                else
                  newMeanTime = Math.Floor(.1 * frequency) / frequency;
              }              
            }
          }
        
          if (MeanTime != newMeanTime)
        MeanTime = newMeanTime;
        }
        catch (CASSYException) { /* When displaying data in external window cassy is not open, so an exception occurs. */ }
        catch (NullReferenceException) { /*Data not available*/ }
    }

    internal override void ExitRange()
    {
      StopFunctionGenerator(false);
      // Restores the default mean time used when no periodic output runs.
      MeanTime = .1;      
    }

    internal override void SetMeasuredValue()
    {
      // Polling the parameters on each tick picks up changes in non-constant formulas; outside
      // fast oscilloscope mode only.
      if (OscilloscopeMode != MeasurementMode.FastOscilloscope)
        Input_ParameterChanged(this, EventArgs.Empty);

      base.SetMeasuredValue();
    }

    #endregion
  }
}
