namespace WELVAVEX.Api
{
    /// <summary>
    /// Beschriebt den Ausgabe-Zustand der Funktions(Signal)-Generatoren
    /// </summary>
    public enum FunctionGeneratorStates
    {
        /// <summary>
        /// Der Generator arbeitet mit den vorgegebenen Werten
        /// </summary>
        Run,
        /// <summary>
        /// Der Generator ist gestoppt. Die Werte von Frequenz, Modulationsart, Modulationsfrequenz und das zu verwendende Signal (User) sind jedoch weiterhin gesetzt.
        /// </summary>
        Stopped,
        /// <summary>
        /// Die Options-Gruppe des Generators ist nicht gesetzt.
        /// </summary>
        Invalid
    }
}
