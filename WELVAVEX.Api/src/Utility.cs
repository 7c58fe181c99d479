/*
 * Immutable value structs that carry measurement results, each set once through its constructor
 * and read back through getter-only properties, some of which derive further values from the
 * stored fields. Every struct compares field by field through ==, with != and Equals routed
 * through that operator, and hashes by XOR of its field hashes, so equal values hash alike. The
 * types share no state and need no order of calls.
 */
using System;

namespace WELVAVEX.Api
{
	/// <summary>
	/// Holds the minimum, maximum, mean and RMS of a signal, from which the spread and AC part are
	/// derived.
	/// </summary>
	public struct MinMaxMean
	{
		double min;
		double max;
		double mean;
		double rms;

		public double Min {
			get { return min; }
		}

		public double Max {
			get { return max; }
		}

		public double PeakToPeak {
			get { return max - min; }
		}

		/// <summary>
		/// Half the peak-to-peak span, e.g. Min -2 and Max 4 give PeakToPeak 6 and Peak 3.
		/// </summary>
		public double Peak {
			get { return PeakToPeak / 2.0; }
		}

		public double Mean {
			get { return mean; }
		}

		public double Rms {
			get { return rms; }
		}

		/// <summary>
		/// Takes the AC part as the square root of rms squared minus mean squared, e.g. rms 5 and
		/// mean 3 give 4.
		/// </summary>
		public double AC {
			get {
				var ac = Math.Sqrt(rms * rms - mean * mean);
				// When mean exceeds rms, for example through rounding, the square root is NaN and
				// 0 is returned instead.
				return double.IsNaN(ac) ? 0.0 : ac;
			}
		}

		public MinMaxMean(double min, double max, double mean, double rms)
		{
			this.min = min;
			this.max = max;
			this.mean = mean;
			this.rms = rms;
		}

		public override bool Equals(object obj)
		{
			return obj is MinMaxMean && (this == (MinMaxMean)obj);
		}

		public override int GetHashCode()
		{
			return min.GetHashCode() ^ max.GetHashCode() ^ mean.GetHashCode() ^ rms.GetHashCode();
		}

		/// <summary>
		/// Uses double ==, so a NaN field makes a value unequal even to a copy of itself.
		/// </summary>
		public static bool operator ==(MinMaxMean left, MinMaxMean right)
		{
			return left.min == right.min && left.max == right.max && left.mean == right.mean && left.rms == right.rms;
		}

		public static bool operator !=(MinMaxMean left, MinMaxMean right)
		{
			return !(left == right);
		}

	}

	/// <summary>
	/// Holds two RMS values and their shared power, from which the cosine and angle between the two
	/// are derived.
	/// </summary>
	public struct RmsPower
	{
		double rmsA;
		double rmsB;
		double powerAB;
		double phiSign;

		public double RmsA {
			get { return rmsA; }
		}

		public double RmsB {
			get { return rmsB; }
		}

		public double PowerAB {
			get { return powerAB; }
		}

		public double CosPhi {
			// NaN when either RMS is zero or below, which also makes Phi NaN.
			get { return (RmsA > 0.0 && RmsB > 0.0) ? PowerAB / RmsA / RmsB : double.NaN; }
		}

		public double Phi {
			// Returns degrees, with the sign taken from phiSign: with RmsA 2, RmsB 3 and PowerAB
			// 3, CosPhi is 0.5, Acos gives 60 degrees, and phiSign -1 yields -60.
			get { return phiSign * Math.Acos(CosPhi) / Math.PI * 180.0; }
		}

		public RmsPower(double rmsA, double rmsB, double powerAB, double phiSign)
		{
			this.rmsA = rmsA;
			this.rmsB = rmsB;
			// Clamps the power into the range plus or minus rmsA times rmsB, so CosPhi stays
			// within -1 to 1 for non-negative RMS values and Acos gets a valid input; e.g. rmsA 2,
			// rmsB 3 and powerAB 6.1 store 6, giving CosPhi 1 and Phi 0.
			this.powerAB = Math.Min(Math.Max(powerAB, -rmsA * rmsB), rmsA * rmsB);
			this.phiSign = phiSign;
		}

		public override bool Equals(object obj)
		{
			return obj is RmsPower && (this == (RmsPower)obj);
		}

		public override int GetHashCode()
		{
			return rmsA.GetHashCode() ^ rmsB.GetHashCode() ^ powerAB.GetHashCode() ^ phiSign.GetHashCode();
		}

		public static bool operator ==(RmsPower left, RmsPower right)
		{
			return left.rmsA == right.rmsA && left.rmsB == right.rmsB && left.powerAB == right.powerAB && left.phiSign == right.phiSign;
		}

		public static bool operator !=(RmsPower left, RmsPower right)
		{
			return !(left == right);
		}
	}

	/// <summary>
	/// Three independent values, compared and hashed the same way as the other structs.
	/// </summary>
	public struct TripleValues
	{
		double value1;
		double value2;
		double value3;

