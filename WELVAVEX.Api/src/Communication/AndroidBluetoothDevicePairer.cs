/*
 * Answers Bluetooth pairing requests for one device address without user input. The constructor
 * looks up hidden BluetoothDevice methods by reflection once. OnReceive reacts to a
 * PAIRING_REQUEST broadcast for the matching address by queuing a pool work item. That item waits
 * briefly, sets a fixed PIN, then confirms pairing and cancels the user prompt. The caller must
 * register the receiver for that action before connecting and unregister it afterwards.
 */
using System;
using Android.Bluetooth;
using Android.Content;
using Java.Lang.Reflect;
using Java.Lang;
using Java.Security.Cert;
using Java.IO;
using Java.Util;
using Java.Util.Regex;
using Math = System.Math;
using System.Threading;


namespace WELVAVEX.Api.Communication
{

    public class AndroidBluetoothDevicePairer : BroadcastReceiver
    {
        private string address;
        private Method java_mConvertPinToBytes;
        private Method java_mSetPin;
        private Method java_mSetPairingConfirmation;
        private Method java_mCancelPairingUserInput;

        public AndroidBluetoothDevicePairer (string address)
        {
            this.address = address;

            // The two PIN methods are required; if either lookup fails, GetMethod throws and the
            // pairer cannot be constructed.
            Class c = Class.ForName("android.bluetooth.BluetoothDevice");
            this.java_mConvertPinToBytes = c.GetMethod("convertPinToBytes",
                new Java.Lang.Class[]{ Class.ForName("java.lang.String") });
            this.java_mSetPin = c.GetMethod("setPin", new Java.Lang.Class[]{ Class.ForName("[B") });
            
            // API level >= 19
            try
            {
                this.java_mSetPairingConfirmation = c.GetMethod("setPairingConfirmation",
                    new Java.Lang.Class[]{ Java.Lang.Boolean.Type });

                this.java_mCancelPairingUserInput = c.GetMethod("cancelPairingUserInput",
                    new Java.Lang.Class[]{ });
            } catch {}
        }

        public override void OnReceive(Context context, Intent intent)
        {
            if (intent.Action == "android.bluetooth.device.action.PAIRING_REQUEST")
            {
                var device = (BluetoothDevice) intent.GetParcelableExtra(
                    BluetoothDevice.ExtraDevice);

                // Requests for other addresses are ignored, so a registered pairer only ever
                // serves the device being opened.
                if (device.Address == address)
                {
                    // delayed entry of PIN from new thread
                    WaitCallback c = delegate(object param) {
                        
                        // Running on the thread pool lets OnReceive return at once; the PIN is set
                        // only after this pause.
                        System.Threading.Thread.Sleep(200);

                        // convertPinToBytes turns the PIN string into the byte array that setPin
                        // takes, matching the "[B" parameter type looked up in the constructor.
                        var pin = (byte[])java_mConvertPinToBytes.Invoke(device, new Java.Lang.Object[]{ "3111" });
                        java_mSetPin.Invoke(device, new Java.Lang.Object[]{ pin });

                        try
                        {
                            // API level >= 19
                            java_mSetPairingConfirmation.Invoke(device, new Java.Lang.Object[]{ true });
                            java_mCancelPairingUserInput.Invoke(device, new Java.Lang.Object[]{ });
                        } catch {}
                    };
                    ThreadPool.QueueUserWorkItem(c);
                }
            }
        }
    }

}
