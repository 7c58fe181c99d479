using System;
using System.ComponentModel;
using System.IO;
using WELVAVEX.Api.Communication;
using System.Net.Sockets;
using Android.Net;
using Android.Net.Wifi;
using Android.App;
using Android.Content;

namespace WELVAVEX.Api.Communication
{
    /// <summary>
    /// Klasse die von IO erbt um IO-Operationen mit Geräten durchzuführen, die über Ethernet an einem Ethernetswitch angeschlossen sind.
    /// </summary>
    public class NetworkIO : WELVAVEX.Api.Communication.AbstractIO
    {
        public static bool IsWifiAvaible(Context AppContext)
        {
            ConnectivityManager connManager = (ConnectivityManager)AppContext.GetSystemService(Context.ConnectivityService);
            NetworkInfo wifi = connManager.ActiveNetworkInfo;
            return wifi != null && wifi.IsConnected && wifi.Type == ConnectivityType.Wifi;
        }

        private bool sharing;

        /// <summary>
        /// Liefert den Verbindungstyp zurück
        /// </summary>
        public override Connection Connection { get { return Connection.Lan; } }

        /// <summary>
        /// Liefert true, falls gerade versucht wird, mit einem Gerät zu verbinden wird, ansonsten false.
        /// </summary>
        public override bool IsConnecting { get { return false; } }

        /// <summary>
        /// Mit dieser Funktion aktivieren bzw. deaktivieren Sie den Server 
        /// und somit den Datenaustausch mit den verbundenen Netzwerkgeräten
        /// </summary>
        public bool Sharing 
        {
            set
            {
                if (this.sharing != value)
                {
                    this.sharing = this.discover.Sharing = this.tcp.Sharing = value;
                }
            }
        }


        // ******************************************
        // *  ConnectionChanged event handler stuff *
        // ******************************************
        private static EventHandler<bool> wifiConnectionChangedHandlers;
        private static event EventHandler<bool> wifiConnectionChanged
        {
            add
            {
                EventHandler<bool> prev_val;
                EventHandler<bool> cur_val = wifiConnectionChangedHandlers;
                do
                {
                    prev_val = cur_val;
                    EventHandler<bool> input_val = prev_val + value;
                    cur_val = System.Threading.Interlocked.CompareExchange<EventHandler<bool>>(ref wifiConnectionChangedHandlers, input_val, prev_val);
                }
                while (cur_val != prev_val);
            }
            remove
            {
                EventHandler<bool> prev_val;
                EventHandler<bool> cur_val = wifiConnectionChangedHandlers;
                do
                {
                    prev_val = cur_val;
                    EventHandler<bool> input_val = prev_val - value;
                    cur_val = System.Threading.Interlocked.CompareExchange<EventHandler<bool>>(ref wifiConnectionChangedHandlers, input_val, prev_val);
                }
                while (cur_val != prev_val);
            }
        }
        /// <summary>
        /// Occurs after the connection state has been changed.
        /// </summary>
        public static event EventHandler<bool> WifiConnectionChanged
        {
            add { wifiConnectionChanged += value; }
            remove { wifiConnectionChanged -= value; }
        }
        /// <summary>
        /// Triggers the ConnectionChanged event.
        /// </summary>
        public static void FireWifiConnectionChanged(bool state)
        {
            EventHandler<bool> evt = wifiConnectionChangedHandlers;
            if (evt != null)
            {
                evt(null, state);
            }
        }


        /// <summary>
        /// Liefert die Instanz der NetworkIO Klasse zurück
        /// </summary>
        public static NetworkIO GetInstance
        {
            get
            {
                return (NetworkIO)DeviceManager.Instance.FirstSubIO(Connection.Lan);
            }
        }

        /// <summary>
        /// Liefert true, wenn ein Client an den Server gebunden ist, ansonsten false
        /// </summary>
        public bool HasClient { get { return this.tcp.HasClient; } }

        public TcpClient Client { get { return this.tcp.Client; } }

        public void OnConnectionClosed(RunWorkerCompletedEventHandler cb) { this.tcp.worker.RunWorkerCompleted += cb; }


        /// <summary>
        /// Wird aufgerufen, wenn der Connection-Context geschlossen wird.
        /// </summary>
        public event RunWorkerCompletedEventHandler ConnectionClosed { add { this.tcp.worker.RunWorkerCompleted += value; }
                                                                         remove { this.tcp.worker.RunWorkerCompleted -= value; }
        }

        /// <summary>
        /// Wird aufgerufen, wenn ein Gerät, das von einer Subklasse erschaffen wurde, geöffnet wird.
        /// </summary>
        /// <param name="o"> Ereignis-Sender (= IO) </param>
        /// <param name="node"> Gerät </param>
        public void OnDeviceOpened(Object o, DeviceNode node) { this.tcp.Stream = node.Stream; }

        /// <summary>
        /// Wird aufgerufen, wenn ein Gerät, das von einer Subklasse erschaffen wurde, geschlossen wird.
        /// </summary>
        /// <param name="o"> Ereignis-Sender (= IO) </param>
        /// <param name="node"> Gerät </param>
        public void OnDeviceClosed(Object o, DeviceNode node) { }


        /// <summary>
        /// Startet die Suche nach unter Ethernet verbundenen Geräten.
        /// </summary>
        public override void StartDeviceSearch()
        {
            this.discover.StartDeviceSearch();
        }
        /// <summary>
        /// Beendet die Suche nach unter Ethernet verbundenen Geräten.
        /// </summary>
        public override void StopDeviceSearch()
        {
            this.discover.StopDeviceSearch();
        }

        /// <summary>
        /// Öffnet einen Stream mit einem existierenden Gerät
        /// </summary>
        /// <param name="node">Gerät</param>
        /// <returns>Der erschaffene Netzwerk-Stream</returns>
        public override DeviceStream OpenDevice(DeviceNode node)
        {
            return this.tcp.OpenDevice(node);
        }

        /// <summary>
        /// Schließt den Stream mit einem existierenden Gerät
        /// </summary>
        /// <param name="node">Gerät</param>
        public override void CloseDevice(DeviceNode node)
        {
            if (node.IsSubIO && node.ConnectionType == Connection.Lan)
            {
                this.tcp.Close();
                this.discover.Close();
                this.wifiLock.Release();
            }

            this.tcp.CloseDevice(node);
        }

        /// <summary>
        /// Legt das Interface an.
        /// </summary>
        public NetworkIO(Activity AppContext)
        {
            WifiManager wifiManager = (WifiManager)AppContext.GetSystemService(Context.WifiService);
            wifiLock = wifiManager.CreateWifiLock("myLock");
            wifiLock.Acquire();

            this.tcp = new NetworkStreamIO();

            this.discover = new CASSYDiscover(AppContext, this);

            DeviceManager.Instance.DeviceOpened += this.OnDeviceOpened;
            DeviceManager.Instance.DeviceClosed += this.OnDeviceClosed;
        }

        NetworkStreamIO tcp;
        public CASSYDiscover discover;
        WifiManager.WifiLock wifiLock;
    }
}
