/*
 * Keeps the CASSY devices of one group: each device added gets a link back to the group and loses
 * it when removed. Create picks the device class for a type read from the hardware. Timer and
 * oscilloscope commands go once to each distinct first device of a cascade, not to every device in
 * the list. HasMultipleCascades uses the same idea and counts the distinct first devices.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using WELVAVEX.Components;

namespace WELVAVEX.Api
{
    /// <summary>
    /// A group of CASSY devices, each possibly the head of a cascade.
    /// </summary>
    public class CASSYs : EventCollection<CASSY>
    {

        #region Events

        /// <summary>
        /// A device of the group changed what it shows.
        /// </summary>
        public event EventHandler DeviceChanged;

        #endregion Events

        #region Properties

        /// <summary>
        /// Devices of more than one cascade cannot record together.
        /// </summary>
        public bool HasMultipleCascades
        {
            // Devices of one cascade share the same FirstCASSY. Two cascaded devices plus one
            // separate device give two distinct first devices, so this is true.
            get { return this.Select(c => c.FirstCASSY).Distinct().Count() > 1; }
        }

        #endregion Properties

        #region Methods

        #region Protected

        protected override void InsertItem(int index, CASSY item)
        {
            base.InsertItem(index, item);
            // Sets the link that CASSY.CASSYs returns. A device built to the right of another
            // copies that link in its constructor.
            item.CASSYs = this;
        }

        protected override void RemoveItem(int index)
        {
            // Cleared before the base removal, because afterwards this[index] would be the next
            // item.
            this[index].CASSYs = null;
            base.RemoveItem(index);
        }

        #endregion Protected

        #region Internal

        internal void OnDeviceChanged()
        {
            EventHandler handler = DeviceChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        #endregion Internal

        #region Public

        /// <summary>
        /// The device class for a type read from the hardware, or null for a type without one.
        /// </summary>
        public static CASSY Create(CASSYTypes cassyType, CASSY leftCASSY)
        {
            switch (cassyType)
            {
                // Only the Sensor, Sensor2 and Power classes are given leftCASSY, so only they can
                // join the cascade of that device.
                case CASSYTypes.Sensor: return new SensorCASSY(leftCASSY);
                case CASSYTypes.Sensor2: return new SensorCASSY2(leftCASSY);
                case CASSYTypes.Power: return new PowerCASSY(leftCASSY);
                case CASSYTypes.Pocket2: return new PocketCASSY2();
                case CASSYTypes.Mobile2: return new MobileCASSY2();
                case CASSYTypes.MicroVoltage: return new MicroCASSYVoltage();
                case CASSYTypes.MicroCurrent: return new MicroCASSYCurrent();
                case CASSYTypes.MicroTemperature: return new MicroCASSYTemperature();
                case CASSYTypes.MicroPH: return new MicroCASSYPH();
                case CASSYTypes.UmiP: return new Umi(Pids.UmiP);
                case CASSYTypes.UmiC: return new Umi(Pids.UmiC);
                case CASSYTypes.UmiB: return new Umi(Pids.UmiB);
                // Unknown, None and any type not listed give null, so callers must check the
                // result.
                default: return null;
            }
        }

        /// <summary>
        /// Swaps the places of two devices of the group.
        /// </summary>
        public void Exchange(CASSY cassyA, CASSY cassyB)
        {
            // Example with items p0 to p4 and a swap of indices 1 and 4: Move(4,1) gives
            // p0,p4,p1,p2,p3, so p1 is now at a+1. Move(2,4) then gives p0,p4,p2,p3,p1.
            int a = Math.Min(IndexOf(cassyA), IndexOf(cassyB));
            int b = Math.Max(IndexOf(cassyA), IndexOf(cassyB));
            Move(b, a);
            Move(a + 1, b);
        }

        public void StartTimers()
        {
            StartTimers(new ReadOnlyCollection<CASSY>(this));
        }

        /// <summary>
        /// Each cascade starts together: its first device sends to all.
        /// </summary>
        public static void StartTimers(ReadOnlyCollection<CASSY> cassys)
        {
            // OfType skips first devices that do not implement ITimer.
            foreach (ITimer timer in FirstCASSYs(cassys).OfType<ITimer>())
                timer.StartTimer(true);
        }

        public static void StopTimers(ReadOnlyCollection<CASSY> cassys)
        {
            foreach (ITimer timer in FirstCASSYs(cassys).OfType<ITimer>())
                timer.StopTimer(true);
        }

        public static void StartOscilloscopes(ReadOnlyCollection<CASSY> cassys)
        {
            foreach (IOscilloscope oscilloscope in FirstCASSYs(cassys).OfType<IOscilloscope>())
                oscilloscope.StartOscilloscope(true);
        }

        public static void StopOscilloscopes(ReadOnlyCollection<CASSY> cassys)
        {
            foreach (IOscilloscope oscilloscope in FirstCASSYs(cassys).OfType<IOscilloscope>())
                oscilloscope.StopOscilloscope(true);
        }

        #endregion Public

        #region Private

        private static CASSY[] FirstCASSYs(ReadOnlyCollection<CASSY> cassys)
        {
            // Distinct ensures that a cascade with several devices in the list is called only
            // once.
            return cassys.Select(c => c.FirstCASSY).Distinct().ToArray();
        }

        #endregion Private

        #endregion Methods

    }
}
