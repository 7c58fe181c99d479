/*
 * Adds a pre- and post-trigger capture to IOscilloscope. ResetOscilloscope2 takes the sample
 * interval, a total, pre- and post-trigger counts, a channel mask and the trigger.
 * SetOscilloscopeStatusAndTimes2 synchronises the status, GetOscilloscopeArray2 reads samples per
 * side and range, and TrimOscilloscopeArray2 moves the trigger point back to its position.
 * OscilloscopeCounter2 returns two counters: index 0 for sensor box A and index 1 for sensor box
 * B.
 */
using System.Collections.ObjectModel;

namespace WELVAVEX.Api
{
    /// <summary>
    /// Extends IOscilloscopeMeasurements interface.
    /// </summary>
    public interface IOscilloscope2 : IOscilloscope
    {
        /// <summary>
        /// Read-only integer supplied by each implementing class; the interface sets no range for
        /// it.
        /// </summary>
        int MaxPretriggerCount { get; }

        /// <summary>
        /// Gets the OscilloscopeCounter2 for CASSY-Sensorbox methods. The first Integer is the A Sensorbox and the second the B Sensorbox.
        /// </summary>
        ReadOnlyCollection<int> OscilloscopeCounter2 { get; }

        /// <summary>
        /// Resets the osciilloscope with pre- and posttrigger
        /// </summary>
        /// <param name="dt">the pre- and the posttrigger time are in this intervall</param>
        /// <param name="sum">How many numbers of measurements</param>
        /// <param name="preCount">How many measurements before the triggervent</param>
        /// <param name="postCount">How many measurements after the triggervent</param>
        /// <param name="mask">Which channel should be measured</param>
        /// <param name="trigger">The trigger mode of the measurements</param>
        /// <param name="value">The trigger value of the measurements</param>
        void ResetOscilloscope2(double dt, int sum, int preCount, int postCount, OscilloscopeChannels mask, TriggerBits trigger, int value);

        /// <summary>
        /// Client- and Serverside checking of the osciilloscope measurements with pre- and posttrigger
        /// </summary>
        void SetOscilloscopeStatusAndTimes2();

        /// <summary>
        /// Gets the oscilloscope measurements with pre- and posttrigger
        /// </summary>
        /// <param name="ab">The side of the device</param>
        /// <param name="count">How many value should be measured</param>
        short[] GetOscilloscopeArray2(int ab, CASSYRanges range, int skip, int count);

        /// <summary>
        /// Trim of the oscilloscope measurement. The trigger point is relocated to the original position.
        /// </summary>
        void TrimOscilloscopeArray2(int ab, CASSYRanges range, double dt);
    }
}
