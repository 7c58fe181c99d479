/*
 * Carries the kind of device change and the device path to DeviceChanged handlers. It also
 * declares an HID notifier that adds nothing to DeviceClassNotifier.
 */
using System;

namespace WELVAVEX.Api
{
	public class HidDeviceClassNotifier : DeviceClassNotifier
	{
	}
	
	public class DeviceChangedEventArgs : EventArgs
	{
		private DeviceChangedType eventType;
		private string devicePath;

		public DeviceChangedType EventType
		{
			get { return eventType; }
		}

		public string DevicePath
		{
			get { return devicePath; }
		}

		public DeviceChangedEventArgs(DeviceChangedType eventType, string devicePath)
		{
			this.eventType	= eventType;
			this.devicePath	= devicePath;
		}

		/// <summary>
		/// The comparison is ordinal and ignores case, so paths that differ only in letter case
		/// match. Two null paths also count as a match.
		/// </summary>
		public bool DeviceMatches(string device)
		{
			return string.Compare(DevicePath, device, StringComparison.OrdinalIgnoreCase) == 0;
		}
	}
}
