using System;

namespace WELVAVEX.Api
{
    /// <summary>
    /// Definiert ein Interface für Einstellungen am Akku eines Geräts.
    /// </summary>
    public interface IBattery
    {
        /// <summary>
		/// Gets a integer between 0 and 100 indicating the remainig capacity of the CASSY battery 
		/// </summary>
		int BatteryPercent { get; }


        /// <summary>
        /// Triggers the ConfigChanged event.
        /// </summary>
        event EventHandler ConfigChanged;
    }
}
