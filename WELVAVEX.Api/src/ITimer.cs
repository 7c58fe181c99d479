using System;
using System.Threading;

namespace WELVAVEX.Api
{
    /// <summary>
    /// Definiert ein Interface für den Timer-Settings eines Gerätes
    /// </summary>
    [CLSCompliant(false)]
    public interface ITimer
    {
        /// <summary>
        /// Liefert den Timerstatus
        /// </summary>
        TimerStates TimerStatus { get; }
        /// <summary>
        /// Liefert die Bit-Zeit des CAN-Bus Timers
        /// </summary>
        double CanBitTime { get; }
        /// <summary>
        /// Liefert die Anzahl der Bits des CAN-Bus Timers
        /// </summary>
        int CanBitCount { get; }
        /// <summary>
        /// Liefert die Anzahl der übersprungenen Timerwerte
        /// </summary>
        int CanSkipped { get; }

        /// <summary>
        /// Ruft den Zustand des Timer-Inputs ab.
        /// </summary>
        /// <param name="ab">Die Seite des geöffneten Gerätes</param>
        /// <param name="ef">Koanl E oder F?</param>
        /// <returns>Zustand</returns>
        bool GetTimerInput(int ab, int ef);

        /// <summary>
        /// Reset des Timers
        /// </summary>
        /// <param name="ab">Die Seite des geöffneten Gerätes</param>
        /// <param name="mode">Legt fets welche Modus verwendet werden soll: Zähler, Recorder, Hstg, BMW...)</param>
        /// <param name="run">Wert sagt aus ob der Durchlauf der Messwerte kontinuierlich oder nur ein Messdurchgang stattfinden soll</param>
        /// <param name="gateTime">Zeit in Sekunden, die zwischen zwei Messwertpakete</param>
        /// <param name="count">Anzahl der zu messenden Messwerte (wenn nicht kontinuierlich)</param>
        /// <param name="eEdge">Zähler für Channel 1 zeigt Mehrzahl von Übergängen an</param>
        /// <param name="fEdge">Zähler für Channel 2 zeigt Mehrzahl von Übergängen an</param>
        void ResetTimer(int ab, TimerModes mode, bool run, double gateTime, int count, TimerEdges eEdge, TimerEdges fEdge);

        /// <summary>
        /// Reset des Mca-Koinzidenz-Timers
        /// </summary>
        /// <param name="ab">Die Seite des geöffneten Gerätes</param>
        /// <param name="e1">Event via Channel 1 an</param>
        /// <param name="e2">Event via Channel 2 an</param>
        /// <param name="dt1">Zeitpunkt des automatischen Events via Channel 1</param>
        /// <param name="dt2">Zeitpunkt des automatischen Events via Channel 2</param>
        void ResetMcaCoincidenceTimer(int ab, int e1, int e2, int dt1, int dt2);

        /// <summary>
        /// Startet den Timer.
        /// </summary>
        /// <param name="all">Falls true wird auch der Timer der zweiten Seite mitgestartet</param>
        void StartTimer(bool all);
        /// <summary>
        /// Stopt den Timer.
        /// </summary>
        /// <param name="all">Falls true wird auch der Timer der zweiten Seite mitgestoppt</param>
        void StopTimer(bool all);
        /// <summary>
        /// Liefert die Abfrage der Zähler-Timer-Daten
        /// </summary>
        /// <param name="ab">Die Seite des geöffneten Gerätes</param>
        TimerCounter GetTimerCounter(int ab);
        /// <summary>
        /// Liefert die Abfrage der Recorder-Timer-Daten
        /// </summary>
        /// <param name="ab">Die Seite des geöffneten Gerätes</param>
        TimerRecorder GetTimerRecorder(int ab);
        /// <summary>
        /// Liefert die Abfrage der BMW-Timer-Daten
        /// </summary>
        /// <param name="ab">Die Seite des geöffneten Gerätes</param>
        TimerBmw GetTimerBmw(int ab);
        /// <summary>
        /// Liefert die Abfrage der Timer (BMW, Recorder, Hstg) Daten
        /// </summary>
        /// <param name="ab">Die Seite des geöffneten Gerätes</param>
        /// <param name="ef">Falls 0, dann wird Zähler 1 genommen, falls 1 dann Zähler 2</param>
        /// <param name="start">Anfang des Arrays (wenn nicht kontinuierlich)</param>
        /// <param name="count">Anzahl der zu holenden Messwerte (wenn nicht kontinuierlich)</param>
        TimerRecord[] GetTimerArray(int ab, int ef, int start, int count);
        /// <summary>
        /// Liefert die Abfrage der MCA-Messwerte Daten
        /// </summary>
        /// <param name="ab">Die Seite des geöffneten Gerätes</param>
        /// <param name="start">Anfang des Arrays (wenn nicht kontinuierlich)</param>
        /// <param name="count">Anzahl der zu holenden Messwerte (wenn nicht kontinuierlich)</param>
        /// <param name="delta">Distanz der Messwerte "Wenn zu messender Mca-Wert in Übergangszone liegt dann darf der Übergang nicht mehrmals zur Messung genommen werden"</param>
        /// <param name="sum">summer der Werte? (wenn nicht kontinuierlich)</param>
        ushort[] GetMcaArray(int ab, int start, int count, int delta, int sum);

        /// <summary>
        /// Finden einer Nachricht auf den CAN-Bus.
        /// </summary>
        /// <param name="ab">Wenn 0, dann wird Zähler 1 genommen, falls 1 dann Zähler 2</param>
        /// <param name="offset">Der Anfangsversatz für die Suche (wenn nicht kontinuierlich)</param>
        /// <param name="id">Die Adresse der Nachricht (wenn nicht kontinuierlich)</param>
        /// <param name="bits">Zähler der auf Nachricht geprueft wird (wenn nicht kontinuierlich)</param>
        bool[] FindCanMessage(int ab, ref int offset, int id, int bits);
        /// <summary>
        /// Finden einer Nachricht auf den LIN-Bus.
        /// </summary>
        /// <param name="ab">Wenn 0, dann wird Zähler 1 genommen, falls 1 dann Zähler 2</param>
        /// <param name="offset">Der Anfangsversatz für die Suche (wenn nicht kontinuierlich)</param>
        /// <param name="sync">Anfangsimpuls des? (wenn nicht kontinuierlich)</param>
        double[] FindLinMessage(int ab, ref int offset, ref bool sync);
    }
}
