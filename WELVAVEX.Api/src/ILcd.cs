using System;

namespace WELVAVEX.Api
{
    /// <summary>
    /// Definiert ein Interface für Einstellungen am LCD eines Gerätes.
    /// </summary>
    public interface ILcd
    {
        /// <summary>
        /// Liefert bzw. setzt die Helligkeit des LCD-Displays (nur Mobile_2).
        /// </summary>
        double LcdBrightness { get; set; }

        /// <summary>
        /// Löst das ConfigChanged-Event aus.
        /// </summary>
        event EventHandler ConfigChanged;
    }
}
