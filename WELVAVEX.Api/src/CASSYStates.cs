namespace WELVAVEX.Api
{
    /// <summary>
    /// Beschreibt die Zustände, in denen sich ein Cassy-Gerät befinden kann.
    /// </summary>
    public enum CASSYStates
    {
        /// <summary>
        /// OK
        /// </summary>
        Ok,
        /// <summary>
        /// ID ungueltig
        /// </summary>
        IdError,
        /// <summary>
        /// Fehler im Ram
        /// </summary>
        RamError,
        /// <summary>
        /// Ad Fehler
        /// </summary>
        AdError
    };
}
