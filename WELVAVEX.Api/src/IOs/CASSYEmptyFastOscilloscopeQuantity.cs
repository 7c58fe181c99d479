/*
 * Quantities built on this base describe themselves as fast-oscilloscope channels that prefer the
 * slow oscilloscope and take no part in analog or digital triggering. While EmptyFastOscilloscope
 * stays true, SetOscilloscopeValues returns Stopped without calling the base. The generic subclass
 * also keeps the input it was built with, typed as TInputClass, so subclasses can reach it without
 * a cast.
 */
namespace WELVAVEX.Api.IOs
{
    internal abstract class CASSYEmptyFastOscilloscopeQuantity : CASSYQuantity
    {
        /// <summary>
        /// Subclasses override this to false so that SetOscilloscopeValues falls through to the
        /// base implementation.
        /// </summary>
        protected virtual bool EmptyFastOscilloscope
        {
            get {
                return true;
            }
        }

        public override bool PreferSlowOscilloscope
        {
            get {
                return true;
            }
        }

        public override bool IsFastOscilloscopeChannel
        {
            get {
                return true;
            }
        }

        public override bool IsAnalogTriggerChannel
        {
            get {
                return false;
            }
        }

        public override bool IsDigitalTriggerChannel
        {
            get {
                return false;
            }
        }

        internal CASSYEmptyFastOscilloscopeQuantity(CASSYIO input, string name, string symbol)
            : this(input, name, symbol, "")
        {
        }

        internal CASSYEmptyFastOscilloscopeQuantity(CASSYIO input, string name, string symbol, string comment)
            : base(input, name, symbol, comment)
        {
        }

        internal override OscilloscopeStates SetOscilloscopeValues(IOscilloscope triggeringOscilloscope)
        {
            // With the default true, no oscilloscope values are set here, and the caller sees
            // Stopped.
            if (EmptyFastOscilloscope) {
                return OscilloscopeStates.Stopped;
            } else {
                return base.SetOscilloscopeValues(triggeringOscilloscope);
            }
        }
    }

    internal abstract class CASSYEmptyFastOscilloscopeQuantity<TInputClass> : CASSYEmptyFastOscilloscopeQuantity where TInputClass : CASSYIO
    {
        private TInputClass input;

        public TInputClass Input
        {
            get {
                return input;
            }
        }

        protected CASSYEmptyFastOscilloscopeQuantity(TInputClass input, string name, string symbol)
            : this(input, name, symbol, "")
        {
        }

        protected CASSYEmptyFastOscilloscopeQuantity(TInputClass input, string name, string symbol, string comment)
            : base(input, name, symbol, comment)
        {
            // The same object also goes to the base as a CASSYIO, and this field keeps its derived
            // type.
            this.input = input;
        }
    }
}
