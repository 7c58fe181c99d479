using System;

namespace WELVAVEX.Api
{
    /// <summary>
    /// Defines an interface for configuring the LCD touch of a CASSY device.
    /// </summary>
    public interface ITouch
    {
        /// <summary>
        /// Gets or sets the touch sensitivity. This must be a value between 0 (high sensitivity) and 1 (low sensitivity).
        /// </summary>
        double TouchSensitivity { get; set; }

        /// <summary>
        /// Löst das ConfigChanged-Event aus.
        /// </summary>
        event EventHandler ConfigChanged;
    }
}
