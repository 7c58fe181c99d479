using System;

namespace WELVAVEX.Api
{
    /// <summary>
    /// Beschreibt, welchem Modus CASSY momentan zugeordnet ist
    /// </summary>
    [Flags]
    public enum ExpertModes
    {
        /// <summary>
        /// Expert-Messplatz wird nicht unterstützt
        /// </summary>
        None = 0x0,
        /// <summary>
        /// Expert-Messplatz ist eingeschaltet
        /// </summary>
        Expert = 0x1,
        /// <summary>
        /// Das Anzeigen eines Screenshots ist gewünscht
        /// </summary>
        Screenshot = 0x2,
        /// <summary>
        /// Das Anzeigen eines Diagramms ist gewünscht
        /// </summary>
        DiagramDisable = 0x4,
        /// <summary>
        /// ???
        /// </summary>
        ClockDisable = 0x8,
        /// <summary>
        /// ???
        /// </summary>
        Mask = 0xF
    }
}
