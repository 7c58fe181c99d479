using System;
using System.Drawing;

namespace WELVAVEX.Api
{
    /// <summary>
    /// Definiert ein Interface für Einstellungen am Bluetooth eines Geräts.
    /// </summary>
    public interface IBluetooth
    {
        /// <summary>
        /// Gets a boolean indicating wether this instance has connection with a CASSY or not.
        /// </summary>
        bool IsOpen { get; }

        /// <summary>
        /// Gets a boolean indicating wether this instance tries to connect with a CASSY or not.
        /// </summary>
        bool IsConnecting { get; }

        /// <summary>
        /// Gets the type of the CASSY
        /// </summary>
        CASSYTypes CASSYClassType { get; }

        /// <summary>
        /// Gets or sets the bluetooth address.
        /// </summary>
        long BluetoothAddress { get; set; }

        /// <summary>
        /// Gets or sets the bluetooth name.
        /// </summary>
        string BluetoothName { get; set; }

        /// <summary>
        /// Zeichnet auf das übergebene Graphic-Objekt die Verbindungsinformationen (Signalstärke + Name).
        /// </summary>
        void DrawGraphic(System.Drawing.Graphics graphics, Font font, Size size);

        /// <summary>
        /// Triggers the ConfigChanged event.
        /// </summary>
        event EventHandler ConfigChanged;
        /// <summary>
        /// Triggers the BluetoothNameChanged event.
        /// </summary>
        event EventHandler BluetoothNameChanged;
    }
}
