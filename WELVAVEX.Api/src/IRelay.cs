namespace WELVAVEX.Api
{
    /// <summary>
    /// Defines a interface for controlling the relay of a device.
    /// </summary>
    public interface IRelay
    {
        /// <summary>
		/// Gets or sets the relay 
		/// </summary>
		bool Relay { get; set; }

        // Das Gleichstromrelais kann in Geräten verbaut sein, falls diese für die Wechselstrommessung vorgesehen sind und kann an Geräten eingestellt werden,
        // die es unterstützen
    }
}
