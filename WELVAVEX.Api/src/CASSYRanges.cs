/*
 * Range and selection codes typed as CASSYRanges. The function-generator and oscilloscope
 * interfaces take them to choose output and input ranges. Most members are whole codes rather than
 * single bits; only the SD and Pot members are bit-valued. None (0) and Unchanged (0xFF) are
 * separate values.
 */
using System;

namespace WELVAVEX.Api
{
    /// <summary>
    /// Tragenheiten mit denen die einzelnen Sensoren kalibriert werden können.
    /// </summary>
    [Flags]
    public enum CASSYRanges : int
    {
        Unchanged = 0xFF,
        U250V = 0x89,
        U100V = 0x88,
        U30V = 0xA8,
        U10V = 0xC8,
        U3V = 0xE8,
        U10VB = 0x80,
        U3VB = 0xA0,
        U1V = 0xC0,
        U0V3 = 0xE0,
        U0V1 = 0x8F,
        I3A = 0x90,
        I1A = 0xB0,
        I0A3 = 0xD0,
        I0A1 = 0xF0,
        I0A03 = 0x97,
        MiniDin3V3 = 0x430,                      // Mini-DIN,  +/-3,3V
        MiniDin3V3Scl0 = 0x438,              // Mini-DIN,  +/-1V
        MiniDin3V3Pca9536 = 0x450,             // Mini-DIN,  +/-0.33V (84:18 Ohm)
        MiniDin1V65Pca9536SD1Offset = 0x418,   // Mini-DIN    +/-2.5V (84:18 Ohm)  (mit Offset)
        MiniDin1V65Pca9536SD3Offset = 0x458,// Mini-DIN    +/-1V    (84:18 Ohm)  (mit Offset)
        Box3V = 0x420,
        Box2V5 = 0x410,
        Box1V = 0x408,
        Box0V3 = 0x428,
        Box0V1 = 0x448,
        Box0V03 = 0x468,    // MiniDin 0,033V,
        Box0V01 = 0x440,
        Box0V003 = 0x460,
        None = 0,

        /// <summary>
        /// SD0 to SD2 are the bits 0x01, 0x02 and 0x04, and each combined name lists its set bits
        /// by their digits. For example, SD21 = 0x02 | 0x04 = 0x06 and SD210 = 0x07.
        /// </summary>
        SD0 = 0x01,
        SD1 = 0x02,
        SD2 = 0x04,
        SD10 = SD0 | SD1,
        SD20 = SD0 | SD2,
        SD21 = SD1 | SD2,
        SD210 = SD0 | SD1 | SD2,
        /// <summary>
        /// Pot0 and Pot1 lie above every other member; the highest is Ntc at 0x4F8. They can
        /// therefore be ORed onto a code without overlapping its bits.
        /// </summary>
        Pot0 = 0x800,
        Pot1 = 0x1000,

        TypeK1V = 0x478,
        TypeK0V1 = 0x470,
        Ntc = 0x4F8,

        Gain1 = 0x1F8,
        Phase1 = 0x1D8,
        Ref1 = 0x1B8,
        Tune = 0x198,
        Gain2 = 0x178,
        Phase2 = 0x158,
        Ref2 = 0x138,

        //JWM
        Jwm250VM = 0x280,
        Jwm250V = 0x200,
        Jwm50V = 0x201,
        Jwm5V = 0x202,
        Jwm0V5 = 0x203,
        Jwm0V05 = 0x205,
        Jwm0V005 = 0x206,
        Jwm10A = 0x210,
        Jwm2A = 0x211,
        Jwm0A2 = 0x212,
        Jwm0A02 = 0x213,
        Jwm0A002 = 0x215,
        Jwm0A0002 = 0x216
    }
}
