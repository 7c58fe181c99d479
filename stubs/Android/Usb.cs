// Stand-in for Xamarin's Android.Hardware.Usb: a USB manager with no device attached. USB transfer
// itself calls a native Android library and cannot run here.
using System.Collections.Generic;
using Android.App;

namespace Android.Hardware.Usb
{
    public enum UsbAddressing { Out = 0, XferInterrupt = 3, In = 0x80 }

    public sealed class UsbManager : Java.Lang.Object
    {
        public const string ExtraDevice = "device";
        public const string ExtraPermissionGranted = "permission";

        internal static readonly UsbManager Instance = new UsbManager();

        /// <summary>
        /// The device list stays empty, HasPermission is always false and OpenDevice always gives
        /// null, unlike Android, which lists and opens attached devices.
        /// </summary>
        public IDictionary<string, UsbDevice> DeviceList { get; } = new Dictionary<string, UsbDevice>();

        public UsbDeviceConnection OpenDevice(UsbDevice device) { return null; }
        public bool HasPermission(UsbDevice device) { return false; }
        public void RequestPermission(UsbDevice device, PendingIntent pi) { }
    }

    public class UsbDevice : Java.Lang.Object, Android.OS.IParcelable
    {
        public int VendorId { get; set; }
        public int ProductId { get; set; }
        public string DeviceName { get; set; }
        public int InterfaceCount { get { return 0; } }
        public UsbInterface GetInterface(int index) { throw new System.ArgumentOutOfRangeException(nameof(index)); }
    }

    public class UsbInterface : Java.Lang.Object
    {
        public int EndpointCount { get { return 0; } }
        public UsbEndpoint GetEndpoint(int index) { throw new System.ArgumentOutOfRangeException(nameof(index)); }
    }

    public class UsbEndpoint : Java.Lang.Object
    {
        public UsbAddressing Type { get; set; }
        public UsbAddressing Direction { get; set; }
        public int MaxPacketSize { get; set; }
    }

    public class UsbDeviceConnection : Java.Lang.Object
    {
        public int FileDescriptor { get { return -1; } }
        public bool ClaimInterface(UsbInterface intf, bool force) { return false; }
        public void Close() { }
    }

    public class UsbRequest : Java.Lang.Object
    {
        public bool Initialize(UsbDeviceConnection connection, UsbEndpoint endpoint) { return false; }
        public bool Queue(Java.Nio.ByteBuffer buffer, int length) { return false; }
        public void Close() { }
        UsbRequest dequeue() { return null; }
    }
}
