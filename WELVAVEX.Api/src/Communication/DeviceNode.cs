/*
 * A node of the device tree, used both as a tree element and as event data for DeviceManager
 * events. Its connection type and node type decide whether it is the root, a sub-IO grouping the
 * devices of one connection, or a local or network CASSY device. Desc holds the sub-IO object for
 * a sub-IO node and the address:port text for a device found on the network.
 */
using System;
using System.Collections.Generic;

namespace WELVAVEX.Api.Communication
{
    public class DeviceNode : EventArgs
    {
        public DeviceNode Parent { get; set; }
        /// <summary>
        /// Left null by the parameterless constructor; DeviceTree.Iter allows for that.
        /// </summary>
        public List<DeviceNode> Children { get; set; }
        public DeviceStream Stream { get; set; }
        public object Desc { get; set; }
        public int HardwareVersion { get; set; }

        public int CASSYType { get; set; }

        public NodeType NodeType { get; private set; }

        public Connection ConnectionType;

        public string Name { get; set; }
        public string Id;

        public DeviceNode(NodeType type, Connection connection, string id=null, string name=null, object desc=null)
        {
            Children = new List<DeviceNode>();
            NodeType = type;
            ConnectionType = connection;
            Id = id;
            Name = name;
            Desc = desc;
        }
        public DeviceNode()
        {
        }

        /// <summary>
        /// Sets the parent link as well, and returns the added node.
        /// </summary>
        public DeviceNode Add(DeviceNode node)
        {
            node.Parent = this;
            Children.Add(node);
            return node;
        }
        public bool HasSameConnectionPort(DeviceNode node)
        {
            // True when both share one Desc object, or, for a network node, when its Id equals the
            // other node's Desc as text; in that case node.Desc must not be null.
            return Desc == node.Desc || (ConnectionType == Connection.Lan && Id == node.Desc.ToString());
        }
        public void Remove(DeviceNode node)
        {
            // Matches by Id, not by reference, and removes only the first match.
            int index = Children.FindIndex(x => x.Id == node.Id);
            if (index >= 0)
                Children.RemoveAt(index);
        }

        public bool IsOpen
        {
            get
            {
                return Stream != null && Stream.IsOpen;
            }
        }
        public bool IsBase
        {
            get
            {
                // True for the root built by DeviceTree, which has connection 0 and NodeType.None.
                return ConnectionType == 0 && NodeType == NodeType.None;
            }
        }

        public bool IsSubIO
        {
            get
            {
                return ConnectionType != 0 && NodeType == NodeType.SubIO;
            }
        }

        public bool IsLocalDev
        {
            get
            {
                return ConnectionType != Connection.Lan && NodeType == NodeType.CASSY;
            }
        }
        public bool IsNetworkDev
        {
            get
            {
                return ConnectionType == Connection.Lan && NodeType == NodeType.CASSY;
            }
        }
    }
}
