/*
 * Android broadcast receiver that turns both Wi-Fi connection changes and Wi-Fi access-point state
 * changes into one boolean, pushed to NetworkIO.FireWifiConnectionChanged. Actions other than
 * these two are ignored.
 */
using System;
using Android.Content;
using Android.Net;

namespace WELVAVEX.Api.Communication
{
    /// <summary>
    /// Diese Klasse dient zur Überwachung von Wifi-Events
    /// </summary>
	public class NetworkEvent : BroadcastReceiver
	{
		public override void OnReceive (Context context, Intent intent)
		{
            switch (intent.Action)
            {
                case "android.net.wifi.STATE_CHANGE":
                    var networkInfo = (NetworkInfo)intent.GetParcelableExtra("networkInfo"); 
                    var connected = networkInfo.IsConnected;
                    if (connected)
                        NetworkIO.FireWifiConnectionChanged(true);
                    else
                        NetworkIO.FireWifiConnectionChanged(false);
                    break;
                case "android.net.wifi.WIFI_AP_STATE_CHANGED":
                    // The raw wifi_state extra is shifted down by 10 before mapping onto
                    // WIFI_AP_STATE, so 13 becomes 3, ENABLED. A missing extra defaults to 0 and
                    // yields -10, which falls to the default branch.
                    var wifi_ap_state = (WIFI_AP_STATE)(intent.GetIntExtra("wifi_state", 0)-10);
                    switch (wifi_ap_state)
                    {
                        // Only ENABLED reports true; ENABLING, DISABLING and FAILED all report
                        // false.
                        case WIFI_AP_STATE.WIFI_AP_STATE_ENABLED:
                            NetworkIO.FireWifiConnectionChanged(true);
                            break;
                        default:
                            NetworkIO.FireWifiConnectionChanged(false);
                            break;
                    }
                    break;
                default:
                    break;
            }
		}

        /// <summary>
        /// Access Point States
        /// </summary>
        public enum WIFI_AP_STATE
        {
            WIFI_AP_STATE_DISABLING = 0,
            WIFI_AP_STATE_DISABLED = 1,
            WIFI_AP_STATE_ENABLING = 2,
            WIFI_AP_STATE_ENABLED = 3,
            WIFI_AP_STATE_FAILED = 4
        }
	}
}
