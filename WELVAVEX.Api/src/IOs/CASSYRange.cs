/*
 * Holds one measuring range of a CASSY input: its limits, scale, decimal count, unit and
 * calibration (box offset and box scale). Min, Max, Dec, Precision, Unit and SetRange raise
 * RangeChanged only when a stored value actually changes. Calibration changes raise no event. The
 * constructor moves a trailing " (...)" part of the unit text into Comment. GetDisplayedMin and
 * GetDisplayedMax turn the stored limits into the shown limits for a measurement kind and origin,
 * and ToString and ToShortString build the range label from those two values.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace WELVAVEX.Api.IOs
{
    public class CASSYRange
    {
        CASSYRanges range1;
        CASSYRanges range2;
        double boxOffset;
        double boxScale;
        /// <summary>
        /// Box scale given to the constructor, kept so ResetCalibration can restore it after a
        /// calibration factor has replaced boxScale.
        /// </summary>
        double madeBoxScale;
        double min;
        double max;
        double scale;
        /// <summary>
        /// The Dec setter clamps this to 0..9, but the constructor and SetRange store it unchecked.
        /// </summary>
        int dec;
        string unit;
        string comment;

        [Browsable(false)]
        public CASSYRanges Range1 { get { return range1; } }
        [Browsable(false)]
        public CASSYRanges Range2 { get { return range2; } }
        [Browsable(false)]
        public double BoxOffset { get { return boxOffset; } internal set { boxOffset = value; } }
        [Browsable(false)]
        public double BoxScale { get { return boxScale; } internal set { boxScale = value; } }
        [Browsable(false)]
        public double Min { get { return min; } set { SetMin(value); } }
        [Browsable(false)]
        public double Max { get { return max; } set { SetMax(value); } }
        [Browsable(false)]
        public double Width { get { return max - min; } }
        [Browsable(false)]
        public double Scale { get { return scale; } }
        [Browsable(false)]
        public int Dec { get { return dec; } set { SetDec(value); } }
        [Browsable(false),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public double Precision { get { return Math.Pow(10, -Dec); } set { SetPrecision(value); } }
        [Browsable(false)]
        public string Unit { get { return unit; } internal set { SetUnit(value); } }
        [Browsable(false)]
        public string Comment { get { return comment; } }

        public event EventHandler RangeChanged;

        /// <summary>
        /// Single-range form: Range2 gets the same value as Range1.
        /// </summary>
        public CASSYRange(CASSYRanges r1, double boxScale, double min, double max, double scale, int dec, string unit)
            : this(r1, r1, boxScale, min, max, scale, dec, unit)
        {
        }

        public CASSYRange(CASSYRanges r1, CASSYRanges r2, double boxScale, double min, double max, double scale, int dec, string unit)
        {
            range1 = r1;
            range2 = r2;
            this.boxScale = boxScale;
            madeBoxScale = boxScale;
            this.min = min;
            this.max = max;
            this.scale = scale;
            this.dec = dec;
            // unit must not be null, or IndexOf throws. Text from " (" on becomes Comment: "V
            // (rms)" gives Unit "V" and Comment " (rms)". Without " (" Comment is empty.
            int i = unit.IndexOf(" (", StringComparison.Ordinal);
            if (i >= 0)
            {
                this.unit = unit.Substring(0, i);
                // Unit already holds the first i characters here, so this length takes the rest of
                // the string.
                comment = unit.Substring(i, unit.Length - Unit.Length);
            }
            else
            {
                this.unit = unit;
                comment = "";
            }
        }

        /// <summary>
        /// Goes back to the box scale the range was made with and no box offset.
        /// </summary>
        internal void ResetCalibration()
        {
            boxOffset = 0;
            boxScale = madeBoxScale;
        }

        /// <summary>
        /// A calibration value applies only if its RangeMask shares a bit with rangeMask. Offset
        /// sets BoxOffset, Factor sets BoxScale, and other types are ignored.
        /// </summary>
        internal void SetCalibrationValue(int rangeMask, CalibrationValue value)
        {
            if ((value.RangeMask & rangeMask) != 0)
            {
                switch (value.ValueType)
                {
                    case CalibrationValueType.Offset:
                        BoxOffset = value.Value;
                        break;
                    case CalibrationValueType.Factor:
                        BoxScale = value.Value;
                        break;
                }
            }
        }

        /// <summary>
        /// Raises RangeChanged once and returns true if any of the five values differ, otherwise
        /// returns false. Unit is stored as given, without splitting off a comment, and Comment
        /// keeps its value.
        /// </summary>
        public bool SetRange(double min, double max, double scale, int dec, string unit)
        {
            if (this.min != min || this.max != max || this.scale != scale || this.dec != dec || this.unit != unit)
            {
                this.min = min;
                this.max = max;
                this.scale = scale;
                this.dec = dec;
                this.unit = unit;
                OnRangeChanged();
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Uses the displayed limits, not Min and Max, formatted with the current culture. A range
        /// -10..10 in "V" gives "-10 V .. 10 V" followed by Comment.
        /// </summary>
        public string ToString(Measurement measurement, Origin origin)
        {
            double min = GetDisplayedMin(measurement, origin);
            double max = GetDisplayedMax(measurement, origin);
            if (string.IsNullOrEmpty(Unit))
                return string.Format(CultureInfo.CurrentCulture, "{0} .. {1}{2}", min, max, Comment);
            else
                return string.Format(CultureInfo.CurrentCulture, "{0} {2} .. {1} {2}{3}", min, max, Unit, Comment);
        }

        /// <summary>
        /// A displayed minimum of 0 shows only the maximum, a symmetric range shows "±max", and
        /// anything else falls back to ToString. Example: an Rms range -10..10 in "V" is displayed
        /// as 0..7, so the result is "7 V".
        /// </summary>
        public string ToShortString(Measurement measurement, Origin origin)
        {
            double min = GetDisplayedMin(measurement, origin);
            double max = GetDisplayedMax(measurement, origin);
            if (min == 0.0)
            {
                if (string.IsNullOrEmpty(Unit))
                    return string.Format(CultureInfo.CurrentCulture, "{0}{1}", max, Comment);
                else
                    return string.Format(CultureInfo.CurrentCulture, "{0} {1}{2}", max, Unit, Comment);
            }
            else if (min == -max)
            {
                if (string.IsNullOrEmpty(Unit))
                    return string.Format(CultureInfo.CurrentCulture, "±{0}{1}", max, Comment);
                else
                    return string.Format(CultureInfo.CurrentCulture, "±{0} {1}{2}", max, Unit, Comment);
            }
            else
                return ToString(measurement, origin);
        }

        /// <summary>
        /// For Rms, AC and Peak, a symmetric range with positive Max (e.g. -10..10) starts at 0.
        /// Otherwise the origin rule below decides.
        /// </summary>
        public double GetDisplayedMin(Measurement measurement, Origin origin)
        {
            switch (measurement)
            {
                case Measurement.Rms:
                case Measurement.AC:
                case Measurement.Peak:
                    if (Max>0 && Max == -Min)
                        return 0;
                    break;
            }
            // With the origin on the left, a range that spans zero is shown as starting at 0.
            if (origin == Origin.Left && (Min < 0) && (Max > 0))
                return 0;
            else
                return Min;
        }

        /// <summary>
        /// For Rms and AC, a symmetric range shows 0.7·Max cut to two significant digits. Max 10:
        /// 0.7·10 = 7, Trunc10(7) = 1, 7/1·10 + 0.1 = 70.1, truncated to 70, then /10·1 = 7. Max 15
        /// gives 10.5, which is cut to 10. The + 0.1 makes a product landing at 69.99999 still
        /// truncate to 70. Peak keeps Max.
        /// </summary>
        public double GetDisplayedMax(Measurement measurement, Origin origin)
        {
            if ((measurement == Measurement.Rms) || (measurement == Measurement.AC))
            {
                if (Max > 0 && Max == -Min)
                    return Math.Truncate(0.7 * Max / Trunc10(0.7 * Max) * 10 + 0.1) / 10 * Trunc10(0.7 * Max);
            }
            // Mirror of the left-origin rule in GetDisplayedMin: with the origin on the right, a
            // range spanning zero ends at 0.
            if (origin == Origin.Right && (Min < 0) && (Max > 0))
                return 0;
            else
                return Max;
        }

        private void SetMin(double value)
        {
            if (min != value)
            {
                min = value;
                OnRangeChanged();
            }
        }

        private void SetMax(double value)
        {
            if (value != max)
            {
                max = value;
                OnRangeChanged();
            }
        }

        /// <summary>
        /// Clamps before comparing, so -1 stores 0 and raises RangeChanged only if Dec was not
        /// already 0.
        /// </summary>
        private void SetDec(int value)
        {
            if (value < 0)
                value = 0;
            if (value > 9)
                value = 9;
            if (dec != value)
            {
                dec = value;
                OnRangeChanged();
            }
        }

        private void SetUnit(string value)
        {
            if (unit != value)
            {
                unit = value;
                OnRangeChanged();
            }
        }

        /// <summary>
        /// Dec = -round(log10|value| - 0.3). So 0.01 gives 2, and 0.005 gives -round(-2.60) = 3.
        /// Steps from about 0.63·10^-n to 6.3·10^-n give n, and the Dec setter clamps the result to
        /// 0..9. Zero is skipped, since log10(0) is negative infinity.
        /// </summary>
        private void SetPrecision(double value)
        {
            if (value != 0.0)
                Dec = -(int)Math.Round(Math.Log10(Math.Abs(value)) - 0.3);
        }

        private void OnRangeChanged()
        {
            if (RangeChanged != null)
                RangeChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Returns the power of ten of the leading digit of |value|: 350 gives 100, and -0.05 gives
        /// 0.01. The 1.00001 factor keeps an exact power such as 1000 in its own decade even if
        /// Log10 comes out just below 3. Zero returns 0 instead of going through Log10(0).
        /// </summary>
        public static double Trunc10(double value)
        {
            if (value == 0)
                return 0;
            return Math.Pow(10, Math.Floor(Math.Log10(Math.Abs(1.00001 * value))));
        }
    }
}
