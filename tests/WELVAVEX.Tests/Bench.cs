using WELVAVEX.Api;
using WELVAVEX.Api.Communication;
using WELVAVEX.Api.IOs;
using WELVAVEX.Device;

namespace WELVAVEX.Tests
{
    /// <summary>A simulated device on a node, identified the way the app does it.</summary>
    public static class Bench
    {
        public static DeviceNode Node(SimulatedDevice device)
        {
            return new DeviceNode(NodeType.CASSY, Connection.Usb, "sim", "sim") { Stream = new DeviceLink(device) };
        }

        public static CASSY Identify(DeviceNode node)
        {
            using (CASSY probe = new CASSY(WELVAVEX.Api.Pids.None))
            {
                probe.node = node;
                CASSY cassy = CASSYs.Create(probe.CASSYType, null);
                if (cassy != null)
                    cassy.node = node;
                return cassy;
            }
        }

        public static CASSY Open(SimulatedDevice device)
        {
            CASSY cassy = Identify(Node(device));
            var type = cassy.CASSYType;
            return cassy;
        }

        /// <summary>The first input of the device with its quantity of the given index selected.</summary>
        public static CASSYIOs Select(CASSY cassy, int quantity, out CASSYQuantity selected)
        {
            var inputs = new CASSYIOs();
            inputs.Add(CASSYIO.Create(cassy, 0, cassy.GetSensorBox(0), false));
            selected = inputs[0][quantity];
            selected.Selected = true;
            return inputs;
        }
    }
}
