/*
 * Handles USB broadcasts for AndroidUsbIO. Attach and detach events add or remove device nodes for
 * the expected vendor id. The permission reply arrives as the MAIN action through the pending
 * intent and opens the device. Ask either opens the device at once when permission is held or asks
 * the system for it. Each finished request stores its result in stream and clears
 * master.isConnecting, which releases the waiting OpenDevice.
 */
using System;
using Android.Hardware.Usb;
using Android.Content;
using Android.App;

namespace WELVAVEX.Api.Communication
{
    public class UsbPopupRecv: BroadcastReceiver
    {
        PendingIntent intent;
        AndroidUsbIO master;

		public DeviceStream stream;

        public UsbPopupRecv (AndroidUsbIO master) : base () 
        {
            this.master = master;
            // Without an app context, intent stays null.
            if (master.AppContext != null)
                intent = PendingIntent.GetBroadcast(master.AppContext, 0, new Intent("android.intent.action.MAIN"), 0);
        }

        public void Ask(UsbDevice device)
        {
            if (master.UsbManager.HasPermission(device))
            {
                this.stream = master.InitDevice(device);
                master.isConnecting = false;
            }
            else
            {
                // The answer arrives later in OnReceive, and isConnecting stays set until then.
                master.UsbManager.RequestPermission(device, intent);
            }
        }

        void UsbDeviceAttached(UsbDevice usbDevice)
        {
            // checks for correct vendor id
            if (usbDevice.VendorId == 0xf0f)
            {
                DeviceManager.Instance.InvokeEvent(DeviceManager.Event.AddDevice, 
                     new DeviceNode(NodeType.CASSY, Connection.Usb, usbDevice.DeviceName, 
                                     master.EstimateName(usbDevice), usbDevice)
                    );
            }
        }

        void UsbDeviceDetached(UsbDevice usbDevice)
        {
            if (usbDevice.VendorId == 0xf0f)
            {
                // Removes every node whose Id equals the device name, which is the value used as
                // Id when the node was added.
                DeviceManager.Instance.RemoveAllDevices(
                    x => (x.NodeType == NodeType.CASSY && x.ConnectionType == Connection.Usb && x.Id == usbDevice.DeviceName)
                    );
            }
        }

        public override void OnReceive(Context context, Android.Content.Intent intent)
        {
            switch (intent.Action)
            {
                // a new device has been attached
                case "android.hardware.usb.action.USB_DEVICE_ATTACHED":
                    UsbDeviceAttached((UsbDevice)intent.GetParcelableExtra("device"));
                break;
                // ... or detached
                case "android.hardware.usb.action.USB_DEVICE_DETACHED":
                    UsbDeviceDetached((UsbDevice)intent.GetParcelableExtra("device"));
                break;
                // ... or device use given app
                case "android.intent.action.MAIN":
                    var device = (Android.Hardware.Usb.UsbDevice)intent.GetParcelableExtra(UsbManager.ExtraDevice);

                    if (device == null)
                        return; // early exit

                    // The device is opened only if both the permission extra and a fresh
                    // HasPermission check agree.
                    if (intent.GetBooleanExtra(UsbManager.ExtraPermissionGranted, false)
                        && master.UsbManager.HasPermission(device))
                    {
                        try
                        {
                            this.stream = master.InitDevice(device);
                        }
                        catch (CommunicationException e)
                        {
                            // Errors from InitDevice are reported through DeviceManager instead of
                            // thrown, and isConnecting is still cleared below so the waiting open
                            // ends.
                            DeviceManager.Instance.InvokeError(e);
                        }
                        master.isConnecting = false;
                    }
                    else
                    {
                        // On denial, stream is set to null, so OpenDevice returns null.
                        this.stream = null;
                        master.isConnecting = false;
                    }
					break;
            }
        }
    }
}
