/*
 * Flag states for function-generator setup; Complete (0x3) equals UserWaveform | Init, so both
 * steps set it.
 */
using System;

namespace WELVAVEX.Api
{
    /// <summary>
    /// Beschriebt den Zustand der Funktions(Signal)-Generatoren bezueglich des Ladens der Firmware
    /// </summary>
    [Flags]
    public enum FunctionGeneratorInitStates
    {
        None = 0x0,
        UserWaveform = 0x1,
        Init = 0x2,
        Complete = 0x3
    }
}
