using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Concurrent;

namespace WELVAVEX.Api.Communication
{

    public sealed class DeviceManager
    {
        private static readonly DeviceManager instance = new DeviceManager();

        public enum Event { AddDevice, RemoveDevice, OpenDevice, CloseDevice, AfterDeviceOpened, AfterDeviceClosed, StartDeviceSearch, StopDeviceSearch };


        /// <summary>
        /// A listing of available devices
        /// </summary>
        public DeviceTree Tree;

        private ConcurrentQueue<QueueEvent> eventBuffer = new ConcurrentQueue<QueueEvent>();

        public bool IsFinding = false;
        class QueueEvent
        {
            public Event kind;
            public DeviceNode node;
            public QueueEvent(Event kind, DeviceNode node)
            {
                this.kind = kind;
                this.node = node;
            }
        }
        public static DeviceManager Instance
        {
            get { return instance; }
        }

        event EventHandler<DeviceNode> deviceAdded;
        event EventHandler<DeviceNode> deviceRemoved;
        event EventHandler<DeviceNode> deviceOpened;
        event EventHandler<DeviceNode> deviceClosed;
        event EventHandler<CommunicationException> deviceError;


        public event EventHandler<DeviceNode> DeviceAdded
        {
            add { deviceAdded += value; }
            remove { deviceAdded -= value; }
        }
        public event EventHandler<DeviceNode> DeviceRemoved
        {
            add { deviceRemoved += value; }
            remove { deviceRemoved -= value; }
        }
        public event EventHandler<DeviceNode> DeviceOpened
        {
            add { deviceOpened += value; }
            remove { deviceOpened -= value; }
        }
        public event EventHandler<DeviceNode> DeviceClosed
        {
            add { deviceClosed += value; }
            remove { deviceClosed -= value; }
        }
        public event EventHandler<CommunicationException> DeviceError
        {
            add { deviceError += value; }
            remove { deviceError -= value; }
        }

        public void InvokeEvent(Event kind, DeviceNode node)
        {
            eventBuffer.Enqueue(new QueueEvent(kind, node));
        }

        public void InvokeError(CommunicationException ex)
        {
            EventHandler<CommunicationException> handler = deviceError;
            if (handler != null)
            {
                handler(null, ex);
            }
        }

        public void DispatchEvent()
        {
            QueueEvent ev;
            while (eventBuffer.TryDequeue(out ev))
            {
                Console.WriteLine("Dispatch Event " + ev.kind.ToString());
                switch (ev.kind)
                {
                    case Event.AddDevice:
                        deviceAdded(null, ev.node);
                        break;
                    case Event.RemoveDevice:
                        deviceRemoved(null, ev.node);
                        break;
                    case Event.OpenDevice:
                        Open(ev.node, true);
                        break;
                    case Event.CloseDevice:
                        Close(ev.node);
                        break;
                    case Event.AfterDeviceOpened:
                        deviceOpened(null, ev.node);
                        break;
                    case Event.AfterDeviceClosed:
                        deviceClosed(null, ev.node);
                        break;
                    case Event.StartDeviceSearch:
                        StartDeviceSearch();
                        break;
                    case Event.StopDeviceSearch:
                        StopDeviceSearch();
                        break;
                }
            }
        }

        public DeviceManager()
        {
            Tree = new DeviceTree();
            DeviceAdded += OnDeviceAdded;
            DeviceRemoved += OnDeviceRemoved;
        }

        void OnDeviceAdded(object Sender, DeviceNode node)
        {
            Tree.Add(node);
        }
        void OnDeviceRemoved(object Sender, DeviceNode node)
        {
            Tree.Remove(node);
        }

