using System.Net;

namespace WELVAVEX.Api
{
	/// <summary>
	/// Definiert ein Interface für das WLAN eines Gerätes.
	/// </summary>
    public interface IWiFi
    {
        /// <summary>
        /// Gets a value indicating whether the WiFiMode is available or not.
        /// </summary>
		bool WiFiAvailable { get; }

        /// <summary>
        /// Gets a value indicating whether the WiFiMode is associated or not.
        /// </summary>
		bool WiFiAssociated { get; }

        /// <summary>
        /// Gets a value indicating whether the WiFiMode is connected or not.
        /// </summary>
		bool WiFiConnected { get; }

        /// <summary>
        /// Gets or sets the Wifi mode of the MobileMeasurementUnit.
        /// </summary>
		WiFiMode WiFiMode { get; set; }

        /// <summary>
        /// Gets a value indicating the quality of the connection.
        /// </summary>
		int WiFiRssi { get; }

        /// <summary>
        /// Gets the WiFiVersion.
        /// </summary>
		int WiFiVersion { get; }

        /// <summary>
        /// Gets the IP of the device.
        /// </summary>
		int IPAddress { get; }

        /// <summary>
        /// Gets the MAC-Address of the device.
        /// </summary>
		long MacAddress { get; }

        /// <summary>
        /// Gets the current WiFi packet sequence number.
        /// </summary>
		int WiFiSequenceNumber { get; }

        /// <summary>
        /// Gets the batched WiFi connection status of the device.
        /// </summary>
        WiFiBatchStatus WiFiBatchStatus { get; }
    }
}
