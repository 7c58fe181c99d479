/*
 * Computes velocity from an interruptor passing a CASSY light barrier: the width of the
 * interruptor is divided by the time between its rising and falling edge, as logged by the timer
 * recorder. The width, range maximum, stop mode and stop count are shared by every velocity timer
 * quantity of the same input. Each setter writes the new value into all of them, and the stop
 * settings also re-arm each one through InitRange. SetMeasuredValue reads the two newest edges for
 * single readings and re-arms the recorder when it stops or fills. SetOscilloscopeValues turns
 * batches of edges into time and velocity pairs, carrying a trailing rising edge over to the next
 * batch.
 */
using System;
using System.Xml;

namespace WELVAVEX.Api.IOs
{
  /// <summary>
  /// Wrapper for a CASSY velocity measured with interruptor assembly.
  /// </summary>
  internal abstract class CASSYVelocityTimerQuantity : CASSYTimerQuantity, IInterruptorWidth, IPersistent, IRangeMax, ITimerStart, ITimerStop
  {
    #region CASSYVelocityTimerQuantity declarations

    /// <summary>
    /// The width is in millimetres, and the velocity formulas multiply it by .001. With the default
    /// 4 and an edge time difference of 0.002, the velocity is 0.004 / 0.002 = 2.
    /// </summary>
    private double interruptorWidth = 4;      // mm
    private bool timerStart = false;
    private bool timerStop = false;
    /// <summary>
    /// These hold a rising edge that ended one oscilloscope batch, so that its falling partner in
    /// the next batch can still be paired with it.
    /// </summary>
    private bool stockedFlag = false;
    /// <summary>
    /// This is the number of interruptions recorded when TimerStop is set; InitRange asks the
    /// recorder for twice this many edges.
    /// </summary>
    private int timerStopCount = 100;
    private TimerRecord stockedValue;

    #endregion

    #region Properties

    /// <summary>
    /// Gets or sets the interruptor width.
    /// </summary>
    public double InterruptorWidth
    {
      get { return interruptorWidth; }
      set { SetInterruptorWidth(value); }
    }

    /// <summary>
    /// Gets or sets the maximum of the range.
    /// </summary>
    public double RangeMax
    {
      get { return Range.Max; }
      set { SetRangeMax(value); }
    }

    /// <summary>
    /// Gets or sets a value indicating whether doing a timer start measurement.
    /// </summary>
    public bool TimerStart
    {
      get { return timerStart; }
      set { timerStart = value; }
    }

    /// <summary>
    /// Gets or sets a value indicating whether doing a timer stop measurement.
    /// </summary>
    public bool TimerStop
    {
      set { SetTimerStop(value); }
      get { return timerStop; }
    }

    /// <summary>
    /// Gets or sets the timer stop count.
    /// </summary>
    public int TimerStopCount
    {
      set { SetTimerStopCount(value); }
      get { return timerStopCount; }
    }

    #endregion

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the CASSYVelocityTimerQuantity class.
    /// </summary>
    protected CASSYVelocityTimerQuantity(CASSYIO input, string name, string symbol, string comment, int ef) :
      base(input, name, symbol, comment, ef)
    {
    }

    #endregion

    #region Methods

    public void ReadAttributes(AnsiStreamReader reader, bool addedLine)
    {
    }

    public void ReadAttribute(System.Xml.XmlReader xml)
    {
      // Only this attribute is read. It is written straight to the field, so unlike the
      // InterruptorWidth setter it is not copied to sibling quantities.
      if (xml.Name == "interruptorwidth")
        interruptorWidth = xml.ReadContentAsDouble();
    }

    public void WriteAttributes(System.Xml.XmlWriter xml)
    {
      // XmlConvert formats the double independent of culture, matching ReadContentAsDouble on
      // reading.
      xml.WriteAttributeString("interruptorwidth", XmlConvert.ToString(interruptorWidth));
    }

    private void SetInterruptorWidth(double value)
    {
      // The check uses this quantity's own width; when it already matches, nothing is propagated
      // to the other velocity timer quantities of the input.
      if (interruptorWidth != value)
        foreach (CASSYQuantity quantity in Input)
        {
          CASSYVelocityTimerQuantity velocityTimerQuantity = quantity as CASSYVelocityTimerQuantity;
          if (velocityTimerQuantity != null)
            velocityTimerQuantity.interruptorWidth = value;
        }
    }