        private void StartDeviceSearch()
        {
            if (IsFinding)
                return;
            var iosList = Tree.Iter().Where(x => x.IsSubIO);
            foreach (DeviceNode io in iosList)
                ((AbstractIO)io.Desc).StartDeviceSearch();
            IsFinding = true;
        }
        private void StopDeviceSearch()
        {
            if (!IsFinding)
                return;
            var iosList = Tree.Iter().Where(x => x.IsSubIO);
            foreach (DeviceNode io in iosList)
                ((AbstractIO)io.Desc).StopDeviceSearch();
            IsFinding = false;
        }
        private DeviceStream OpenDevice(DeviceNode node)
        {
            if (node == null || node.IsSubIO)
                return null;
            var p = (AbstractIO)node.Parent.Desc;
            return p.OpenDevice(node);
        }
        private void CloseDevice(DeviceNode node)
        {
            if (node == null || node.Parent == null || node.Parent.IsBase)
                return;
            var p = (AbstractIO)node.Parent.Desc;
            p.CloseDevice(node);
        }
        private void Open(DeviceNode node, bool invokeall = true)
        {
            DeviceStream stream = null;
            try
            {
                stream = OpenDevice(node);
            }
            catch (CommunicationException ex)
            {
                CloseDevice(node);
                InvokeError(ex);
            }
            if (stream == null)
                return;
            node.Stream = stream;
            if (invokeall)
                InvokeEvent(Event.AfterDeviceOpened, node);
            else
                NetworkIO.GetInstance.OnDeviceOpened(null, node);
#if DEBUG
            Console.WriteLine("Open: "+node.Name);
#endif
        }

        private void Close(DeviceNode node)
        {
            CloseDevice(node);
            node.Stream = null;
            InvokeEvent(Event.AfterDeviceClosed, node);
#if DEBUG
            Console.WriteLine("Close: " + node.Name);
#endif
        }

        /// <summary>
        /// Add new children subIO
        /// </summary>
        /// <param name="io">Subclass of AbstractIO</param>
        public void AddSubIO(AbstractIO io)
        {
            DeviceNode node = new DeviceNode(NodeType.SubIO, io.Connection);
            node.Id = io.Connection.ToString();
            node.Name = io.Connection.ToString();
            node.Desc = io;
            InvokeEvent(Event.AddDevice, node);
        }
        /// <summary>
        /// Remove children subIO
        /// </summary>
        /// <param name="connection">Connection Type</param>
        public void RemoveSubIO(Connection connection)
        {
            var io = Tree.Iter().FirstOrDefault(x => x.IsSubIO && x.ConnectionType == connection);
            if (io != null)
            {
                RemoveAllDevices(x => x.ConnectionType == connection);
                Tree.Root.Remove(io);
                ((AbstractIO)io.Desc).CloseDevice(io);
                InvokeEvent(Event.RemoveDevice, io);
            }
        }

        /// <summary>
        /// For each local device does something
        /// </summary>
        /// <param name="f">action</param>
        public void ForEachLocalDevice(Action<DeviceNode> f)
        {
            var serials = Tree.Iter().Where(x => x.IsSubIO && x.ConnectionType != Connection.Lan);
            foreach (DeviceNode serial in serials)
                foreach (DeviceNode dev in serial.Children)
                    f(dev);
        }

        /// <summary>
        /// Remove all children with specified function
        /// </summary>
        /// <param name="f">predicate</param>
        public void RemoveAllDevices(Predicate<DeviceNode> f)
        {
            foreach (DeviceNode parent in Tree.Root.Children)
                parent.Children.RemoveAll(x =>
                    {
                        if (x != null && f(x))
                        {
                            InvokeEvent(Event.RemoveDevice, x);
                            return true;
                        }
                        return false;
                    });
        }
        /// <summary>
        /// Get the first subIO by connection type
        /// </summary>
        /// <param name="type">Connection type</param>
        /// <returns>SubIO class</returns>
        public AbstractIO FirstSubIO(Connection type)
        {
            var io = Tree.Iter().FirstOrDefault(x => x.IsSubIO && x.ConnectionType == type);
            if (io != null)
                return (AbstractIO)io.Desc;
            return null;
        }

        public DeviceNode FindSimilar(DeviceNode node)
        {
            if (node.ConnectionType != Connection.Lan)
                return node;
            return Tree.Iter().FirstOrDefault(x => { return x.ConnectionType != Connection.Lan && x.Id == node.Id; });
        }
    }



}
