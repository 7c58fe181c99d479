namespace WELVAVEX.Api
{
    /// <summary>
    /// Definiert ein Interface für Demo-Setting eines Gerätes
    /// </summary>
    public interface IDemoCounter
    {
        /// <summary>
        /// Liefert die Anzahl der Messungen zurück, die noch im Demo-Modus erlaubt sind.
        /// </summary>
        int DemoCounter { get; }

        /// <summary>
        /// Erhöht den Demo-Modus pro Aufruf jeweils um eins. Falls eine Obergrenze von 10 überschritten wird, wird ebenfalls 10 zurückgeliefert.
        /// </summary>
        int IncrementedDemoCounter { get; }
    }
}
