/*
 * Turns each measurement range of a CASSYQuantity into the scale settings an analog meter draws: a
 * power-of-1000 scale factor with a unit prefix, the scaled maximum, division counts and a number
 * format. ConvertFrom builds one array per quantity with one entry per range. NoInput holds
 * placeholder scales, a 10 V maximum and a 3 A maximum. Scale and ClipToRange map measured values
 * into the drawn range.
 */
using System;
using WELVAVEX.Api.IOs;
using System.Runtime.CompilerServices;

namespace WELVAVEX.Multimeter
{
	public class CASSYRangeUI
	{
		public static readonly CASSYRangeUI[][] NoInput = new[] { new[] { new CASSYRangeUI("V") }, new[] { new CASSYRangeUI("A", true) } };
		public CASSYQuantity Quantity { get; set; }
		
		public int Index { get; set; }
		
		public int ScaleFactor { get; set; }
		
		public double Maximum { get; set; }
		public float ScaledMaximum { get { return (float)Maximum / ScaleFactor; } }
		
		public int SmallDivs { get; set; }
		
		public int LargeDivs { get; set; }
		
		public double NumberDistance { get; set; }
		
		public string StringFormat { get; set; }
		
		public string Unit { get; set; }
		
		/// <summary>
		/// Multiplies by 1000 until max reaches at least 0.5. For example, 0.03 becomes 30 with
		/// factor 1000, and 0.0003 needs 1,000,000 to become 300.
		/// </summary>
		private static int GetScaleFactor(double max)
			{
				var factor = 1;
				while (factor * max < 0.5)
					factor *= 1000;
				return factor;
			}
		
		/// <summary>
		/// Brings the distance into roughly [0.95, 9.5] by powers of ten and then rounds it. A
		/// leading 1 gives 2 large divisions, a 5 gives 5, and anything else gives 1. For example,
		/// 0.5 becomes 5 and returns 5, while 20 becomes 2 and returns 1.
		/// </summary>
		private static int GetLargeDivs(double numberDistance)
			{
				while (numberDistance < 0.95)
					numberDistance *= 10;

				while (numberDistance > 9.5)
					numberDistance /= 10;

				switch ((int)Math.Round(numberDistance))
					{
						case 1:
							return 2;
						case 5:
							return 5;
						default:
							return 1;
					}
			}
		
		private static string GetFormat(int scale, double max)
			{
				// A scaled maximum under 2.5 gets one optional decimal, and larger maxima are
				// shown as whole numbers.
				return scale * max < 2.5 ? "0.#" : "N0";
			}
		
		private static string GetUnit(int scale, string unit)
			{
				string prefix = "";
				// Only factors of 1000 and 1,000,000 get a prefix; any larger factor leaves the
				// unit bare.
				if (scale == 1000)
					prefix = "m";
				else if (scale == 1000000)
					prefix = "µ";
				return prefix + unit;
			}
		
		public static float ClipToRange(float value, float range, float percentage)
			{
				// For example, with value 12, range 10 and percentage 5 the limit is 10.5, so 12
				// returns 10.5 and −12 returns −10.5.
				if (Math.Abs(value) > range * (1 + percentage / 100))
					return Math.Sign(value) * range * (1 + percentage / 100);
				else
					return value;
			}
		
		public static CASSYRangeUI[][] ConvertFrom(params CASSYQuantity[] quantities)
			{
				var r = new CASSYRangeUI[quantities.Length][];
				for (int i = 0; i < quantities.Length; i++)
					{
						r[i] = new CASSYRangeUI[quantities[i].Ranges.Count];
						for (int j = 0; j < r[i].Length; j++)
							r[i][j] = new CASSYRangeUI(quantities[i], j);
					}
				return r;
			}
		
		public CASSYRangeUI(CASSYQuantity quantity, int index)
			{
				CASSYRange range = quantity.Ranges[index];
				Quantity = quantity;
				Index = index;
				ScaleFactor = GetScaleFactor(range.Max);
				// Maximum and NumberDistance are stored in scaled units, and ScaledMaximum divides
				// back to device units. For example, Max 0.03 gives factor 1000, Maximum 30 and
				// ScaledMaximum 0.03.
				Maximum = ScaleFactor * range.Max;
				NumberDistance = ScaleFactor * range.Scale;
				SmallDivs = 10;
				LargeDivs = GetLargeDivs(NumberDistance);
				StringFormat = GetFormat(ScaleFactor, range.Max);
				Unit = GetUnit(ScaleFactor, quantity.Unit);
			}
		
		public CASSYRangeUI(string unit, bool threes = false)
			{
				Quantity = null;
				Index = 0;
				ScaleFactor = 1;
				Maximum = threes ? 3 : 10;
				NumberDistance = threes ? 1 : 5;
				SmallDivs = 10;
				LargeDivs = threes ? 2 : 5;
				StringFormat = "";
				Unit = unit;
			}
		
		public float Scale(float value)
			{
				return ScaleFactor * value;
			}
	}
}
