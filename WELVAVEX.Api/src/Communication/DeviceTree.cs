/*
 * Holds the device hierarchy: a root, sub-IO nodes below it, and devices below the sub-IO of their
 * connection type. Add and Remove place a node by its kind, and both search the whole tree through
 * Iter, so Ids act as unique keys.
 */
using System.Collections.Generic;
using System.Linq;

namespace WELVAVEX.Api.Communication
{
    public class DeviceTree
    {
        public DeviceNode Root { get; private set; }

        public IEnumerable<DeviceNode> Iter()
         {
            // Depth-first, each node before its children; children are pushed in list order and so
            // are visited last to first.
            Stack<DeviceNode> search = new Stack<DeviceNode>(new DeviceNode[] { Root });
            while (search.Any())
            {
                DeviceNode cur = search.Pop();
                yield return cur;
                if (cur.Children != null)
                    foreach (DeviceNode child in cur.Children)
                        search.Push(child);
            }
        }
        /// <summary>
        /// True when at least one sub-IO has a device below it; sub-IO nodes alone do not count.
        /// </summary>
        public bool HasAny()
        {
            bool found = false;
            foreach (DeviceNode node in Root.Children)
            {
                if (node.Children.Any())
                    found = true;
            }
            return found;
        }
        public void Add(DeviceNode node)
        {
            // Ids are unique across the tree; since the root's Id is null, a node with a null Id
            // is also found as existing and never added.
            bool exist = Iter().Any(x => node.Id == x.Id);
            if (exist || node.IsBase)
                return;
            if (node.IsSubIO)
                Root.Add(node);
            else
            {
                // A device goes under the first sub-IO of its connection type; with no such sub-IO
                // it is not added.
                var io = Iter().FirstOrDefault(x => x.IsSubIO && x.ConnectionType == node.ConnectionType);
                if (io != null)
                    io.Add(node);
            }
        }
        public void Remove(DeviceNode node)
        {
            bool exist = Iter().Any(x => node.Id == x.Id);
            if (!exist || node.IsBase)
                return;
            if (node.IsSubIO)
                Root.Remove(node);
            else
            {
                // A device is removed from the sub-IO it was added to.
                var io = Iter().FirstOrDefault(x => x.IsSubIO && x.ConnectionType == node.ConnectionType);
                if (io != null)
                    io.Remove(node);
            }
        }

        public DeviceTree()
        {
            Root = new DeviceNode(NodeType.None, 0);
        }
    }
}
