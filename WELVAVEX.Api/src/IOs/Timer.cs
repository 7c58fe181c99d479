/*
 * Reads a CASSY timer input as a measured quantity. CASSYTimerQuantity fetches timer records for
 * the fast oscilloscope and converts their times to times after the trigger. It uses TimerCASSY2
 * when present, and otherwise reads TimerCASSY from a stored per-input position.
 * CASSYSpokedWheelTimerQuantity counts edges from a spoked wheel, where each edge adds
 * SpokeDistance/Radius/1000 to the value, and an optional QuantityV gets a speed from the last two
 * edges. InitRange arms the timer for counting. InitOscilloscope resets the read positions and the
 * running flag, so it must come before oscilloscope reads.
 */
using System;
using WELVAVEX.Components;

namespace WELVAVEX.Api.IOs
{
    abstract class CASSYTimerQuantity: CASSYQuantity
    {
        /// <summary>
        /// Input index: its low bit picks the lastIndex slot, and it takes part in the trigger-bit
        /// choice.
        /// </summary>
        int ef;
        /// <summary>
        /// Next record position for each input (slot input &amp; 1) on the TimerCASSY path. Reads
        /// through TimerCASSY2 are not positioned here.
        /// </summary>
        int[] lastIndex = new int[2];
        /// <summary>
        /// Cleared once a read yields no records, so later calls return null at once until
        /// InitOscilloscope sets it again.
        /// </summary>
        bool timerRunning;

        public int EF { get { return ef; } }
        public override TriggerBits TriggerBits { get { return GetTriggerBits(); } }
        public override bool IsSlowOscilloscopeChannel { get { return false; } }
        public override bool IsFastOscilloscopeChannel { get { return true; } }
        public override bool IsAnalogTriggerChannel { get { return false; } }
        public override bool IsDigitalTriggerChannel { get { return true; } }

        internal CASSYTimerQuantity(CASSYIO input, string name, string symbol, int EF)
            : this(input, name, symbol, "", EF)
        {
        }

        internal CASSYTimerQuantity(CASSYIO input, string name, string symbol, string comment, int EF)
            : base(input, name, symbol, comment)
        {
            ef = EF;
        }

        TriggerBits GetTriggerBits()
        {
            // Trigger bits are chosen from AB and EF, e.g. AB 1 with EF 0 gives 14. The Rising bit
            // is toggled when the quantity implements ITimerInvertEdges with inversion on.
            TriggerBits tb = (TriggerBits)(AB == 0 ? (EF == 0 ? 12 : 2) : (EF == 0 ? 14 : 4));
            ITimerInvertEdges i = this as ITimerInvertEdges;
            if (i != null && i.TimerInvertEdges)
                tb ^= TriggerBits.Rising;
            return tb;
        }

        internal override void InitOscilloscope(double timeInterval, int pretriggerValueCount, int oscilloscopeValueCount)
        {
            base.InitOscilloscope(timeInterval, pretriggerValueCount, oscilloscopeValueCount);
            lastIndex[0] = lastIndex[1] = 0;
            timerRunning = true;
        }

        protected TimerRecord[] GetNextTimerValues()
        {
            return GetNextTimerValues(EF, -1);
        }

        /// <summary>
        /// Returns the new records, or null when the timer has stopped or the read failed. A
        /// negative count means the default: up to 200 records from TimerCASSY2, or up to 51 from
        /// TimerCASSY at the stored position, which then moves past what was read. A CASSYException
        /// leaves the result null, and on the TimerCASSY-only path one more read of up to 51
        /// records is tried.
        /// </summary>
        protected TimerRecord[] GetNextTimerValues(int input, int count)
        {
            TimerRecord[] timerValues = null;
            if (timerRunning)
            {
                try
                {
                    if (TimerCASSY2 != null)
                        timerValues = TimerCASSY2.GetTimerArray2(AB, input, count < 0 ? 200 : count);
                    else
                    {
                        timerValues = TimerCASSY.GetTimerArray(AB, input, lastIndex[input & 0x1], count < 0 ? 51 : count);
                        lastIndex[input & 0x1] += timerValues.Length;
                    }
                }
                catch (CASSYException)
                {
                }
                if (timerValues == null && TimerCASSY != null && TimerCASSY2 == null)
                {
                    try
                    {
                        timerValues = TimerCASSY.GetTimerArray(AB, input, lastIndex[input & 0x1], 51);
                        lastIndex[input & 0x1] += timerValues.Length;
                    }
                    catch (CASSYException)
                    {
                    }
                }
                // An empty answer from a stopped timer means no more records will come, so it ends
                // the run like a failed read.
                if (TimerCASSY.TimerStatus == TimerStates.Stopped && timerValues != null && timerValues.Length == 0)
                    timerValues = null;
                timerRunning = timerValues != null;
            }
            return timerValues;
        }

