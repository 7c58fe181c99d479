/*
 * Four concrete Micro devices that differ only in the values they report: body colour, display
 * text, class type, minimum interval and, for voltage and current, oscilloscope limits. Each
 * parameterless constructor forwards a null container. Each constructor passes the device's own
 * pid to MicroCASSY, which sets up the single IO and the drawing. GetSensorBox ignores its ab
 * argument: it returns 0 while the device is not open, and otherwise a fixed value for each
 * device.
 */
using System.ComponentModel;
using System.Drawing;

using WELVAVEX.Api.IOs;

namespace WELVAVEX.Api
{
	public class MicroCASSYVoltage : MicroCASSY
	{
		#region Read-only Properties

		[Browsable(false)]
		protected override Color Color
		{
			get
			{
				// Dark blue body colour, which MicroCASSY.DrawGraphic passes to DrawMicroCASSY
				// together with Valid.
				return Color.FromArgb(0, 0, 180);
			}
		}

		[Browsable(false)]
		public override string Text
		{
			get {return Properties.Resources.DeviceMicroVoltage;}
		}

		[Browsable(false)]
		public override CASSYTypes CASSYClassType
		{
			get {return CASSYTypes.MicroVoltage;}
		}

		/// <summary>
		/// 1e-5 here against 0.1 for temperature and pH, a factor of 10,000 between the shortest
		/// intervals.
		/// </summary>
		[Browsable(false)]
		public override double MinIntervalTime
		{
			get {return 1e-5;}
		}

		[Browsable(false)]
		public override int MaxOscilloscopeCount
		{
			// int.MaxValue sets no limit in this class on the oscilloscope count, while pretrigger
			// values are capped at 5000.
			get {return int.MaxValue;}
		}

		[Browsable(false)]
		public override int MaxPretriggerCount
		{
			get {return 5000;}
		}

		#endregion

		#region Ctor

		/// <summary>
		/// Chains to the container constructor with null, so both constructors end in the same base
		/// call.
		/// </summary>
		public MicroCASSYVoltage() : this(null)
		{
		}

		public MicroCASSYVoltage(IContainer container) : base(container, Pids.MicroCASSYVoltage)
		{ 
		}

		#endregion

		#region Device Methods

		/// <summary>
		/// For any ab, a closed device gives 0 and an open one gives 52811.
		/// </summary>
		public override int GetSensorBox(int ab)
		{
			if (!IsOpen)
				return 0;
			return 52811;
		}

		#endregion
	}

	public class MicroCASSYCurrent : MicroCASSY
	{
		#region Read-only Properties

		[Browsable(false)]
		protected override Color Color
		{
			get
			{
				// Red body colour, drawn by MicroCASSY.DrawGraphic in the same way as for the
				// voltage device.
				return Color.FromArgb(200, 0, 0);
			}
		}

		[Browsable(false)]
		public override string Text
		{
			get{return Properties.Resources.DeviceMicroCurrent;}
		}

		[Browsable(false)]
		public override CASSYTypes CASSYClassType
		{
			get {return CASSYTypes.MicroCurrent;}
		}

		[Browsable(false)]
		public override double MinIntervalTime
		{
			get {return 1e-5;}
		}

		[Browsable(false)]
		public override int MaxOscilloscopeCount
		{
			get {return int.MaxValue;}
		}

		[Browsable(false)]
		public override int MaxPretriggerCount
		{
			get {return 5000;}
		}

		#endregion

		#region Ctor

		/// <summary>
		/// Chains to the container constructor with null.
		/// </summary>
		public MicroCASSYCurrent() : this(null)
		{
		}

		public MicroCASSYCurrent(IContainer container) : base(container, Pids.MicroCASSYCurrent)
		{ 
		}

		#endregion

		#region Device Methods

		/// <summary>
		/// For any ab, a closed device gives 0 and an open one gives 52812.
		/// </summary>
		public override int GetSensorBox(int ab)
		{
			if (!IsOpen)
				return 0;
			return 52812;
		}

		#endregion
	}

	public class MicroCASSYTemperature : MicroCASSY
	{
		#region Read-only Properties

		[Browsable(false)]
		protected override Color Color
		{
			get
			{
				// Light yellow body colour, drawn by MicroCASSY.DrawGraphic.
				return Color.FromArgb(240, 255, 70);
			}
		}

		[Browsable(false)]
		public override string Text
		{
			get {return Properties.Resources.DeviceMicroTemperature;}
		}

		[Browsable(false)]
		public override CASSYTypes CASSYClassType
		{
			get {return CASSYTypes.MicroTemperature;}
		}

		/// <summary>
		/// Temperature and pH override only the interval; they keep the oscilloscope and pretrigger
		/// limits inherited from their base classes.
		/// </summary>
		[Browsable(false)]
		public override double MinIntervalTime
		{
			get {return 0.1;}
		}

		#endregion

		#region Ctor

		public MicroCASSYTemperature() : this(null)
		{
		}

		public MicroCASSYTemperature(IContainer container) : base(container, Pids.MicroCASSYTemperature)
		{ 
		}

		#endregion

		#region Device Methods

		/// <summary>
		/// For any ab, a closed device gives 0 and an open one gives 52815.
		/// </summary>
		public override int GetSensorBox(int ab)
		{
			if (!IsOpen)
				return 0;
			return 52815;
		}

		#endregion
	}

	public class MicroCASSYPH : MicroCASSY
	{
		#region Read-only Properties

		[Browsable(false)]
		protected override Color Color
		{
			get
			{
				// Light grey body colour, drawn by MicroCASSY.DrawGraphic.
				return Color.FromArgb(200, 200, 200);
			}
		}

		[Browsable(false)]
		public override string Text
		{
			get {return Properties.Resources.DeviceMicroPH;}
		}

		[Browsable(false)]
		public override CASSYTypes CASSYClassType
		{
			get {return CASSYTypes.MicroPH;}
		}

		[Browsable(false)]
		public override double MinIntervalTime
		{
			get {return 0.1;}
		}

		#endregion

		#region Ctor

		public MicroCASSYPH() : this(null)
		{
		}

		public MicroCASSYPH(IContainer container) : base(container, Pids.MicroCASSYPH)
		{ 
		}

		#endregion

		#region Device Methods

		/// <summary>
		/// For any ab, a closed device gives 0 and an open one gives 52818.
		/// </summary>
		public override int GetSensorBox(int ab)
		{
			if (!IsOpen)
				return 0;
			return 52818;
		}

		#endregion
	}
}
