/*
 * Animates a continuous range position that is pulled toward the nearest whole number, so a flung
 * range selector settles on one of Ranges positions. Reset sets the position and velocity.
 * CalculateRange then advances in 1/60 s frames, in the same way as the needle, and wraps the
 * result into [0, Ranges) with Utilities.Modulo. Utilities provides modulo overloads whose result
 * is not negative for negative dividends.
 */
using System;

namespace WELVAVEX.Multimeter.AnalogMeter
{
	public class RangeAnimator
	{
		public const long FRAME_TIME = 16666666;
		public const double MINIMUM_DISTANCE = 0.01;
		public const double MINIMUM_VELOCITY = 0.1;
		private double attraction;
		private double friction;
		private double range;
		private double velocity;
		private readonly object lockContext = new object();
		public double Range {
			get {
				return range;
			}
		}
		public int Ranges {
			get;
			set;
		}
		public bool IsSettled {
			get {
				return Math.Abs(velocity) <= MINIMUM_VELOCITY && Math.Abs(Math.Round(range) - range) <= MINIMUM_DISTANCE;
			}
		}
		
		public RangeAnimator(double attraction, double friction, int ranges)
			{
				this.attraction = attraction;
				this.friction = friction;
				Ranges = ranges;
			}
		
		public void Reset(float newRange, float newVelocity)
			{
				lock(lockContext)
				{
					range = newRange;
					velocity = newVelocity;
				}
			}
		
		public double CalculateRange(long dt)
			{
				long at = 0;
				if (dt != 0)
					lock (lockContext)
				{
					while(!IsSettled && at <= dt - FRAME_TIME)
						{
							CalculateFrame(FRAME_TIME);
							at += FRAME_TIME;
						}
					if (!IsSettled)
						CalculateFrame(dt - at);
				}
				lock (lockContext)
					return range = Utilities.Modulo(range, Ranges);
			}
		
		private void CalculateFrame(long dt)
			{
				var difference = (Math.Round(range) - range);
				// The difference to the nearest integer lies in [-0.5, 0.5], so the friction
				// factor (.5 − d⁴) runs from 0.5 at a whole number down to 0.4375 halfway between
				// two, which makes the damping slightly weaker midway.
				velocity += (attraction * difference - friction * velocity * (.5 - Math.Pow(difference, 4))) * dt / 1000000000;
				range += velocity * dt / 1000000000;
				if (IsSettled)
					{
						range = Math.Round(range);
						velocity = 0;
					}
			}
	}

	public static class Utilities
	{
		/// <summary>
		/// The C# % operator keeps the sign of the dividend, so negative values are shifted by b.
		/// For example, −1 mod 3 gives −1 + 3 = 2.
		/// </summary>
		public static double Modulo(double a, double b)
			{
				if (a < 0)
					return (((a % b) + b) % b);
				else
					return a % b;
			}

		public static double Modulo(double a, int b)
			{
				if (a < 0)
					return (((a % b) + b) % b);
				else
					return a % b;
			}

		public static double Modulo(int a, double b)
			{
				if (a < 0)
					return (((a % b) + b) % b);
				else
					return a % b;
			}

		/// <summary>
		/// With b = 0 this int overload throws DivideByZeroException, while the double overloads
		/// return NaN.
		/// </summary>
		public static int Modulo (int a, int b)
			{
				if (a < 0)
					return (((a % b) + b) % b);
				else
					return a % b;
			}
	}
}