    /// <summary>
    /// Non-positive values are ignored. Precision is taken from each quantity's new range width,
    /// e.g. width 10 gives 0.001.
    /// </summary>
    private void SetRangeMax(double value)
    {
      if (value > 0)
        foreach (CASSYQuantity quantity in Input)
          if (quantity is CASSYVelocityTimerQuantity)
          {
            // Only Max changes and Min is kept, so the width used for precision is Max minus the
            // current Min.
            quantity.Range.Max = value;
            quantity.Range.Precision = quantity.Range.Width / 10000;
          }
    }

    private void SetTimerStop(bool value)
    {
      // Each sibling is re-armed after the change because the edge count requested in InitRange
      // depends on TimerStop.
      if (timerStop != value)
        foreach (CASSYQuantity quantity in Input)
        {
          CASSYVelocityTimerQuantity velocityTimerQuantity = quantity as CASSYVelocityTimerQuantity;
          if (velocityTimerQuantity != null)
          {
            velocityTimerQuantity.timerStop = value;
            quantity.InitRange();
          }
        }
    }

    private void SetTimerStopCount(int value)
    {
      // As with TimerStop, siblings get the new count and are re-armed so the recorder limit
      // follows it.
      if (timerStopCount != value)
        foreach (CASSYQuantity quantity in Input)
        {
          CASSYVelocityTimerQuantity velocityTimerQuantity = quantity as CASSYVelocityTimerQuantity;
          if (velocityTimerQuantity != null)
          {
            velocityTimerQuantity.timerStopCount = value;
            quantity.InitRange();
          }
        }
    }

    internal override void InitRange()
    {
      // Nothing is armed for a quantity that is not selected.
      if (Selected)
        try
        {
          if (TimerCASSY2 != null)
          {
            // Each interruption produces a rising and a falling edge, hence 2 * count records.
            // Without a stop count the limit is (1 << 30) - 1, whose double 2147483646 still fits
            // in an int.
            int count = TimerStop ? TimerStopCount : (1 << 30) - 1;
            TimerCASSY2.ResetTimer2(AB, TimerModes.Recorder, true, 0, 2 * count, TimerEdges.Both, TimerEdges.Both);
          }
          else
          {
            int count = TimerStop ? TimerStopCount : 1250;
            TimerCASSY.ResetTimer(AB, TimerModes.Recorder, true, 0, 2 * count, TimerEdges.Both, TimerEdges.Both);
          }
        }
        catch (NullReferenceException) { /*Data not available*/ }
        catch (CASSYException) { /* When displaying data in external window cassy is not open, so an exception occurs. */ }
    }

    internal override void ExitRange()
    {
      ResetTimerCASSY();
    }

    internal override void SetMeasuredValue()
    {
      if (OscilloscopeMode != MeasurementMode.FastOscilloscope)
      {
        TimerRecorder recorder = TimerCASSY.GetTimerRecorder(AB);
        TimerStates status = TimerCASSY.TimerStatus;
        int count = recorder.GetCounts(EF);
        // A single edge has no partner yet, so there is no velocity.
        if (count == 1)
          MeasuredValue = double.NaN;
        else if (count >= 2)
        {
          CASSYQuantity xQuantity = DefaultXQuantity as CASSYQuantity;
          // Reads the two newest edges. If they are rising then falling, the x quantity gets the
          // midpoint time and the velocity is width / duration. If the pair starts on a falling
          // edge, the interruptor is still in the barrier and both values become NaN.
          TimerRecord[] timerArray = TimerCASSY.GetTimerArray(AB, EF, count - 2, 2);
          if (timerArray[0].Edge == TimerEdges.Rising)
          {
            if (xQuantity != null)
              xQuantity.MeasuredValue = .5 * (timerArray[0].Time + timerArray[1].Time);
            MeasuredValue = .001 * this.InterruptorWidth / (timerArray[1].Time - timerArray[0].Time);
          }
          else
          {
            if (xQuantity != null)
              xQuantity.MeasuredValue = double.NaN;
            MeasuredValue = double.NaN;
          }
        }
        // Re-arms the recorder when it is invalid or stopped, when this channel stops (E for EF 0,
        // F otherwise), or once more than 1000 edges have collected.
        if (status == TimerStates.Invalid ||
            status == TimerStates.Stopped ||
            EF == 0 && status == TimerStates.EStopped ||
            EF != 0 && status == TimerStates.FStopped ||
            recorder.GetCounts(EF) > 1000)
          InitRange();
      }
    }

