using System;

namespace WELVAVEX.Api
{
    /// <summary>
    /// Beschreibt das Histogramm-Setting
    /// </summary>
    [Flags]
    public enum HstgBits
    {
        /// <summary>
        /// Keine Einstellung
        /// </summary>
        None = 0x0,
        /// <summary>
        /// ???
        /// </summary>
        HS0 = 0x1,
        /// <summary>
        /// ???
        /// </summary>
        HS1 = 0x2,
        /// <summary>
        /// ???
        /// </summary>
        HS2 = 0x4,
        /// <summary>
        /// ???
        /// </summary>
        TG = 0x8,
        /// <summary>
        /// Alle Einstellungsmerkmale sind gesetzt
        /// </summary>
        All = 0xF
    }
}
