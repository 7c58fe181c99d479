// Stand-in for Xamarin's Android.Net and Android.Net.Wifi: connectivity and DHCP settings that point
// at this machine (loopback), set by the host.
namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly string text;

        Uri(string text) { this.text = text; }

        public static Uri Parse(string uriString) { return new Uri(uriString); }

        public override string ToString() { return text; }
    }

    public enum ConnectivityType { Mobile = 0, Wifi = 1 }

    public class NetworkInfo : Java.Lang.Object, Android.OS.IParcelable
    {
        public NetworkInfo(bool connected, ConnectivityType type = ConnectivityType.Wifi) { IsConnected = connected; Type = type; }

        public bool IsConnected { get; private set; }
        public ConnectivityType Type { get; private set; }
    }

    public sealed class ConnectivityManager : Java.Lang.Object
    {
        internal static readonly ConnectivityManager Instance = new ConnectivityManager();

        /// <summary>Stand-in only: whether WiFi is connected, else mobile data is; the host sets it.</summary>
        public static bool WifiConnected { get; set; } = true;

        public NetworkInfo ActiveNetworkInfo { get { return new NetworkInfo(true, WifiConnected ? ConnectivityType.Wifi : ConnectivityType.Mobile); } }
    }

    public class DhcpInfo : Java.Lang.Object
    {
        /// <summary>127.0.0.1 in Android's byte order (first octet lowest).</summary>
        public int IpAddress = 0x0100007F;
        public int Netmask = 0x000000FF;
    }
}

namespace Android.Net.Wifi
{
    public sealed class WifiManager : Java.Lang.Object
    {
        internal static readonly WifiManager Instance = new WifiManager();

        public DhcpInfo DhcpInfo { get { return new DhcpInfo(); } }

        public WifiLock CreateWifiLock(string tag) { return new WifiLock(); }

        public class WifiLock : Java.Lang.Object
        {
            public void Acquire() { }
            public void Release() { }
        }
    }
}
