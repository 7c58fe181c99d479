using System;

namespace WELVAVEX.Api
{
    /// <summary>
    /// Defines the intefrace of the real time clock of a device.
    /// </summary>
    public interface IClock
    {
        /// <summary>
		/// Gets or sets the current date and time of the clock.
		/// </summary>
		DateTime DateTime { get; set; }
    }
}