        /// <summary>
        /// Shifts a record time so it counts from this oscilloscope's trigger. When another
        /// oscilloscope triggered, that one's TriggerDelay plus 5 µs is added. Example: a record at
        /// 0.0123 s with TriggerTime 0.0100 s gives 0.0023 s, or 0.002805 s with a foreign delay of
        /// 0.0005 s.
        /// </summary>
        protected double GetTriggeredTime(double time, IOscilloscope triggeringOscilloscope)
        {
            time -= OscilloscopeCASSY.TriggerTime;
            if (OscilloscopeCASSY != triggeringOscilloscope )
                time += triggeringOscilloscope.TriggerDelay + 5e-6;
            return time;
        }
    }

    abstract class CASSYTimerQuantity<TInputClass> : CASSYTimerQuantity where TInputClass : CASSYIO
    {
        TInputClass input;

        public TInputClass Input { get { return input; } }

        protected CASSYTimerQuantity(TInputClass input, string name, string symbol, int ef)
            :this(input, name, symbol, "", ef)
        {
        }

        protected CASSYTimerQuantity(TInputClass input, string name, string symbol, string comment, int ef)
            :base(input, name, symbol, comment, ef)
        {
            this.input = input;
        }
    }

    abstract class CASSYSpokedWheelTimerQuantity: CASSYTimerQuantity, IRangeMax, IRange, ITimerStart, ITimerStop, ITare
    {
        double radius;
        double spokeDistance;
        bool timerStart;
        bool timerStop;
        bool timerInvertEdges;
        int timerStopCount;

        /// <summary>
        /// Values of 0 or less are ignored and leave Range.Max unchanged.
        /// </summary>
        public double RangeMax { get { return Range.Max; } set { if (value > 0) Range.Max = value; } }
        public double Radius { get { return radius; } set { SetRadius(value); } }
        public double SpokeDistance { get { return spokeDistance; } set { SetSpokeDistance(value); } }
        public bool TimerStart { get { return timerStart; } set { timerStart = value; } }
        public bool TimerStop { get { return timerStop; } set { SetTimerStop(value); } }
        public int TimerStopCount { get { return timerStopCount; } set { SetTimerStopCount(value); } }
        public bool TimerInvertEdges { get { return timerInvertEdges; } set { SetTimerInvertEdges(value); } }
        public Tare Tare { get { return Tare.ToZero; } }
        /// <summary>
        /// Taring to zero re-arms and resets the timer through InitRange.
        /// </summary>
        public void DoTare()
        {
            InitRange();
        }

        public override TriggerBits TriggerBits { get { return GetTriggerBits(); } }
        public override bool IsEdgeTriggerChannel { get { return false; } }
        public virtual CASSYQuantity QuantityV { get { return null; } }

        protected CASSYSpokedWheelTimerQuantity(CASSYIO input, string name, string symbol, string comment)
            : base(input, name, symbol, comment, 0)
        {
            radius = 1.0;
            spokeDistance = 10.0;
            timerStopCount = 100;
        }

        /// <summary>
        /// The measured value is proportional to 1/Radius, so it is rescaled by old/new. Going from
        /// radius 1 to 2 halves it.
        /// </summary>
        void SetRadius(double value)
        {
            if (radius != value)
            {
                MeasuredValue = MeasuredValue * radius / value;
                radius = value;
            }
        }

        /// <summary>
        /// The measured value is proportional to SpokeDistance, so it is rescaled by new/old.
        /// Distances below 10 get 3 decimals instead of 2.
        /// </summary>
        void SetSpokeDistance(double value)
        {
            if (spokeDistance != value)
            {
                MeasuredValue = MeasuredValue / spokeDistance * value;
                spokeDistance = value;
                Range.Dec = spokeDistance < 10.0 ? 3 : 2;
            }
        }

        /// <summary>
        /// Changing the stop flag, the stop count or the edge inversion re-arms the timer so the
        /// new setting takes effect.
        /// </summary>
        private void SetTimerStop(bool value)
        {
            if (timerStop != value)
            {
                timerStop = value;
                InitRange();
            }
        }

        private void SetTimerStopCount(int value)
        {
            if (timerStopCount != value)
            {
                timerStopCount = value;
                InitRange();
            }
        }

        private void SetTimerInvertEdges(bool value)
        {
            if (timerInvertEdges != value)
            {
                timerInvertEdges = value;
                InitRange();
            }
        }

        /// <summary>
        /// Arms the timer in recorder mode only for a selected quantity, using TimerEdges value 2
        /// when inverted and 1 otherwise. With TimerStop the count limit is TimerStopCount. Without
        /// it, the limit is int.MaxValue on TimerCASSY2 and 2500 on TimerCASSY. A missing or
        /// failing box is ignored, so QuantityV is still made visible.
        /// </summary>
        internal override void InitRange()
        {
            if (Selected)
            {
                try
                {
                    TimerEdges timerEdges = (TimerEdges)(TimerInvertEdges ? 2 : 1);
                    if (TimerCASSY2 != null)
                    {
                        int count = TimerStop ? TimerStopCount : int.MaxValue;
                        TimerCASSY2.ResetTimer2(AB, TimerModes.Recorder, true, 0, count, timerEdges, TimerEdges.Off);
                    }
                    else
                    {
                        int count = TimerStop ? TimerStopCount : 2500;
                        TimerCASSY.ResetTimer(AB, TimerModes.Recorder, true, 0, count, timerEdges, TimerEdges.Off);
                    }
                }
                catch (NullReferenceException)
                {
                }
                catch (CASSYException)
                {
                }
                if (QuantityV != null)
                    QuantityV.Visible = true;
            }
        }

