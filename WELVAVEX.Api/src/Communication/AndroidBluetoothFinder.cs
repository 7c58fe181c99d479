/*
 * Android broadcast receiver that keeps the device tree in step with Bluetooth discovery. Each
 * found device of class ComputerWearable becomes a CASSY node in DeviceManager and is remembered
 * in foundedDevices. A name change updates the matching local Bluetooth node. When a discovery
 * round ends, closed nodes not seen in that round are removed, the list is cleared and discovery
 * starts again, so the search repeats in rounds. Adapter state changes restart discovery while
 * DeviceManager is searching, and are always passed on to the owning AndroidBluetoothIO.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Bluetooth;
using Android.Content;
using WELVAVEX.Api;
namespace WELVAVEX.Api.Communication
{
    public class AndroidBluetoothFinder : BroadcastReceiver
    {
        public AndroidBluetoothFinder(AndroidBluetoothIO master)
        {
            this.master = master;
            // Holds the devices seen in the current discovery round only;
            // BluetoothDiscoveryFinished reads it to decide which nodes to prune, then clears it.
            this.foundedDevices = new List<BluetoothDevice>();
        }

        public override void OnReceive(Context context, Intent intent)
        {
            string action;
            // Intents without an action are ignored.
            if ((action = intent.Action) != null)
            {
                // Dispatch: ActionFound adds a node, ActionNameChanged renames one,
                // ActionDiscoveryFinished prunes and restarts, ActionStateChanged is forwarded,
                // and any other action is ignored.
                if (action != BluetoothDevice.ActionFound)
                {
                    if (action != BluetoothDevice.ActionNameChanged)
                    {
                        if (action == BluetoothAdapter.ActionDiscoveryFinished)
                        {
                            this.BluetoothDiscoveryFinished();
                            return;
                        }
                        if (action != BluetoothAdapter.ActionStateChanged)
                        {
                            return;
                        }
                        // If the state extra is missing, State.Off is used.
                        this.BluetoothStateChanged((State)intent.GetIntExtra(BluetoothAdapter.ExtraState, (int)State.Off));
                        return;
                    }
                }
                else
                {
                    this.BluetoothDeviceFound((BluetoothDevice)intent.GetParcelableExtra(BluetoothDevice.ExtraDevice));
                    return;
                }
                this.BluetoothDeviceNameChanged((BluetoothDevice)intent.GetParcelableExtra(BluetoothDevice.ExtraDevice));
            }
        }

        private void BluetoothDeviceFound(BluetoothDevice btDevice)
        {
            // Devices of any other class are ignored, so they never reach the tree or the found
            // list.
            if (btDevice.BluetoothClass.DeviceClass == DeviceClass.ComputerWearable)
            {
                // The BluetoothDevice is kept as the node's Desc; the rename and prune steps cast
                // it back to match nodes.
                DeviceManager.Instance.InvokeEvent(DeviceManager.Event.AddDevice, new DeviceNode(NodeType.CASSY, Connection.Bluetooth, btDevice.Address, btDevice.Name, btDevice));
                this.foundedDevices.Add(btDevice);
            }
        }

        private void BluetoothDeviceNameChanged(BluetoothDevice btDevice)
        {
            if (btDevice.BluetoothClass.DeviceClass == DeviceClass.ComputerWearable)
            {
                // With an empty tree there is nothing to rename, so First is not reached.
                if (!DeviceManager.Instance.Tree.HasAny())
                {
                    return;
                }
                try
                {
                    // First throws when no local Bluetooth node has this address; the empty outer
                    // catch turns that into a no-op. The inner catch skips nodes whose Desc is not
                    // a BluetoothDevice.
                    DeviceNode deviceNode = DeviceManager.Instance.Tree.Iter().First<DeviceNode>((DeviceNode node) =>
                    {
                        if (!node.IsLocalDev || node.ConnectionType != Connection.Bluetooth)
                        {
                            return false;
                        }
                        try
                        {
                            return ((BluetoothDevice)node.Desc).Address == btDevice.Address;
                        }
                        catch (Exception)
                        {
                            return false;
                        }
                    });
                    deviceNode.Name = btDevice.Name;
                    // The newer device object replaces the old Desc, so later prune checks compare
                    // against it.
                    deviceNode.Desc = btDevice;
                }
                catch (Exception)
                {
                }
            }
        }

        private void BluetoothDiscoveryFinished()
        {
            // A node is removed only when the predicate returns true.
            DeviceManager.Instance.RemoveAllDevices((DeviceNode node) =>
            {
                try
                {
                    BluetoothDevice device = (BluetoothDevice)node.Desc;
                    // Open nodes are kept even if they were not seen this round, so a live
                    // connection is not dropped by a missed scan.
                    return !node.IsOpen && !this.foundedDevices.Contains(device);
                }
                catch (InvalidCastException)
                {
                    // Nodes whose Desc is not a BluetoothDevice, such as other connection types,
                    // are never removed here.
                    return false;
                }
            });
            // The list is cleared before discovery restarts, so each round prunes only against its
            // own findings. The restart does not check IsFinding.
            this.foundedDevices.Clear();
            this.master.btAdapter.StartDiscovery();
        }

        private void BluetoothStateChanged(State state)
        {
            // Discovery is started only if the adapter turned on while DeviceManager is searching;
            // the master is notified in every case.
            if (state == State.On && DeviceManager.Instance.IsFinding)
            {
                this.master.btAdapter.StartDiscovery();
            }
            this.master.InvokeBTStateChanged(state);
        }

        private AndroidBluetoothIO master;

        private List<BluetoothDevice> foundedDevices;
    }
}
