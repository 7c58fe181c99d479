/*
 * Internal sensor calibration codes; None is -1, and the values skip 5 to 8 between UVC and
 * pHFactor.
 */
namespace WELVAVEX.Api
{
    /// <summary>
    /// Specifies the calibration types of the sensors.
    /// </summary>
    internal enum CalibrationType : int
    {
        None = -1,
        Lux = 0,
        IR = 1,
        UVA = 2,
        UVB = 3,
        UVC = 4,
        pHFactor = 9,
        pHOffset = 10,
        LF1 = 11,
        LF2 = 12,
        O2Factor = 13,
        O2Offset = 14
    }
}
