namespace WELVAVEX.Api
{
    /// <summary>
    /// Definiert ein Interface für ExpertModes-Setting eines Gerätes
    /// </summary>
    /// <remarks>Also Expert-Modus und Screenshot-Modus aktivieren?</remarks>
    public interface IExpertModes
    {
        /// <summary>
		/// Liefert bzw. setzt den aktuellen ExpertMode (Mobil_2 als Expert-Messplatz betrieben)
		/// </summary>
        ExpertModes ExpertModes { get; set; }
        /// <summary>
        /// Liefert bzw. setzt den aktuellen ExpertMode (Mobil_2 als Expert-Messplatz betrieben)
        /// </summary>
        bool ExpertMode { get; set; }
        /// <summary>
        /// Liefert bzw. setzt den aktuellen ScreenshotMode
        /// </summary>
        bool ScreenshotMode { get; set; }
        /// <summary>
        /// Liefert bzw. setzt den aktuellen Diagramm-Status
        /// </summary>
        bool DiagramMode { get; set; }
        /// <summary>
        /// Liefert bzw. setzt den aktuellen Uhr-Status
        /// </summary>
        bool ClockVisible { get; set; }
    }
}
