namespace WELVAVEX.Api
{
    /// <summary>
    /// The common led schemes.
    /// </summary>
    public enum LedScheme : int
    {
        /// <summary>
        /// All leds are off.
        /// </summary>
        Off,
        /// <summary>
        /// All leds are green.
        /// </summary>
        Green,
        /// <summary>
        /// Each led has its own color: red and green.
        /// </summary>
        RedGreen,
        /// <summary>
        /// Each led has its own color: red, yellow and green.
        /// </summary>
        RedYellowGreen,
        /// <summary>
        /// Each led has its own color: yellow and green.
        /// </summary>
        YellowGreen,
        /// <summary>
        /// All leds are yellow.
        /// </summary>
        Yellow,
        /// <summary>
        /// Unknown/undefined led scheme.
        /// </summary>
        Missing = 255
    }
}
