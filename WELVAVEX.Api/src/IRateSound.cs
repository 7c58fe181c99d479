namespace WELVAVEX.Api
{
    /// <summary>
    /// Definiert ein Interface für die Kommunikation über Ton mit einem Gerät
    /// </summary>
    public interface IRateSound
    {
        /// <summary>
        /// Ausgabe eines Frequenzsignals für die Geräte-Kommunikation.
        /// </summary>
        /// <param name="ab">Die Seite des geöffneten Gerätes</param>
        /// <param name="value">Tonausgabe an- oder ausschalten</param>
        void SetSourceRateSound(int ab, bool value);
    }
}