		public double Value1 {
			get { return value1; }
		}

		public double Value2 {
			get { return value2; }
		}

		public double Value3 {
			get { return value3; }
		}

		public TripleValues(double v1, double v2, double v3)
		{
			value1 = v1;
			value2 = v2;
			value3 = v3;
		}

		public override bool Equals(object obj)
		{
			return obj is TripleValues && (this == (TripleValues)obj);
		}

		public override int GetHashCode()
		{
			return value1.GetHashCode() ^ value2.GetHashCode() ^ value3.GetHashCode();
		}

		public static bool operator ==(TripleValues left, TripleValues right)
		{
			return left.value1 == right.value1 && left.value2 == right.value2 && left.value3 == right.value3;
		}

		public static bool operator !=(TripleValues left, TripleValues right)
		{
			return !(left == right);
		}
	}

	/// <summary>
	/// Marked not CLS compliant because it exposes a uint.
	/// </summary>
	[CLSCompliant(false)]
	public struct TimerCounter
	{
		double remainingTime;
		uint counts;

		public double RemainingTime {
			get { return remainingTime; }
		}

		public uint Counts {
			get { return counts; }
		}

		public TimerCounter(double remainingTime, uint counts)
		{
			this.remainingTime = remainingTime;
			this.counts = counts;
		}

		public override bool Equals(object obj)
		{
			return obj is TimerCounter && (this == (TimerCounter)obj);
		}

		public override int GetHashCode()
		{
			return remainingTime.GetHashCode() ^ counts.GetHashCode();
		}

		public static bool operator ==(TimerCounter left, TimerCounter right)
		{
			return left.remainingTime == right.remainingTime && left.counts == right.counts;
		}

		public static bool operator !=(TimerCounter left, TimerCounter right)
		{
			return !(left == right);
		}
	}

	/// <summary>
	/// Holds a time with two separate counts, one of which GetCounts picks by a selector.
	/// </summary>
	public struct TimerRecorder
	{
		double time;
		int eCounts;
		int fCounts;

		public double Time {
			get { return time; }
		}

		public int ECounts {
			get { return eCounts; }
		}

		public int FCounts {
			get { return fCounts; }
		}

		/// <summary>
		/// Only the lowest bit of ef matters: odd values such as 1 or 3 pick fCounts, even values
		/// such as 0 or 2 pick eCounts.
		/// </summary>
		public int GetCounts(int ef)
		{
			return (ef & 1) != 0 ? fCounts : eCounts;
		}

		public TimerRecorder(double time, int eCounts, int fCounts)
		{
			this.time = time;
			this.eCounts = eCounts;
			this.fCounts = fCounts;
		}

		public override bool Equals(object obj)
		{
			return obj is TimerRecorder && (this == (TimerRecorder)obj);
		}

		public override int GetHashCode()
		{
			return time.GetHashCode() ^ eCounts.GetHashCode() ^ fCounts.GetHashCode();
		}

		public static bool operator ==(TimerRecorder left, TimerRecorder right)
		{
			return left.time == right.time && left.eCounts == right.eCounts && left.fCounts == right.fCounts;
		}

		public static bool operator !=(TimerRecorder left, TimerRecorder right)
		{
			return !(left == right);
		}
	}

	/// <summary>
	/// Pairs a time with a position.
	/// </summary>
	public struct TimerBmw
	{
		double time;
		double position;

		public double Time {
			get { return time; }
		}

		public double Position {
			get { return position; }
		}

		public TimerBmw(double time, double position)
		{
			this.time = time;
			this.position = position;
		}

		public override bool Equals(object obj)
		{
			return obj is TimerBmw && (this == (TimerBmw)obj);
		}

		public override int GetHashCode()
		{
			return time.GetHashCode() ^ position.GetHashCode();
		}

		public static bool operator ==(TimerBmw left, TimerBmw right)
		{
			return left.time == right.time && left.position == right.position;
		}

		public static bool operator !=(TimerBmw left, TimerBmw right)
		{
			return !(left == right);
		}
	}

	/// <summary>
	/// Pairs a TimerEdges value with the time at which it was recorded.
	/// </summary>
	public struct TimerRecord
	{
		TimerEdges edge;
		double time;

		public TimerEdges Edge {
			get { return edge; }
		}

		public double Time {
			get { return time; }
		}

		public TimerRecord(TimerEdges edge, double time)
		{
			this.edge = edge;
			this.time = time;
		}

		public override bool Equals(object obj)
		{
			return obj is TimerRecord && (this == (TimerRecord)obj);
		}

		public override int GetHashCode()
		{
			// XORs the time hash with the edge hash, in line with == comparing both fields.
			return time.GetHashCode() ^ edge.GetHashCode();
		}

		public static bool operator ==(TimerRecord left, TimerRecord right)
		{
			return left.time == right.time && left.edge == right.edge;
		}

		public static bool operator !=(TimerRecord left, TimerRecord right)
		{
			return !(left == right);
		}
	}
}
