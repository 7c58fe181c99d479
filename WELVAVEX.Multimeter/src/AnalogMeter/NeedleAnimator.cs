/*
 * Simulates an analog meter needle as a damped spring that pulls the deflection toward a target,
 * stepped in fixed frames of 1/60 s (FRAME_TIME is in nanoseconds). Target can be set from any
 * thread while CalculateDeflection advances the simulation; both take the same lock. A NaN target
 * means there is no input, so friction only slows the needle down. The deflection is clamped to
 * ±(1 + overshoot/100), and at that limit the velocity is reversed and scaled by bounce.
 */
using System;
using System.Runtime.CompilerServices;

namespace WELVAVEX.Multimeter.AnalogMeter
{
	public class NeedleAnimator
	{
		public const long FRAME_TIME = 16666666;
		public const double MINIMUM_DISTANCE = 0.01;
		public const double MINIMUM_VELOCITY = 0.001;
		private double attraction;
		private double friction;
		private double overshoot;
		private double bounce;
		private double target;
		private double deflection;
		private double velocity;
		private readonly object lockContext = new object();
		public double Target {
			get { return target; }
			set { SetTarget(value); }
		}
		public bool IsSettled {
			get {
				// Settled means the needle has almost no velocity and either there is no target or
				// it sits within 0.01 of the target.
				return Math.Abs(velocity) <= MINIMUM_VELOCITY && (double.IsNaN(target) || Math.Abs(target - deflection) <= MINIMUM_DISTANCE);
			}
		}
		
		public NeedleAnimator(double attraction, double friction, double overshoot, double bounce)
			{
				this.attraction = attraction;
				this.friction = friction;
				this.overshoot = overshoot;
				this.bounce = bounce;

				target = double.NaN;
				deflection = 0;
				velocity = 0;
			}

		/// <summary>
		/// dt is the elapsed time in nanoseconds: whole frames run first, then one partial frame
		/// for the rest. For example, dt = 40,000,000 runs two frames (33,333,332) and then a frame
		/// of 6,666,668. A dt of 0 returns the current deflection unchanged.
		/// </summary>
		public double CalculateDeflection(long dt)
			{
				long at = 0;
				if (dt != 0)
					lock(lockContext)
				{
					while(!IsSettled && at <= dt - FRAME_TIME)
						{
							CalculateFrame(FRAME_TIME);
							at += FRAME_TIME;
						}
					if (!IsSettled)
						CalculateFrame(dt - at);
				}
				return deflection;
			}

		private void SetTarget(double value)
			{
				lock(lockContext)
				{
					target = value;
				}
			}
		
		private void CalculateFrame(long dt)
			{
				if (double.IsNaN(target))
					velocity -= friction * velocity * dt / 1000000000;
				else
					velocity += (attraction * (target - deflection) - friction * velocity) * dt / 1000000000;
				deflection += velocity * dt / 1000000000;
				if (double.IsNaN(velocity))
					Console.WriteLine("Call the ghostbusters!");

				// With overshoot = 5 the limit is ±1.05, so the needle may pass full scale by 5 %
				// before it bounces back.
				if (Math.Abs(deflection) >= 1 + overshoot / 100)
					{
						deflection = Math.Sign(deflection) * (1 + overshoot / 100);
						if (!IsSettled)
							velocity = -velocity * bounce;
					}

				// Snapping to the target and zeroing velocity stops endless tiny steps once the
				// needle is within tolerance.
				if (IsSettled)
					{
						if (!double.IsNaN(target))
							deflection = target;
						velocity = 0;
					}
			}
	}
}
