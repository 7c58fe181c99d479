/*
 * Carries the slow oscilloscope tick data, built either before or after a measurement step.
 * Handlers can set Disabled, CancelMeasurement and StopMeasurement to signal back, and the other
 * members are read-only. A list type for quantities follows, and then a CASSYQuantity base that
 * also keeps its input as its exact input type.
 */
using System;
using System.Collections.Generic;

namespace WELVAVEX.Api.IOs
{
    public class SlowOscilloscopeTickEventArgs:EventArgs
    {
        bool beforeMeasurement;
        bool disabled;
        bool doPretrigger;
        bool doMeasurement;
        bool cancelMeasurement;
        bool stopMeasurement;
        int index;
        double time;

        public bool BeforeMeasurement { get { return beforeMeasurement; } }
        public bool Disabled { get { return disabled; } set { disabled = value; } }
        public bool DoPretrigger { get { return doPretrigger; } }
        public bool DoMeasurement { get { return doMeasurement; } }
        public int Index { get { return index; } }
        public double Time { get { return time; } }
        public bool CancelMeasurement { get { return cancelMeasurement; } set { cancelMeasurement = value; } }
        public bool StopMeasurement { get { return stopMeasurement; } set { stopMeasurement = value;} }

        /// <summary>
        /// Form used before a measurement: only BeforeMeasurement is set. Time is kept only while
        /// the trigger is awaited and is 0 otherwise.
        /// </summary>
        internal SlowOscilloscopeTickEventArgs(OscilloscopeStates oscilloscopeState, int index, double time)
        {
            beforeMeasurement = true;
            this.index = index;
            this.time = oscilloscopeState == OscilloscopeStates.TriggerWaiting ? time : 0;
        }

        /// <summary>
        /// Form used after a measurement: DoPretrigger is set for a valid measurement still
        /// awaiting the trigger, and DoMeasurement for a valid running one, so at most one of them
        /// is true.
        /// </summary>
        internal SlowOscilloscopeTickEventArgs(bool validMeasurement, OscilloscopeStates oscilloscopeState, int index, double time)
        {
            doPretrigger = validMeasurement && oscilloscopeState == OscilloscopeStates.TriggerWaiting;
            doMeasurement = validMeasurement && oscilloscopeState == OscilloscopeStates.Run;
            this.index = index;
            this.time = oscilloscopeState == OscilloscopeStates.TriggerWaiting ? time : 0;
        }
    }

    class SensorQuantities : List<CASSYQuantity>
    {
    }

    /// <summary>
    /// Passes the input to the base class and also keeps it as TInputClass, so subclasses can use
    /// it without a cast.
    /// </summary>
    public abstract class CASSYQuantity<TInputClass> : CASSYQuantity where TInputClass : CASSYIO
    {
        TInputClass input;

        public TInputClass Input { get { return input; } }

        protected CASSYQuantity(TInputClass input, string name, string symbol)
            : this(input, name, symbol, "")
        {
        }

        protected CASSYQuantity(TInputClass input, string name, string symbol, string comment)
            : base(input, name, symbol, comment)
        {
            this.input = input;
        }
    }
}
