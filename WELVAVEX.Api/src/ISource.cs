namespace WELVAVEX.Api
{
    /// <summary>
    /// Definiert ein Interface für den SourceGenerator
    /// </summary>
    public interface ISource : IRateSound
    {
        /// <summary>
        /// Ausgabe eines interpolierten Wertes ??/??
        /// </summary>
        double Source { get; set; }
    }
}
