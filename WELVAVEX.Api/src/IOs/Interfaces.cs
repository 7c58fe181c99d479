/*
 * Declares the capability interfaces, delegates and option enums that CASSY inputs, outputs and
 * quantities implement or use. A component takes on a feature such as ranges, auto-ranging,
 * taring, timers, MCA settings, CAN/LIN filtering, waveforms or persistence by implementing the
 * matching interface, so the feature is reached through that interface rather than the concrete
 * type. Several interfaces build on others (IAutoRange and IRangeMax on IRange, IEditValue on
 * IDragValue, and IRunPersistent, IOutputFormula, IWaveform and IInterruptorWidth on IPersistent),
 * so an implementer must supply the base members too.
 */
using System;
using System.Xml;
using System.Collections.ObjectModel;

using WELVAVEX.Components;
using WELVAVEX.Api.IOs.CommIOs;

namespace WELVAVEX.Api.IOs
{
  #region Delegates
  public delegate double Calculator();

  public delegate bool Validator();

  /// <summary>
  /// Signature of a factory that builds the CASSYIO for one input of a CASSY from the input index
  /// and sensor box number plus the two flags labm and combineInputs.
  /// </summary>
  public delegate CASSYIO CreateSensorIO(CASSY cassy, int index, int sensorBox, bool labm, bool combineInputs);

  #endregion

  /// <summary>
  /// Normal is the first member and therefore the value of an unset Measurement field.
  /// </summary>
  public enum Measurement { Normal, Mean, Rms, Peak, AC, Manual }
  public enum Origin { Left, Center, Right }

  public enum ValueDisplay { None, Boolean, Percent }

  public enum Tare { ToZero, To100Percent, To370Ppm }

  public enum MeasurementMode { SingleMeasurement, SlowOscilloscope, FastOscilloscope, AutoOscilloscope }

  /// <summary>
  /// None is 0, the default; each other member names a condition under which oscilloscope mode
  /// cannot be used as requested.
  /// </summary>
  public enum OscilloscopeError
  {
    None,
    SingleMeasurement,
    IncompatibleCASSYIO,
    IncompatibleQuantities,
    IncompatibleCASSYs,
    IncompatibleOscilloscopeInterval,
    ManyValues,
    TooManyValues,
  }

  public enum ScanMode { ScanOnly, ConvertPossible, ConvertAll }

  public enum SensorMCalibrationLocation { FirstHeaderWP, QuantityHeadersWP, AllWP }

  public interface ICASSYQuantity : IQuantity, ISelectedTreeNode
  {
    CASSYIO Input { get; }

    event EventHandler SelectedChanged;
    event EventHandler GlobalCalibrationChanged;
  }

  public interface IMeasurement
  {
    Measurement Measurement { get; set; }
    bool VariableMeanTime { get; }
    double MeanTime { get; set; }

    event EventHandler MeasurementChanged;
    event EventHandler MeanTimeChanged;
  }

  public interface IOrigin
  {
    CASSYRange Range { get; }
    Measurement Measurement { get; set; }
    Origin Origin { get; set; }

    event EventHandler RangeChanged;
  }

  public interface IRange
  {
    EventCollection<CASSYRange> Ranges { get; }
    CASSYRange Range { get; }
    int RangeIndex { get; set; }

    Measurement Measurement { get; }
    Origin Origin { get; }

    event EventHandler RangeChanged;
  }

  public interface IBoxLed
  {
    void DoBoxLed();
  }

  /// <summary>
  /// Adds an on/off switch for automatic range selection to IRange, plus DoAutoRange to trigger it
  /// directly.
  /// </summary>
  public interface IAutoRange : IRange
  {
    bool AutoRange { get; set; }
    void DoAutoRange();
  }

  public interface IRangeMax : IRange // independent from IAutoRange
  {
    double RangeMax { get; set; }
  }

  public interface ITare
  {
    Tare Tare { get; }
    void DoTare();
  }

  /// <summary>
  /// Marks a quantity whose value can be measured as RMS.
  /// </summary>
  public interface IRmsMeasurement
  {
  }

  public interface ITimerStop
  {
    bool TimerStop { get; set; }
    int TimerStopCount { get; set; }
  }

  /// <summary>
  /// Declared without an access modifier, so ITimerStart is internal and only usable inside this
  /// assembly.
  /// </summary>
  interface ITimerStart
  {
    bool TimerStart { get; set; }
  }

  public interface ITimerInvertEdges
  {
    bool TimerInvertEdges { get; set; }
  }

  public interface ITimerPending
  {
    bool TimerPending { get; set; }
  }

  public interface ITimerPendulum
  {
    bool TimerPendulum { get; set; }
  }

  public interface ITriggered
  {
    bool Triggered { get; }
  }

  /// <summary>
  /// Collects McaSettings objects through AddLoadedSettings and returns them by index, with Count
  /// giving how many are held.
  /// </summary>
  public interface ILoadedMcaSettings
  {
    int Count { get; }
    void AddLoadedSettings(McaSettings settings);
    McaSettings GetLoadedSettings(int index);
  }

