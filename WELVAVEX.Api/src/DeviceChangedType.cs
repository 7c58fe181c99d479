namespace WELVAVEX.Api
{
    /// <summary>
    /// Mögliche Änderungen an Geräten für die ChangedEvents
    /// </summary>
    public enum DeviceChangedType
    {
        /// <summary>
        /// Gerät verbunden
        /// </summary>
        DeviceArrival,
        /// <summary>
        /// Gerät entfernt
        /// </summary>
        DeviceRemoveComplete,
        /// <summary>
        /// Anderer Änderungtyp (nicht verwendbar)
        /// </summary>
        Other
    }
}
