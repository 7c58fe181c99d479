using WELVAVEX.Api.Communication;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.IO.Ports;
using System.Threading;

namespace WELVAVEX.Api
{
    /// <summary>
    /// Enthält Funktionen für serielle Schnittstellenzugriffe sowie Vererbungsfunktionen zum
    /// Ansprechen von USB-Geräten.
    /// </summary>
    public class UsbSerial : Component
    {
        private const Int32 VID_LD = 0x0F11;

        static List<string> usedCommPorts = new List<string>();
        DeviceClassNotifier notifier;
        // Parameters for USB communication
        private Connection connection;
        /// <summary>
        /// Legt die Baudrate der seriellen Schnittstelle fest.
        /// </summary>
        [Description("Legt die Baudrate der seriellen Schnittstelle fest.")]
        [DefaultValue(38400)]
        [Category("Definition")]
        public Int32 BaudRate { get; set; }
        /// <summary>
        /// Legt die Größe eines Bytes in Bits der seriellen Schnittstelle fest.
        /// </summary>
        [Description("Legt die Größe eines Bytes in Bits der seriellen Schnittstelle fest.")]
        [DefaultValue(8)]
        [Category("Definition")]
        public Int32 DataBits { get; set; }
        /// <summary>
        /// Legt die Parity der seriellen Schnittstelle fest.
        /// </summary>
        [Description("Legt die Parity der seriellen Schnittstelle fest.")]
        [DefaultValue(Parity.None)]
        [Category("Definition")]
        public Parity Parity { get; set; }
        /// <summary>
        /// Legt die Anzahl der Stopbits der seriellen Schnittstelle fest.
        /// </summary>
        [Description("Legt die Anzahl der Stopbits der seriellen Schnittstelle fest.")]
        [DefaultValue(StopBits.One)]
        [Category("Definition")]
        public StopBits StopBits { get; set; }
        private Boolean fullDuplex;
        private Pids pid;
        private String commPort;
        private String devicePath;
        private Int32 txdDelay;
        /// <summary>
        /// Gibt an, ob das USB Gerät geöffnet ist oder nicht.
        /// </summary>
        [Browsable(false)]
        public virtual Boolean IsOpen => node != null && node.Stream != null && node.Stream.IsOpen;
        /// <summary>
        /// Die Kommunikationsart mit dem Ziel.
        /// </summary>
        public WELVAVEX.Api.Communication.DeviceNode node;
        internal Boolean UsbIdle { get; set; }
        [Browsable(false)]
        public Boolean IsConnecting => ((AbstractIO)node.Parent.Desc).IsConnecting;
        [Browsable(false)]
        public String DevicePath => devicePath;
        [Browsable(false)]
        public String DriveName => null;
        [Browsable(false)]
        public Int32 UsbVersion => 2;
        /// <summary>
        /// Liefert eine Liste mit den verwendeten seriellen Schnittstellen der aktiven USB Komponenten zurück.
        /// </summary>
        public static ReadOnlyCollection<string> UsedCommPorts => new ReadOnlyCollection<string>(usedCommPorts);
        /// <summary>
        /// Legt die Art und Weise fest, auf welche Kommunikationsmethode das Device anzusprechen ist.
        /// </summary>
        public Connection Connection
        {
            // The node's type once a node is set, else the one set here.
            get => node != null ? node.ConnectionType : connection;
            set => SetConnection(value);
        }
        /// <summary>
        /// Legt die serielle Schnittstelle für die Kommunikation mit dem Device fest.
        /// </summary>
        [Description("Serielle Schnittstelle")]
        [Category("Definition")]
        public String CommPort
        {
            get => commPort;
            set => SetCommPort(value);
        }
        /// <summary>
        /// Legt die gewünschte PID des USB-Geräts fest.
        /// </summary>
        [Description("Legt die gewünschte PID des USB-Geräts fest.")]
        [Category("Definition")]
        public Pids Pid
        {
            get => pid;
            set => SetPid(value);
        }
        /// <summary>
        /// Legt fest, ob Device überwacht und DeviceChanged-Events ausgelöst werden sollen oder nicht.
        /// </summary>
        [Description("Legt fest, ob Device überwacht und DeviceChanged-Events ausgelöst werden sollen oder nicht.")]
        [DefaultValue(false)]
        [Category("Definition")]
        public Boolean EnableDeviceChangedEvents { get => notifier != null; set => SetEnableDeviceChangedEvents(value); }
        protected Boolean DtrEnable { get; set; }
        protected Boolean RtsEnable { get; set; }
        /// <summary>
        /// Wird ausgelöst, wenn ein Gerät angeschlossen oder entfernt wurde.
        /// </summary>
        [Description("Tritt auf, wenn ein neues Gerät angeschlossen oder abgezogen wurde.")]
        [Category("Änderungen")]
        public event System.EventHandler DeviceChanged;

