using System;
using System.Threading;

namespace WELVAVEX.Api
{
    /// <summary>
    /// Definiert ein Interface für den Timer-Settings eines Gerätes
    /// </summary>
    [CLSCompliant(false)]
    public interface ITimer2:ITimer
    {
        /// <summary>
        /// Reset des Timers. Incl. Prewaveform.
        /// </summary>
        /// <param name="ab">Die Seite des geöffneten Gerätes</param>
        /// <param name="mode">Legt fets welche Modus verwendet werden soll: Zähler, Recorder, Hstg, BMW...)</param>
        /// <param name="run">Wert sagt aus ob der Durchlauf der Messwerte kontinuierlich oder nur ein Messdurchgang stattfinden soll</param>
        /// <param name="gateTime">Zeit in Sekunden, die zwischen zwei Messwertpakete</param>
        /// <param name="count">Anzahl der zu messenden Messwerte (wenn nicht kontinuierlich)</param>
        /// <param name="eEdge">Zähler für Channel 1 zeigt Mehrzahl von Übergängen an</param>
        /// <param name="fEdge">Zähler für Channel 2 zeigt Mehrzahl von Übergängen an</param>
        void ResetTimer2(int ab, TimerModes mode, bool run, double gateTime, int count, TimerEdges eEdge, TimerEdges fEdge);

        /// <summary>
        /// Liefert die Abfrage der Recorder-Timer-Daten
        /// </summary>
        /// <param name="ab">Die Seite des geöffneten Gerätes</param>
        /// <param name="ef">Falls 0, dann wird Zähler 1 genommen, falls 1 dann Zähler 2</param>
        /// <param name="count">Anzahl der zu holenden Messwerte (wenn nicht kontinuierlich)</param>
        TimerRecord[] GetTimerArray2(int ab, int ef, int count);
    }
}
