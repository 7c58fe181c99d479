
namespace WELVAVEX.Api
{
    /// <summary>
    /// Beschreibt den Zustand der Firmware
    /// </summary>
    public enum FirmwareStates
    {
        /// <summary>
        /// Firmware ist valide
        /// </summary>
        Ok,
        /// <summary>
        /// Firmware ist alt
        /// </summary>
        Older,
        /// <summary>
        /// Firmware ist neuer, als sie erwartet wird
        /// </summary>
        Newer,
        /// <summary>
        /// Beim Abfragen der Daten (auch unvollständige Daten) trat ein Fehler auf
        /// </summary>
        Error
    };
}