        /// <summary>
        /// Erstellt ein neues USB-Objekt.
        /// </summary>
        protected UsbSerial() : this(null) { }
        /// <summary>
        /// Erstellt ein neues USB-Objekt.
        /// </summary>
        /// <param name="container">Objekt, welches den Container zum USB-Objekt enthält.</param>
        protected UsbSerial(IContainer container)
        {
            if (container != null)
                container.Add(this);
            notifier = null;
            connection = Connection.Lan;
            this.BaudRate = 38400;
            // A placeholder name that matches no known port, so it maps to LAN like the connection
            // set above.
            commPort = "COMx";
            pid = Pids.None;
        }
        protected Boolean FullDuplex
        {
            get => fullDuplex;
            set => fullDuplex = value;
        }
        protected virtual Int32 TxdDelay
        {
            get => txdDelay;
            set => txdDelay = value;
        }
        public void TakePortFrom(UsbSerial toBeClosed)
        {
            // The settings are copied before the other instance is closed, so the port is already
            // recorded here when it is released there.
            connection = toBeClosed.Connection;
            commPort = toBeClosed.commPort;
            devicePath = toBeClosed.devicePath;
            this.pid = toBeClosed.pid;
            // This only closes the other instance; it does not open this one.
            toBeClosed.Close();
        }
        /// <summary>
        /// The base class opens nothing and only reports the current state; derived classes are
        /// expected to do the opening.
        /// </summary>
        public virtual Boolean Open()
        {
            return IsOpen;
        }

        public virtual void Close()
        {
            // Closing is skipped while the parent is still connecting, so a Close issued during
            // connection setup has no effect.
            if (!IsConnecting)
            {
                DeviceManager.Instance.InvokeEvent(DeviceManager.Event.CloseDevice, node);
            }
        }
        private void SetCommPort(String value)
        {
            // Validate arguments
            if (commPort != value)
            {
                // Port, connection and PID can only change while the device is closed; an open
                // device makes any differing value throw.
                if (IsOpen)
                    throw new IOException(Properties.Resources.DeviceAlreadyOpened);
                commPort = value;
                // The port name decides the connection type: "COM0" and "USB" mean USB,
                // "BLUETOOTH" means Bluetooth, and any other name, including "COMx" or a null
                // value, falls back to LAN.
                switch (commPort)
                {
                    case "COM0":
                    case "USB":
                        connection = Connection.Usb;
                        break;
                    case "BLUETOOTH":
                        connection = Connection.Bluetooth;
                        break;
                    default:
                        connection = Connection.Lan;
                        break;
                }
            }
        }
        private void SetConnection(Connection value)
        {
            // Validate arguments
            if (connection != value)
            {
                if (IsOpen)
                    throw new IOException(Properties.Resources.DeviceAlreadyOpened);
                connection = value;
                switch (value)
                {
                    case Connection.Usb:
                        commPort = "USB";
                        break;
                    case Connection.Bluetooth:
                        commPort = "BLUETOOTH";
                        break;
                    case Connection.Lan:
                        commPort = "LAN";
                        break;
                }
            }
        }
        private void SetPid(Pids value)
        {
            // validate arguments
            if (pid != value)
            {
                if (IsOpen)
                    throw new IOException(Properties.Resources.DeviceAlreadyOpened);
                pid = value;
            }
        }
        /// <summary>
        /// Sendet einen Datenblock der aktiven Länge zum USB-Gerät.
        /// </summary>
        /// <param name="buffer">Array mit max. 64 sendbaren Bytes.</param>
        public void Write(Byte[] buffer)
        {
            Write(buffer, 0, buffer.Length);
        }
        /// <summary>
        /// Sendet einen Datenblock der angegebenen Länge zum USB-Gerät.
        /// </summary>
        /// <param name="buffer">Array mit max. 64 sendbaren Bytes.</param>
        /// <param name="length">Länge des zu sendenden Datenblocks.</param>
        public void Write(Byte[] buffer, Int32 length)
        {
            Write(buffer, 0, length);
        }
        /// <summary>
        /// Sendet einen Datenblock der angegebenen Länge zum USB-Gerät.
        /// </summary>
        /// <param name="buffer">Array mit max. 64 sendbaren Bytes.</param>
        /// <param name="length">Länge des zu sendenden Datenblocks.</param>
        protected virtual void Write(Byte[] buffer, Int32 offset, Int32 length)
        {
            // Writing to a closed device is silently dropped rather than raising an error; callers
            // cannot tell from this method whether data went out.
            if (IsOpen)
            {
                // Byte-by-byte pacing only applies when a delay is set and more than one byte is
                // sent; each single-byte recursive call then falls into the direct branch below,
                // so the pause never nests.
                if (TxdDelay > 0 && length > 1)
                {
                    for (Int32 i = 0; i < length; ++i)
                    {
                        // The pause goes between bytes, never before the first, so n bytes cost (n
                        // - 1) * TxdDelay milliseconds, e.g. 5 bytes at 10 ms wait 40 ms in total.
                        if (i > 0)
                            Thread.Sleep(TxdDelay);
                        Write(buffer, offset + i, 1);
                    }
                }
                else
                {
                    // The stream is flushed before each direct write, so earlier buffered data
                    // goes out ahead of this block.
                    node.Stream.Flush();
                    node.Stream.Write(buffer, offset, length);
                }
            }
        }
        public virtual Int32 Read(Byte[] buffer, Int32 offset, Int32 maxLength)
        {
            // A closed device reads as zero bytes, which callers cannot tell apart from a read
            // that returned nothing.
            if (IsOpen)
                return node.Stream.Read(buffer, offset, maxLength);
            return 0;
        }
        private void SetEnableDeviceChangedEvents(Boolean value)
        {
        }
        private void notifier_DeviceChanged(Object sender, DeviceChangedEventArgs e)
        {
        }
        protected internal void OnDeviceChanged()
        {
            // Subscribers are notified only while a notifier exists; without one the event is
            // never raised.
            if (notifier != null)
            {
                // Copying the handler first keeps a subscriber removed on another thread from
                // leaving a null delegate between check and call.
                EventHandler handler = DeviceChanged;
                if (handler != null)
                    handler(this, EventArgs.Empty);
            }
        }
    }
}
