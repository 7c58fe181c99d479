namespace WELVAVEX.Api
{
    /// <summary>
    /// Definiert ein Interface für Display-Informationen eines Gerätes
    /// </summary>
    public interface IDisplay
    {
        /// <summary>
        /// Setzt ein Label auf dem Mobile-Read(Out)-Box bzw. überprüft einen Firmware Neuladen eines Display-Boxen mit einem erweiterten Display-LED (z.B. MBox3).
        /// </summary>
        /// <param name="ab">Die Seite des geöffneten Gerätes</param>
        /// <param name="channel">Der Kanal des Gerätes</param>
        /// <param name="overRange">Gibt an, ob der Messwert einen Überbereich (erstmal glaube ich auf der Mobile_Box2) ODER ob ein neues Firmware vorhanden sein könnte (ODER Gibt an, welcher Wert angezeigt werden soll, wenn Diplay nicht neu geladen werden soll)</param>
        /// <param name="display">Das Label, das auf dem Mobile-Read(Out)-Box angezeigt werden soll</param>
        void SetDisplay(int ab, int channel, bool overRange, string display);
    }
}
