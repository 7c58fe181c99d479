/*
 * Defines what a transport backend must provide: its connection kind, whether it is connecting,
 * starting and stopping device search, and opening or closing a device node's stream.
 */
namespace WELVAVEX.Api.Communication
{
    public abstract class AbstractIO
    {
        public abstract Connection Connection { get; }

        public abstract bool IsConnecting { get; }

        public abstract void StartDeviceSearch();

        public abstract void StopDeviceSearch();

        public abstract DeviceStream OpenDevice(DeviceNode dev);

        public abstract void CloseDevice(DeviceNode dev);
    }
}
