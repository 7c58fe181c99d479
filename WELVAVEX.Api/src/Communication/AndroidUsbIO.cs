/*
 * Provides the USB transport. Discovery lists the devices already attached with the expected
 * vendor id and registers a UsbPopupRecv for attach, detach and permission broadcasts. OpenDevice
 * asks that receiver for permission and spins on isConnecting until the receiver clears it. It
 * then returns the stream the receiver stored. InitDevice finds an interface with two interrupt
 * endpoints, claims it and builds an AndroidUsbStream over an in request and an out request.
 */
using System;
using System.Runtime.InteropServices;
using Android.Hardware.Usb;
using Android.Content;
using Android.App;

using WELVAVEX.Api;

namespace WELVAVEX.Api.Communication
{
    /// <summary>
    /// Android specific initialisation tasks
    /// </summary>
    public class AndroidUsbIO : AbstractIO
    {
        /// <summary>
        /// Volatile so that the loop in OpenDevice sees the value written by UsbPopupRecv on
        /// another thread.
        /// </summary>
        public volatile bool isConnecting = false;
        public Context AppContext;
        public UsbManager UsbManager;


        public override Connection Connection
        {
            get 
            {
                return Connection.Usb;
            }
        }

        public override bool IsConnecting 
        {
            get
            {
                return this.isConnecting;
            }
        }

        UsbPopupRecv popup;

        public override void StartDeviceSearch()
        {
            var filter = new IntentFilter();
            filter.AddAction("android.hardware.usb.action.USB_DEVICE_ATTACHED");
            filter.AddAction("android.hardware.usb.action.USB_DEVICE_DETACHED");
            filter.AddAction("android.intent.action.MAIN");
            
            // The same receiver also gets permission replies, because its pending intent
            // broadcasts the MAIN action added here.
            AppContext.RegisterReceiver(popup, filter);

            // Devices that were attached before the search started produce no attach broadcast, so
            // they are enumerated here.
            foreach (var d in UsbManager.DeviceList)
            {
                // shortcut: search for cassy devices
                if (d.Value.VendorId == 0xf0f)
                {
                    DeviceManager.Instance.InvokeEvent(DeviceManager.Event.AddDevice, 
                        new DeviceNode
                        (NodeType.CASSY, Connection.Usb, d.Value.DeviceName, 
                            EstimateName(d.Value).ToString(), d.Value)
                        );
                }
            }
        }
        
        public override void StopDeviceSearch()
        {
           
        }

        /// <summary>
        /// Maps a product id to a display name; ids with no case get "Unsupported device", and the
        /// node is still added.
        /// </summary>
        public static string EstimateName(Pids pid)
        {
            switch (pid)
            {
                case Pids.CASSY:
                    return "CASSY";
                case Pids.CASSY2:
                    return "Sensor-CASSY 2";
                case Pids.PocketCASSY2:
                    return "Pocket-CASSY 2";
                case Pids.MicroCASSYVoltage:
                case Pids.MicroCASSYCurrent:
                    return "Micro-CASSY";
                case Pids.MobileCASSY2:
                    return "Mobile-CASSY 2";
                default:
                    return "Unsupported device";
                }
        }

        public string EstimateName(UsbDevice usbdevice)
        {
            return EstimateName((Pids)usbdevice.ProductId);
        }

        public DeviceStream InitDevice(UsbDevice dev)
        {
            Android.Hardware.Usb.UsbInterface intf = null;
            Android.Hardware.Usb.UsbEndpoint inUsbEndpoint = null;
            Android.Hardware.Usb.UsbEndpoint outUsbEndpoint = null;

            // Stops at the first interface whose first two endpoints are both interrupt type; if
            // none matches, intf holds the last interface and the endpoints stay null.
            for (int i = 0; i < dev.InterfaceCount; i++)
            {
                intf = (Android.Hardware.Usb.UsbInterface)dev.GetInterface(i);

				if (intf.EndpointCount >= 2)
                {
                    var ep = intf.GetEndpoint(0 /* endpoint nr */);
                    var ep2 = intf.GetEndpoint(1 /* endpoint nr */);
					if (ep.Type == UsbAddressing.XferInterrupt && ep2.Type == UsbAddressing.XferInterrupt)
                    {
                        // Endpoint direction decides which is in and which is out; if both point
                        // the same way, one stays null and the method returns null.
                        inUsbEndpoint = ep.Direction == UsbAddressing.In ? ep : ep2.Direction == UsbAddressing.In ? ep2 : null;
                        outUsbEndpoint = ep.Direction == UsbAddressing.Out ? ep : ep2.Direction == UsbAddressing.Out ? ep2 : null;
                        break;
                    }
                }
            }

            if (intf == null || inUsbEndpoint == null || outUsbEndpoint == null)
            {
                return null;
            }

            var connection = UsbManager.OpenDevice(dev);
            if (connection != null && connection.ClaimInterface(intf, true)) // true restores kernel driver after use
            {
                var outReq = new UsbRequest();
                var inReq = new UsbRequest();

                outReq.Initialize(connection, outUsbEndpoint);
                inReq.Initialize(connection, inUsbEndpoint);

                return new AndroidUsbStream(
                    dev, // the device
                    connection, // the connection reference
                    inReq, 
                    outReq,
                    inUsbEndpoint.MaxPacketSize // the endpoint
                );
            }
            else
            {
                // Closes the handle that was opened but could not be claimed before reporting
                // USB_CANNOT_CLAIM.
                if (connection != null)
                    connection.Close();
                throw new CommunicationException(CommunicationError.USB_CANNOT_CLAIM);
            }
        }

        public override DeviceStream OpenDevice(DeviceNode node)
        {   
            if (this.UsbManager == null)
            {
                return null;
            }

            var dev = (UsbDevice)node.Desc;

            // Set before Ask, because when permission is already held, Ask clears it synchronously
            // and the wait below ends at once.
            isConnecting = true;
            popup.Ask(dev);

            // hack to simulate permissions popup window synchronously
            // otherwise the opendevice function will return with null and
            // initialize the device in the background
            while (isConnecting);

            // Holds null when permission was denied or no matching endpoints were found.
            return popup.stream;
        }

        public override void CloseDevice(DeviceNode node)
        {
            var stream = (AndroidUsbStream)node.Stream;
            if (stream != null)
            {
                stream.Close();
            }
        }

        
        public AndroidUsbIO (Context AppContext)
        {
            this.AppContext = AppContext;
            this.popup = new UsbPopupRecv(this);
            
            this.UsbManager = (UsbManager)this.AppContext.GetSystemService(Context.UsbService);
            if (this.UsbManager == null)
            {
                throw new CommunicationException(CommunicationError.USB_NOT_SUPPORTED);
            }
        }
    }
}
