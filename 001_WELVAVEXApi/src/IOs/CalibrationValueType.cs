namespace WELVAVEX.Api.IOs
{
    /// <summary>
    /// Specifies a calibration value type.
    /// </summary>
    public enum CalibrationValueType : int
    {
        /// <summary>
        /// None type
        /// </summary>
        None = -1,
        /// <summary>
        /// Calibration factor
        /// </summary>
        Factor = (int)CalibrationType.None,
        /// <summary>
        /// Luminance
        /// </summary>
        Lux = (int)CalibrationType.Lux,
        /// <summary>
        /// Infrared
        /// </summary>
        IR = (int)CalibrationType.IR,
        /// <summary>
        /// Ultraviolet exposure (A)
        /// </summary>
        UVA = (int)CalibrationType.UVA,
        /// <summary>
        /// Ultraviolet exposure (B)
        /// </summary>
        UVB = (int)CalibrationType.UVB,
        /// <summary>
        /// Ultraviolet exposure (C)
        /// </summary>
        UVC = (int)CalibrationType.UVC,
        /// <summary>
        /// Offset for Calibration
        /// </summary>
        Offset = (int)CalibrationType.None,
        /// <summary>
        /// Ph Factor
        /// </summary>
        pHFactor = (int)CalibrationType.pHFactor,
        /// <summary>
        /// Ph Offset
        /// </summary>
        pHOffset = (int)CalibrationType.pHOffset,
        /// <summary>
        /// LF1 ( ? )
        /// </summary>
        LF1 = (int)CalibrationType.LF1,
        /// <summary>
        /// LF2 ( ? )
        /// </summary>
        LF2 = (int)CalibrationType.LF2,
        /// <summary>
        /// O2 Factor 
        /// </summary>
        O2Factor = (int)CalibrationType.O2Factor,
        /// <summary>
        /// O2 Offset
        /// </summary>
        O2Offset = (int)CalibrationType.O2Offset,
    };
}