    internal override void InitOscilloscope(double timeInterval, int pretriggerValueCount, int oscilloscopeValueCount)
    {
      base.InitOscilloscope(timeInterval, pretriggerValueCount, oscilloscopeValueCount);
      // Any rising edge held from an earlier run is dropped so it cannot pair with the first edge
      // of the new run.
      stockedFlag = false;
    }

    internal override OscilloscopeStates SetOscilloscopeValues(IOscilloscope triggeringOscilloscope)
    {
      TimerRecord[] timerRecord = GetNextTimerValues();
      if (timerRecord == null)
        return OscilloscopeStates.Stopped;
      // M counts only the freshly read records, before the held edge is prepended; the Run test at
      // the end relies on this.
      int M = timerRecord.Length;

      // The held rising edge is placed first so the batch's first falling edge pairs with it.
      // Example: a batch [rising 1] is stored; the next batch [falling 3] becomes [rising 1,
      // falling 3], giving midpoint 2 and a velocity of width·0.001 / 2.
      if (stockedFlag)
      {
        TimerRecord[] timeRecord2 = new TimerRecord[timerRecord.Length + 1];
        timeRecord2[0] = stockedValue;
        for (int j = 0; j < M; j++)
          timeRecord2[j + 1] = timerRecord[j];
        timerRecord = timeRecord2;
        stockedFlag = false;
      }

      CASSYQuantity timeQuantity = DefaultXQuantity as CASSYTimerTime;
      for (int i = 0; i < timerRecord.Length; i++)
      {
        // Each non-rising record after index 0 closes the interval that began at record i-1. Its
        // midpoint time, passed through GetTriggeredTime, and its velocity are kept only inside
        // the measurement window, with Factor and Offset applied to the value.
        if (timerRecord[i].Edge != TimerEdges.Rising)
        {
          if (i != 0)
          {
            double time = GetTriggeredTime((timerRecord[i - 1].Time + timerRecord[i].Time) / 2, triggeringOscilloscope);
            double value = .001 * this.InterruptorWidth / (timerRecord[i].Time - timerRecord[i - 1].Time);
            if (IsInMeasurement(time))
            {
              timeQuantity.values.Add(time);
              values.Add(value * Factor + Offset);
            }
          }
        }
        else if (i == timerRecord.Length - 1)
        {
          // A rising edge at the end of the batch has no falling partner yet.
          stockedValue = timerRecord[i];
          stockedFlag = true;
        }
      }

      // Stops once enough values are collected. Otherwise it keeps running while new records
      // arrived or this channel's stop flag is still clear in the timer status.
      if (values.Count >= OscilloscopeCount)
        return OscilloscopeStates.Stopped;
      else if (M > 0 || EF == 0 && (TimerCASSY.TimerStatus & TimerStates.EStopped) == 0 || EF != 0 && (TimerCASSY.TimerStatus & TimerStates.FStopped) == 0)
        return OscilloscopeStates.Run;
      else
        return OscilloscopeStates.Stopped;
    }

    #endregion
  }

  /// <summary>
  /// Wrapper for a CASSY velocity measured with interruptor assembly.
  /// </summary>
  internal abstract class CASSYVelocityTimerQuantity<TInputClass> : CASSYVelocityTimerQuantity where TInputClass : CASSYIO
  {
    /// <summary>
    /// The same input as passed to the base constructor, kept with its concrete type.
    /// </summary>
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
    /// Initializes a new instance of the CASSYVelocityTimerQuantity class.
    /// </summary>
    protected CASSYVelocityTimerQuantity(TInputClass input, string name, string symbol, int ef) :
      this(input, name, symbol, "", ef)
    {
    }

    /// <summary>
    /// Initializes a new instance of the CASSYVelocityTimerQuantity class.
    /// </summary>
    protected CASSYVelocityTimerQuantity(TInputClass input, string name, string symbol, string comment, int ef) :
      base(input, name, symbol, comment, ef)
    {
      this.input = input;
    }

    #endregion
  }
}
