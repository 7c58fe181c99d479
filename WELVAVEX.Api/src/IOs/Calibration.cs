/*
 * Declares the contract for a calibration: its range, the measured value, an adjustable factor and
 * offset with their defaults, and a change event.
 */
using WELVAVEX.Components;
using System;

namespace WELVAVEX.Api.IOs
{
  public enum CalibrationValueType { None, Offset, Factor }

  public interface ICalibration
  {
    CASSYRange Range { get; }
    double MeasuredValue { get; }

    double Factor { get; set; }
    double Offset { get; set; }

    double DefaultFactor { get; }
    double DefaultOffset { get; }

    event EventHandler ValueChanged;
  }

  public enum Calibration { None, On, Off }
}
