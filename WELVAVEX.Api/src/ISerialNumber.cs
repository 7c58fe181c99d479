using System;

namespace WELVAVEX.Api
{
    /// <summary>
    /// Definiert ein Interface für die Geräte-Seriennummer 
    /// </summary>
    public interface ISerialNumber
    {
        /// <summary>
        /// Gibt an ob Seriennummern einstellbar sind
        /// </summary>
        bool Valid { get; }

        /// <summary>
        /// Bestimmt die Seriennummer
        /// </summary>
        int SerialNumber { get; set; }

        /// <summary>
        /// Löst das ConfigChanged-Event aus.
        /// </summary>
        event EventHandler ConfigChanged;
    }
}