  /// <summary>
  /// Also internal, like ITimerStart, because no access modifier is given.
  /// </summary>
  interface IMcaControl
  {
    double PlannedTime { get; set; }
    void Stop();
  }

  /// <summary>
  /// Unlike ICalibration, MeasuredValue here has a setter, so a value can be written into the
  /// object; AllowDrop reports whether that is currently allowed.
  /// </summary>
  public interface IDragValue
  {
    bool AllowDrop { get; }
    double MeasuredValue { get; set; }
  }

  public interface IEditValue : IDragValue
  {
    int Dec { get; }
    string Unit { get; }
    event EventHandler RangeChanged;
    event EventHandler ValueChanged;
  }

  public interface IToggle
  {
    bool Toggle { get; set; }
  }

  public interface ISensorQuantities
  {
    /// <summary>
    /// Both collections are read-only views, so the quantities cannot be added or removed through
    /// this interface.
    /// </summary>
    ReadOnlyCollection<CASSYQuantity> SensorQuantities { get; }
    ReadOnlyCollection<CASSYQuantity> SensorQuantities2 { get; }
  }

  public interface IScaleMinMax
  {
    double DefaultMin { get; }
    double DefaultMax { get; }
    void ResetScale(bool xyAxes);
  }

  /// <summary>
  /// Reading accepts two formats, a line-based AnsiStreamReader (with the addedLine flag) and XML
  /// one attribute at a time, but writing goes to XML only.
  /// </summary>
  public interface IPersistent
  {
    void ReadAttributes(AnsiStreamReader reader, bool addedLine);
    void ReadAttribute(XmlReader xml);
    void WriteAttributes(XmlWriter xml);
  }

  /// <summary>
  /// Adds child elements and index-based operations (Insert, Remove, Select, Accept) to attribute
  /// persistence; LoadedCount is kept apart from Count, so the two can differ.
  /// </summary>
  public interface IRunPersistent : IPersistent
  {
    int LoadedCount { get; }

    void ReadElements(XmlReader xml);
    void WriteElements(XmlWriter xml);
    int Count { get; }
    void Insert(int index);
    void Remove(int index);
    void Select(int index);
    void Accept(int index);
    void Fixup();
    void RemoveCalibrations();
  }

  public interface IOutputFormula : IPersistent
  {
    bool Selected { get; }
    ValueDisplay ValueDisplay { get; }
    string Symbol { get; }
    double Value { get; }
    bool ValueValid { get; }
    IParser Parser { get; set; }

    event EventHandler ValueChanged;
  }

  public interface IWaveform : IPersistent
  {
    bool VoltageControl { get; }
    bool SingleShot { get; set; }

    Waveforms Waveform { get; set; }
    IWaveformParser WaveformParser { get; set; }
    IParser FrequencyParser { get; set; }
    IParser AmplitudeParser { get; set; }
    IParser OffsetParser { get; set; }
    IParser RatioParser { get; set; }
  }

  /// <summary>
  /// Extends IParser with a sample table: SetWaveform installs an array of values, Length reports
  /// its size and GetValue reads one entry by index.
  /// </summary>
  public interface IWaveformParser : IParser
  {
    int Length { get; }
    void SetWaveform(double[] values);
    double GetValue(int index);
  }

  public interface IGateTime
  {
    double GateTime { get; set; }
  }

  /// <summary>
  /// CalcParity takes a message string and returns a string; LastMessage exposes a stored message
  /// alongside it.
  /// </summary>
  public interface ILinParityCalculator
  {
    string LastMessage { get; }
    string CalcParity(string message);
  }

  public interface ICanCrcCalculator
  {
    string LastMessage { get; }
    string CalcCrc(string message);
  }

  /// <summary>
  /// Picks out one frame ID and a bit window of its data: DataBitStart and DataBitCount are
  /// settable, while the ID's bit pattern and bit count are read-only.
  /// </summary>
  public interface ICanLinFilter
  {
    ReadOnlyCollection<string> Ids { get; }
    string Id { get; set; }
    int IdBits { get; }
    int IdBitCount { get; }
    int DataBitStart { get; set; }
    int DataBitCount { get; set; }
  }

  /// <summary>
  /// Adds the choice of display format from CanLinDisplay to the filter settings.
  /// </summary>
  public interface ICanLinBus : ICanLinFilter
  {
    CanLinDisplay Display { get; set; }
  }

  public interface IInterruptorWidth : IPersistent
  {
    double InterruptorWidth { get; set; }
  }

  public interface IBmwTime
  {
    double BmwTime { get; }
  }

  public interface IRadius
  {
    double Radius { get; set; }
  }

  public interface IMirror
  {
    Mirror Mirror { get; }
    void DoMirror();
  }

  public enum Mirror { MirrorS, MirrorA }

  public enum DefaultAxisMode { Index, Time, Quantity }

  public enum QuantityType { Input, Output }
}
