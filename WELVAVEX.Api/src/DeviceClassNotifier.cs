/*
 * Declares a DeviceChanged event that this class never raises. Dispose does nothing.
 */
using System;
using System.Windows.Forms;

namespace WELVAVEX.Api
{
	public class DeviceClassNotifier
	{
		public event EventHandler<DeviceChangedEventArgs> DeviceChanged;

		public void Dispose()
		{
		}
	}
}
