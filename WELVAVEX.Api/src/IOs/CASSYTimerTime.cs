/*
 * Defines a time quantity for a CASSY input whose min, max and decimals read and write its range
 * object. It is hidden, closed by default and usable in both oscilloscope modes but never as a
 * trigger. Oscilloscope setup picks decimals from the sample interval, and it reports a stopped
 * oscilloscope and stores no measured values.
 */
namespace WELVAVEX.Api.IOs
{
	using System;
	using WELVAVEX.Components;


	class CASSYTimerTime : CASSYQuantity, IRangeQuantity, IText
	{
		#region Fields

		bool											canSlowOscilloscopeTimes;

		#endregion


		#region Properties

		public override string Symbol
			{ get { return "t"; } }


		// IRangeQuantity
		public double Min
		{
			get { return Range.Min; }
			set { Range.Min = value; }
		}

        public double Max
		{
			get { return Range.Max; }
			set { Range.Max = value; }
		}

		public int Dec
		{
			get { return Range.Dec; }
			set { Range.Dec = value; }
		}

		public override bool IsSlowOscilloscopeChannel
			{ get { return true; } }

		public override bool IsFastOscilloscopeChannel
			{ get { return true; } }

		public override bool IsAnalogTriggerChannel
			{ get { return false; } }

		public override bool IsDigitalTriggerChannel
			{ get { return false; } }

		internal override bool DefaultOpen
			{ get { return false; } }

		/// <summary>
		/// Comes only from the constructor flag; the one-argument constructor passes false.
		/// </summary>
		internal virtual bool CanOwnSlowOscilloscopeTime
			{ get { return canSlowOscilloscopeTimes; } }
		#endregion


		#region Constructors

		public CASSYTimerTime(CASSYIO input)
			: this(input, false) {}

		public CASSYTimerTime(CASSYIO input, bool canSlowOscilloscopeTimes)
			: base(input,Properties.Resources.QuantityTime,"t")
		{
			this.canSlowOscilloscopeTimes					= canSlowOscilloscopeTimes;

			// add ranges
			Ranges.Add(new CASSYRange(CASSYRanges.Unchanged,1,0,1,0.5,5,Units.Second));

			Visible											= false;
		}

		#endregion


		#region Methods

		internal override void InitOscilloscope(double timeInterval, int pretriggerValueCount, int oscilloscopeValueCount)
		{
			base.InitOscilloscope(timeInterval,pretriggerValueCount,oscilloscopeValueCount);

			switch(OscilloscopeMode)
			{
				case MeasurementMode.SlowOscilloscope:
				case MeasurementMode.FastOscilloscope:
					// Shows enough decimals to resolve one interval, e.g. 0.001 s gives round(-3 -
					// 0.3) = -3, so Dec = 3; 0.0005 s gives round(-3.601) = -4, so Dec = 4.
					Dec										= -(int)Math.Round(Math.Log10(Math.Abs(timeInterval))-0.3);
					break;

				case MeasurementMode.SingleMeasurement:
					// Other modes leave Dec unchanged.
					Dec										= 0;
					break;
			}
		}

		internal override void SetMeasuredValue() {}

		/// <summary>
		/// Returns Stopped whichever oscilloscope triggered.
		/// </summary>
		internal override OscilloscopeStates SetOscilloscopeValues(IOscilloscope triggeringOscilloscope)
			{ return OscilloscopeStates.Stopped; }

		#endregion
	}
}