        /// <summary>
        /// Resets the timer box, and hides the speed quantity again if this quantity is selected.
        /// </summary>
        internal override void ExitRange()
        {
            ResetTimerCASSY();
            if (Selected)
                if (QuantityV != null)
                    QuantityV.Visible = false;
        }

        /// <summary>
        /// Outside the fast oscilloscope, the value comes from the edge count n as
        /// n·SpokeDistance/Radius/1000; 250 edges with distance 10 and radius 1 give 2.5. With at
        /// least two edges and a selected QuantityV, the speed is SpokeDistance over the time
        /// between the last two records, /1000, times Factor. For example, 10 over 0.004 s gives
        /// 2.5.
        /// </summary>
        internal override void SetMeasuredValue()
        {
            if (OscilloscopeMode != MeasurementMode.FastOscilloscope)
            {
                int n = TimerCASSY.GetTimerRecorder(AB).ECounts;
                if (n > 1)
                {
                    if ((QuantityV != null) && (QuantityV.Selected))
                    {
                        TimerRecord[] t = TimerCASSY.GetTimerArray(AB, EF, n - 2, 2);
                        double v = SpokeDistance / (t[1].Time - t[0].Time) / 1000;
                        QuantityV.MeasuredValue = v * Factor;
                    }
                }
                MeasuredValue = n * SpokeDistance / Radius / 1000;
                if (TimerCASSY.TimerStatus != TimerStates.Disabled)
                    InitRange();
            }
        }

        /// <summary>
        /// Same choice as the base version, but toggled by this class's own TimerInvertEdges.
        /// </summary>
        TriggerBits GetTriggerBits()
        {
            TriggerBits tb = (TriggerBits)(AB == 0 ? (EF == 0 ? 12 : 2) : (EF == 0 ? 14 : 4));
            if (TimerInvertEdges)
                tb ^= TriggerBits.Rising;
            return tb;
        }

        /// <summary>
        /// Takes the edge setting from the timer box before the base init. If the setting differs,
        /// the TimerInvertEdges setter re-arms the timer. A read error keeps the current setting.
        /// </summary>
        internal override void InitOscilloscope(double timeInterval, int pretriggerValueCount, int oscilloscopeValueCount)
        {
            try
            {
                TimerInvertEdges = TimerCASSY.GetTimerInput(AB, EF);
            }
            catch
            {
            }
            base.InitOscilloscope(timeInterval, pretriggerValueCount, oscilloscopeValueCount);
        }

        /// <summary>
        /// Each record is one edge, valued at the number of points already in Values times
        /// SpokeDistance/Radius/1000. With distance 10, radius 1 and 5 stored points, the next one
        /// is 0.05 before Factor and Offset are applied. Only records inside the measurement window
        /// are stored, with their trigger-relative time going to the default X quantity. The run
        /// goes on while records arrive or while this input's E or F stop flag is not set.
        /// </summary>
        internal override OscilloscopeStates SetOscilloscopeValues(IOscilloscope triggeringOscilloscope)
        {
            TimerRecord[] timerValues = GetNextTimerValues();
            if (timerValues == null)
                return OscilloscopeStates.Stopped;

            CASSYQuantity q = DefaultXQuantity as CASSYTimerTime;
            foreach(TimerRecord timerValue in timerValues)
            {
                double time = GetTriggeredTime(timerValue.Time, triggeringOscilloscope);
                double value = Values.Count * SpokeDistance / Radius / 1000;
                if (IsInMeasurement(time))
                {
                    q.values.Add(time);
                    values.Add(value * Factor + Offset);
                }
            }

            if (timerValues.Length > 0 || (EF == 0 && (TimerCASSY.TimerStatus & TimerStates.EStopped) == 0 || EF != 0 && (TimerCASSY.TimerStatus & TimerStates.FStopped) == 0))
                return OscilloscopeStates.Run;

            return OscilloscopeStates.Stopped;
        }
    }

    abstract class CASSYSpokedWheelTimerQuantity<TInputClass> : CASSYSpokedWheelTimerQuantity where TInputClass : CASSYIO
    {
        TInputClass input;

        public TInputClass Input { get { return input; } }

        /// <summary>
        /// Keeps the input as TInputClass next to the untyped form passed to the base class.
        /// </summary>
        protected CASSYSpokedWheelTimerQuantity(TInputClass input, string name, string symbol)
            : this(input, name, symbol, "")
        {
        }

        protected CASSYSpokedWheelTimerQuantity(TInputClass input, string name, string symbol, string comment)
            : base(input, name, symbol, comment)
        {
            this.input = input;
        }
    }
}
