
namespace WELVAVEX.Api
{
    /// <summary>
    /// Gibt an wie das Gerät angeschlossen ist bzw. mit einem Gerät kommuniziert werden soll.
    /// </summary>
    public enum Connection
    {
        /// <summary>
        /// Serielle Schnittstelle (Nur Windows)
        /// </summary>
        Serial,
        /// <summary>
        /// USB-Schnittstelle
        /// </summary>
        Usb,
        /// <summary>
        /// Bluetooth schnittstelle
        /// </summary>
        Bluetooth,
        /// <summary>
        /// Ethernet-Schnittstelle
        /// </summary>
        Lan
    }
}
