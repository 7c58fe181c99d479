using System;

namespace WELVAVEX.Api
{
    /// <summary>
    /// Defines the interface of the real time clock of a device with calibrating methods (useful for CASSY2 clock)
    /// </summary>
    public interface IPreciseClock : IClock
    {

        /// <summary>
        /// Gets or sets the calibration value of the realtime clock superimposed to its native accuracy.
        /// </summary>
		/// <remarks>The time span is limited to -/+ 128 ms and to a 2 second period.</remarks>
		DateTime CalibrationDateTime { get; set; }

        /// <summary>
        /// Shifts the current realtime clock.
        /// </summary>
        /// <param name="offset">The relative time span to shift the current time.</param>
        void Shift(TimeSpan offset);
    }
}
