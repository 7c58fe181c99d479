/*
 * Defines the quantity contracts shared across components: IQuantity describes a value with its
 * name, symbol, unit, range, decimals, display text and change events, and the smaller interfaces
 * add editing, formula parsing, tree selection and display hints. IEditQuantity and IRangeQuantity
 * redeclare chosen IQuantity members with setters through new, so one public property with get and
 * set in an implementing class satisfies both the read-only and the read-write declaration.
 */
using System;
using System.Drawing;

namespace WELVAVEX.Components
{
  /// <summary>
  /// Cartesian is the first member and so the value of an unset CoordinateSystem.
  /// </summary>
  public enum CoordinateSystem { Cartesian, PolarXTurnsLeft, PolarYTurnsRight }

  public interface IText
  {
    string Text { get; }
  }

  public interface IQuantity : IText
  {
    string Name { get; }
    string Symbol { get; }
    string ToolTipText { get; }
    string Unit { get; }
    double Min { get; }
    double Max { get; }
    double Scale { get; }
    int Dec { get; }
    bool DecForAll { get; }
    bool Binary { get; }
    double Value { get; }
    Color ValueColor { get; }
    string ValueText { get; }
    bool OverRange { get; }
    IQuantity DefaultXQuantity { get; }
    bool IsFft { get; }
    bool IsMcaX { get; }
    bool IsMcaY { get; }
    bool IsManualParameter { get; }
    bool Visible { get; }

    event EventHandler NameChanged;
    event EventHandler SymbolChanged;
    event EventHandler TextChanged;
    event EventHandler RangeChanged;
    event EventHandler ValueChanged;
  }

  public interface IEditQuantity : IQuantity
  {
    new string Name { get; set; }
    new string Symbol { get; set; }
    new string Unit { get; set; }
    new double Min { get; set; }
    new double Max { get; set; }
    new int Dec { get; set; }
    /// <summary>
    /// DecEnabled has only a getter, so whether Dec may be edited is decided by the implementer,
    /// not by callers.
    /// </summary>
    bool DecEnabled { get; }
  }

  public interface IRangeQuantity : IQuantity
  {
    new double Min { get; set; }
    new double Max { get; set; }
    new int Dec { get; set; }
  }

  /// <summary>
  /// Pairs a settable Formula text with its parse results (MathFormula, ErrorPosition, Value and
  /// IsConstant); FormulaParsed is the event for observing a new parse.
  /// </summary>
  public interface IParser
  {
    string Formula { get; set; }
    string MathFormula { get; }
    int ErrorPosition { get; }
    double Value { get; set; }
    bool IsConstant { get; }

    event EventHandler FormulaParsed;
  }

  public interface ISelectedTreeNode
  {
    /// <summary>
    /// SelectableInAddition is read-only next to the settable Selected, so an implementer reports
    /// it and callers cannot change it.
    /// </summary>
    bool Selected { get; set; }
    bool SelectableInAddition { get; }
  }

  public interface IShowInvalidMark
  {
    bool ShowInvalidMark { get; }
  }

  public interface ITreeNodeColor
  {
    Color Color { get; }
  }
}
