using System.Linq;
using Android.Bluetooth;
using Android.OS;
using WELVAVEX.Api;
using WELVAVEX.Api.Communication;
using WELVAVEX.Device;
using Xunit;

namespace WELVAVEX.Tests
{
    /// <summary>Tests of the one DeviceManager and UI thread; they run one after another.</summary>
    [CollectionDefinition("android", DisableParallelization = true)]
    public class AndroidCollection { }

    [Collection("android")]
    public class BluetoothTests
    {
        [Fact]
        public void ADeviceFoundBySearchOpensAndIdentifiesOverItsSocket()
        {
            var context = new Android.App.Activity();
            var device = new SimulatedDevice(3);
            var remote = new BluetoothDevice("00:11:22:33:44:55", "Sensor-CASSY 2")
            {
                Connector = () => new DeviceLink(device, true)
            };
            BluetoothAdapter.DefaultAdapter.BroadcastContext = context;
            BluetoothAdapter.DefaultAdapter.DevicesInRange.Add(remote);
            DeviceManager manager = DeviceManager.Instance;
            DeviceNode opened = null;
            manager.DeviceOpened += (s, node) => opened = node;
            try
            {
                manager.AddSubIO(new AndroidBluetoothIO(context));
                manager.InvokeEvent(DeviceManager.Event.StartDeviceSearch, null);
                manager.DispatchEvent();
                Looper.Drain();
                manager.DispatchEvent();

                DeviceNode found = manager.Tree.Iter().Single(n => n.Id == remote.Address);
                Assert.Equal(Connection.Bluetooth, found.ConnectionType);
                Assert.Equal("Sensor-CASSY 2", found.Name);

                manager.InvokeEvent(DeviceManager.Event.OpenDevice, found);
                manager.DispatchEvent();
                Assert.Same(found, opened);
                CASSY cassy = Bench.Identify(found);
                Assert.Equal(CASSYTypes.Sensor2, cassy.CASSYType);
                Assert.True(cassy.Valid);
            }
            finally
            {
                manager.InvokeEvent(DeviceManager.Event.StopDeviceSearch, null);
                manager.DispatchEvent();
                manager.RemoveSubIO(Connection.Bluetooth);
                manager.DispatchEvent();
                BluetoothAdapter.DefaultAdapter.DevicesInRange.Clear();
            }
        }
    }
}
