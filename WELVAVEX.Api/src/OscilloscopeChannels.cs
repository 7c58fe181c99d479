/*
 * Flag mask selecting oscilloscope channels for ResetOscilloscope2; All (0xF) ORs the four channel
 * bits.
 */
using System;

namespace WELVAVEX.Api
{
    /// <summary>
    /// Beschreibt die Kanäle des Oszilloskops
    /// </summary>
    [Flags]
    public enum OscilloscopeChannels
    {
        None = 0,
        InputA = 0x1,
        InputB = 0x2,
        SensorA = 0x4,
        SensorB = 0x8,
        All = 0xF
    }
}
