
namespace WELVAVEX.Api
{
    /// <summary>
    /// Definiert ein Interface für den Oszilloskop-Settings eines Gerätes
    /// </summary>
    public interface IOscilloscope
    {
        /// <summary>
        /// Liefert den aktuellen Oszilloskop-Status.
        /// </summary>
        OscilloscopeStates OscilloscopeStatus { get; }
        
        /// <summary>
        /// Liefert den Oszilloskop-Messwertzähler.
        /// </summary>
        int OscilloscopeCounter { get; }
        /// <summary>
        /// Liefert die Zeit zwischen einer Sequenz von Oszilloskop-Messungen
        /// </summary>
        double TriggerTime { get; }
        /// <summary>
        /// Liefert das Delta zwischen einer Sequenz von Oszilloskop-Messungen
        /// </summary>
        double TriggerDelay { get; }

        /// <summary>
        /// Reset des Oszilloskops
        /// </summary>
        /// <param name="dt">intervall zwischen den Messungen</param>
        /// <param name="count">Anzahl der Messungen</param>
        /// <param name="trigger">Der Trigger-Modus der Messungen</param>
        /// <param name="value">Der Trigger-Wert der Messungen</param>
        void ResetOscilloscope(double dt, int count, TriggerBits trigger, int value);

        /// <summary>
        /// Start des Oszilloskops
        /// </summary>
        /// <param name="all">Falls true, wird auch das Oszillsop der zweiten Seite mitgestartet</param>
        void StartOscilloscope(bool all);
        /// <summary>
        /// Stop des Oszilloskops
        /// </summary>
        /// <param name="all">Falls true, wird auch das Oszillsop der zweiten Seite mitgestoppt</param>
        void StopOscilloscope(bool all);

        /// <summary>
        /// Server- und Clientseitige Abgleichung der Messwerte des Oszilloskops
        /// </summary>
        void SetOscilloscopeStatusAndTimes();

        /// <summary>
        /// Liefert Oszilloskop-Messwerte
        /// </summary>
        /// <param name="ab">Die Seite des geöffneten Gerätes</param>
        /// <param name="start">Startpunkt der Messungen (max = 16384)</param>
        /// <param name="count">Anzahl der Messungen</param>
        /// <param name="delta">Oexel zwischen den Messungen (number of smaples tanken zwischen zwei messungen)</param>
        /// <returns>Die abgefragten Werten</returns>
        short[] GetOscilloscopeArray(int ab, int start, int count, int delta);
    }
}
