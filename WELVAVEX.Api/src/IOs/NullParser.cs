using System;

namespace WELVAVEX.Api.IOs
{
  /// <summary>
  /// Null implementation of IParser.
  /// </summary>
  internal class NullParser : WELVAVEX.Components.IParser
  {
    private string formula = "0";
    private double val = 0;

    #region Properties

    /// <summary>
    /// Gets or sets the formula to parse.
    /// </summary>
    public string Formula
    {
      get { return formula; }
      set { formula = value; }
    }

    /// <summary>
    /// Gets the parsed formula in mathematical notation.
    /// </summary>
    public string MathFormula
    {
      // No error position (-1) and IsConstant true, so callers treat this parser as always valid.
      get { return null; }
    }

    /// <summary>
    /// Gets the error position.
    /// </summary>
    public int ErrorPosition
    {
      get { return -1; }
    }

    /// <summary>
    /// Gets the value of a constant formula.
    /// </summary>
    public double Value
    {
      get { return val; }
      set { SetValue(value); }
    }

    private void SetValue(double value)
    {
      // The event is raised only on an actual change, so setting the same value again does not
      // re-trigger listeners.
      if (val != value)
      {
        val = value;
        OnFormulaParsed();
      }
    }

    /// <summary>
    /// Gets a value that indicating if the value is constant.
    /// </summary>
    public bool IsConstant
    {
      get { return true; }
    }

    #endregion

    #region Events

    /// <summary>
    /// Occurs when the formula is parsed.
    /// </summary>
    public event EventHandler FormulaParsed;

    /// <summary>
    /// Raises the FormulaParsed event.
    /// </summary>
    protected internal void OnFormulaParsed()
    {
      if (FormulaParsed != null)
        FormulaParsed(this, EventArgs.Empty);
    }

    #endregion
  }

  /// <summary>
  /// Null implementation of IWaveformParser.
  /// </summary>
  internal class NullWaveformParser : NullParser, IWaveformParser
  {
    /// <summary>
    /// Starts as a single zero sample, so Length is 1 and GetValue(0) is valid before any waveform
    /// is set.
    /// </summary>
    private double[] waveform = new double[1];

    #region Properties

    /// <summary>
    /// Gets the length of the waveform.
    /// </summary>
    public int Length
    {
      get { return waveform.Length; }
    }

    #endregion

    #region Methods

    /// <summary>
    /// Sets the waveform.
    /// </summary>
    public void SetWaveform(double[] values)
    {
      // Stores a copy, so later changes to the caller's array do not alter the waveform. A null
      // array throws here.
      waveform = (double[])values.Clone();
      OnFormulaParsed();
    }

    /// <summary>
    /// Gets the value of the waveform at the specified index.
    /// </summary>
    public double GetValue(int index)
    {
      return waveform[index];
    }

    #endregion
  }
}
