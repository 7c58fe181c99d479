/*
 * Finds CASSY devices on the local Wi-Fi network over UDP and announces locally attached ones. The
 * constructor works out the subnet broadcast address from the Wi-Fi DHCP info. It then binds a
 * listening socket on all addresses and a sending socket connected to that broadcast address, and
 * starts an asynchronous receive loop at once. While StartDeviceSearch has switched searching on,
 * each packet of the form CASSY=type,version[,name] from another host becomes a network
 * DeviceNode, queued to DeviceManager as an AddDevice event. SendDeviceEvent broadcasts the same
 * format for a non-network node, and Close shuts both sockets.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Android.App;
using Android.Net.Wifi;
using Android.Content;
using Android.Net;

namespace WELVAVEX.Api.Communication
{
    public class CASSYDiscover
    {
        private NetworkIO networkio;
        /// <summary>
        /// Both sockets bind to this port, and it is also the destination of every broadcast.
        /// </summary>
        static int UDP_PORT = 9001;

        public bool Sharing { get; set; }
        public Activity AppContext;

        /// <summary>
        /// Pairs a socket with its endpoint; for the listener, EndReceive overwrites e with each
        /// packet's sender.
        /// </summary>
        private class UdpState
        {
            public IPEndPoint e;
            public UdpClient c;
        }


        UdpState udpServer;
        UdpState udpClient;

        /// <summary>
        /// Gates packet handling: the receive loop runs from construction on, but packets are only
        /// parsed while this is true.
        /// </summary>
        bool searchDevice;

        Regex packetPattern;

        /// <summary>
        /// Resolves both the given name and this host's name through DNS, and is true when any
        /// resolved address is a loopback address or one of the host's own; empty input or any
        /// resolution error gives false.
        /// </summary>
        public static bool IsLocalhost(string hostNameOrAddress)
        {
            if (string.IsNullOrEmpty(hostNameOrAddress))
                return false;
            try
            {
                IPAddress[] hostIPs = Dns.GetHostAddresses(hostNameOrAddress);
                IPAddress[] localIPs = Dns.GetHostAddresses(Dns.GetHostName());

                return hostIPs.Any(hostIP => IPAddress.IsLoopback(hostIP) || localIPs.Contains(hostIP));
            }
            catch
            {
                return false;
            }
        }
        public static System.Net.IPAddress BroadcastAddress(DhcpInfo info)
        {

            int broadcast = (info.IpAddress & info.Netmask) | ~info.Netmask;
            byte[] quads = new byte[4];
            // Writes the integer's lowest byte to the first octet and its highest byte to the
            // last.
            for (int k = 0; k < 4; k++)
                quads[k] = (byte)((broadcast >> k * 8) & 0xFF);
            return new System.Net.IPAddress(quads);
        }
        public CASSYDiscover(Activity AppContext, NetworkIO netio)
        {
            this.AppContext = AppContext;
            networkio = netio;
            searchDevice = false;
            WifiManager wiman = (WifiManager)AppContext.GetSystemService(Context.WifiService);
            System.Net.IPAddress broad = BroadcastAddress(wiman.DhcpInfo);

            // Matches e.g. CASSY=5,2,Lab as type 5, version 2, name Lab; the comma before the name
            // is optional and the name may be empty.
            packetPattern = new Regex(@"CASSY=(?<CASSYType>\d+),(?<HardwareVersion>\d+),?(?<CASSYName>.*)");

            udpServer = new UdpState();
            udpClient = new UdpState();
            IPEndPoint server_e = new IPEndPoint(IPAddress.Any, UDP_PORT);
            IPEndPoint client_e = new IPEndPoint(broad, UDP_PORT);
            udpServer.e = server_e;
            udpServer.c = Bind(server_e);
            udpServer.c.EnableBroadcast = true;
            udpClient.e = client_e;
            udpClient.c = Bind(client_e);
            udpClient.c.EnableBroadcast = true;
            // Connecting fixes the broadcast endpoint as the default target, so SendDeviceEvent
            // can call BeginSend without an address.
            udpClient.c.Connect(client_e);

            // Starts the receive loop that OnDeviceEvent re-arms after each callback.
            udpServer.c.BeginReceive(new AsyncCallback(OnDeviceEvent), udpServer);
        }
        /// <summary>
        /// Both sockets use the same port, so each allows the address to be shared.
        /// </summary>
        private static UdpClient Bind(IPEndPoint e)
        {
            UdpClient c = new UdpClient();
            c.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            c.Client.Bind(e);
            return c;
        }
        public void OnUDPSended(IAsyncResult e)
        {
        }

        public void SendDeviceEvent(DeviceNode node)
        {
            // Network nodes are not announced; only nodes on another connection are broadcast, and
            // their name is not sent.
            if (node == null || (node != null && node.ConnectionType == Connection.Lan))
                return;
            byte[] sendBytes = Encoding.UTF8.GetBytes("CASSY=" + node.CASSYType + "," + node.HardwareVersion);
            try
            {
                // An exception from starting the send is ignored.
                udpClient.c.BeginSend(sendBytes, sendBytes.Length, new AsyncCallback(OnUDPSended), udpClient);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Maps a type to a display name; the three Micro types share one name, and any unlisted
        /// value gives Unsupported device.
        /// </summary>
        public static string EstimateCASSYName(CASSYTypes type)
        {
            switch (type)
            {
                case CASSYTypes.Mobile:
                    return "Mobile-CASSY";
                case CASSYTypes.Mobile2:
                    return "Mobile-CASSY 2";
                case CASSYTypes.MicroVoltage:
                case CASSYTypes.MicroCurrent:
                case CASSYTypes.MicroTemperature:
                    return "Micro-CASSY";
                case CASSYTypes.Pocket:
                    return "Pocket-CASSY";
                case CASSYTypes.Pocket2:
                    return "Pocket-CASSY 2";
                case CASSYTypes.Sensor:
                    return "Sensor-CASSY";
                case CASSYTypes.Sensor2:
                    return "Sensor-CASSY 2";
                case CASSYTypes.Power:
                    return "Power-CASSY";
            }
            return "Unsupported device";
        }


        public void OnDeviceEvent(IAsyncResult ar)
        {
            try
            {
                UdpState s = (UdpState)ar.AsyncState;
                if (searchDevice)
                {
                    byte[] recBytes = null;
                    // EndReceive fills s.e with the sender's address and port, which below become
                    // the device's Id and its Desc text.
                    recBytes = s.c.EndReceive(ar, ref s.e);
                    if (recBytes != null)
                    {

                        Match m = packetPattern.Match(Encoding.UTF8.GetString(recBytes));
                        // Drops packets with an unspecified sender address, packets from this host
                        // (its own broadcasts included) and packets that do not match the pattern.
                        if (s.e.Address.ToString() != "0.0.0.0" && !IsLocalhost(s.e.Address.ToString()) && m.Success)
                        {
                            // A type number too large for int throws, which the catch below
                            // swallows; receiving goes on.
                            string name = EstimateCASSYName((CASSYTypes)int.Parse(m.Groups["CASSYType"].Value));
                            // A name group of Lab turns Pocket-CASSY into Pocket-CASSY (Lab).
                            if (m.Groups["CASSYName"].Value != "")
                                name += " (" + m.Groups["CASSYName"].Value + ")";
                            DeviceNode ndevice = new DeviceNode(NodeType.CASSY, Connection.Lan, s.e.Address.ToString(), name, s.e.Address.ToString() + ":" + s.e.Port.ToString());
                            // Queued, not applied: the tree only changes when
                            // DeviceManager.DispatchEvent runs, and a device whose address is
                            // already an Id in the tree is skipped there.
                            DeviceManager.Instance.InvokeEvent(DeviceManager.Event.AddDevice, ndevice);
                        }
                    }
                }
            }
            catch { }
            try
            {
                // Re-arms receiving, also after a packet or a receive that failed.
                UdpState s = (UdpState)ar.AsyncState;
                s.c.BeginReceive(new AsyncCallback(OnDeviceEvent), s);
            }
            catch { }
        }

        /// <summary>
        /// Only sets the flag; no request is broadcast, so devices are found only from packets that
        /// arrive while it is set.
        /// </summary>
        public void StartDeviceSearch()
        {
            searchDevice = true;
        }

        public void StopDeviceSearch()
        {
            searchDevice = false;
        }

        public void Close()
        {
            udpServer.c.Close();
            udpClient.c.Close();
        }
    }
}
