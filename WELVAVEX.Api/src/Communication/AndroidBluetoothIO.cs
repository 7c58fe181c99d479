/*
 * Provides the Bluetooth transport on top of the default adapter. Discovery works through a finder
 * receiver registered on the app context. OpenDevice registers an AndroidBluetoothDevicePairer for
 * the target address, cancels discovery and connects an insecure RFCOMM socket created by
 * reflection. It unregisters the pairer on every exit and wraps the socket in an
 * AndroidBluetoothStream. CloseDevice closes the socket and, unless the stream opts out, removes
 * the bond again. The isConnecting flag keeps two opens from running at once.
 */
using System;
using System.Linq;

using Android.Content;
using Android.Bluetooth;
using Java.IO;
using Java.Lang.Reflect;
using Java.Lang;
using Java.Util;

using WELVAVEX.Api;

namespace WELVAVEX.Api.Communication
{
    public class AndroidBluetoothIO: AbstractIO
    {

        public override Connection Connection
        {
            get { return Connection.Bluetooth; }
        }

        public Context AppContext { get; set; }
        bool isConnecting = false;

        public override bool IsConnecting { get { return isConnecting; } }

        public static AndroidBluetoothIO GetInstance
        {
            get
            {
                // Takes the first Bluetooth sub-IO node of the device tree; if its Desc is not an
                // AndroidBluetoothIO, the caught cast yields null instead of an exception.
                var obj = DeviceManager.Instance.Tree.Iter().FirstOrDefault(x => 
                    x.IsSubIO && (Connection.Bluetooth == x.ConnectionType));
                try
                {
                    if (obj != null)
                        return (AndroidBluetoothIO) obj.Desc;
                    else
                        return null;
                }
                catch (InvalidCastException)
                {
                    return null;
                }
            }
        }


        #region bluetooth methods
        public bool State
        {
            get { return IsBluetoothActivated; }
            set { SetBtState(value); }
        }

        public void SetBtState(bool state)
        {
            // Acts only when the request flips the adapter between fully On and fully Off; in any
            // intermediate state nothing happens.
            if (state && BluetoothState == Android.Bluetooth.State.Off || !state && BluetoothState == Android.Bluetooth.State.On)
            {
                if (state)
                {
                    ActivateBluetooth();
                }
                else
                {
                    // Restarting the search replaces the finder receiver and starts a fresh
                    // discovery after the adapter is switched off.
                    DeactivateBluetooth();
                    StopDeviceSearch();
                    StartDeviceSearch();
                }
            }
        }

        public bool IsBluetoothSupported
        {
            get { return btAdapter != null; }
        }

        public bool IsBluetoothActivated
        {
            get { return IsBluetoothSupported && btAdapter.State == Android.Bluetooth.State.On; }
        }

        public State BluetoothState
        {
            // Reports Off when there is no adapter, so callers need no separate support check.
            get { return IsBluetoothSupported ? btAdapter.State : Android.Bluetooth.State.Off; }
        }


        #region device detection
        /// <summary>
        /// Each call creates a new finder and stores it in the field that StopDeviceSearch
        /// unregisters, so starts and stops must be paired.
        /// </summary>
        public override void StartDeviceSearch()
        {
            var filter = new IntentFilter();
            this.finder = new AndroidBluetoothFinder(this);

            filter.AddAction(BluetoothDevice.ActionFound);
            filter.AddAction(BluetoothDevice.ActionNameChanged);
            filter.AddAction(BluetoothAdapter.ActionDiscoveryFinished);
            filter.AddAction(BluetoothAdapter.ActionStateChanged);
            
            AppContext.RegisterReceiver(finder, filter);
            btAdapter.StartDiscovery();
        }

        public override void StopDeviceSearch()
        {
            btAdapter.CancelDiscovery();
            // The null check and reset make a repeated stop harmless.
            if (finder != null)
            {
                AppContext.UnregisterReceiver(finder);
                finder = null;
            }
        }

        public event EventHandler<State> btStateChanged;
        public void InvokeBTStateChanged(State state)
        {
            var handler = btStateChanged;
            if (handler != null)
                handler(this, state);
        }
        #endregion

        public override DeviceStream OpenDevice(DeviceNode node)
        {
            // While another open is in progress, this returns null instead of waiting.
            if (!IsConnecting)
            {
                isConnecting = true;

                // Every early exit clears isConnecting first; otherwise all later opens would
                // return null.
                if (btAdapter == null)
                {
                    isConnecting = false;
                    throw new CommunicationException(CommunicationError.BLUETOOTH_NOT_SUPPORTED);
                }
                if (btAdapter.State != Android.Bluetooth.State.On)
                {
                    isConnecting = false;
                    throw new CommunicationException(CommunicationError.BLUETOOTH_DISABLED);
                }

                var device = (BluetoothDevice) node.Desc;
                BluetoothSocket btSocket = null;

                AndroidBluetoothDevicePairer pairingReceiver = null;
                // Without an app context, no pairer is registered, so a device that asks for a PIN
                // gets no automatic answer.
                if (AppContext != null)
                {
                    pairingReceiver = new AndroidBluetoothDevicePairer(device.Address);
                    var filter = new IntentFilter("android.bluetooth.device.action.PAIRING_REQUEST");
                    AppContext.RegisterReceiver(pairingReceiver, filter);
                }

                // stop search so we can connect
                btAdapter.CancelDiscovery();
                
                // opens a RFCOMM channel on channel 1
                btSocket = (BluetoothSocket) createInsecureRfcommSocket.Invoke(device, 1);

                if (btSocket != null)
                {
                    try
                    {
                        btSocket.Connect();
                    }
                    catch (IOException)
                    {
                        _CloseDevice(btSocket);
                        if (AppContext != null)
                            AppContext.UnregisterReceiver(pairingReceiver);
                        isConnecting = false;
                        throw new CommunicationException(CommunicationError.CANNOT_OPEN);
                    }
                    catch (System.Exception)
                    {
                        _CloseDevice(btSocket);
                        if (AppContext != null)
                            AppContext.UnregisterReceiver(pairingReceiver);
                        isConnecting = false;
                        throw new CommunicationException(CommunicationError.CANNOT_OPEN);
                    }
                }

                // After a successful connect, pairing is over, so the pairer is no longer needed.
                if (AppContext != null)
                {
                    AppContext.UnregisterReceiver(pairingReceiver);
                }

                isConnecting = false;

                // The stream id is the MAC address read as hex, so "00:11:22:33:44:55" becomes
                // 0x001122334455.
                return new AndroidBluetoothStream(
                    Convert.ToInt64(device.Address.Replace(":","")
                        ,16), // this is not optimal - if the order of bytes is flipped one could smarten this up
                    device,
                    btSocket
                    );
            }
            return null;
        }

        /// <summary>
        /// Close failures are swallowed so that cleanup paths never throw.
        /// </summary>
        public void _CloseDevice(BluetoothSocket btSocket)
        {
            try
            {
                btSocket.Close();
            }
            catch (IOException)
            {
                
            }
            catch (System.Exception)
            {
                
            }
        }

        public override void CloseDevice(DeviceNode node)
        {
            if (node.Stream == null)
                return;

            var stream = (AndroidBluetoothStream)node.Stream;

            if (stream.btSocket != null)
            {
                _CloseDevice(stream.btSocket);
            }
            // removeBond is called by reflection, and its failures are ignored; it runs only if
            // the stream is open and NoUnbonding is false.
            if (stream.btDevice != null && !stream.NoUnbonding && stream.IsOpen)
            {
                try
                {
                    Class.ForName("android.bluetooth.BluetoothDevice")
                        .GetMethod("removeBond", new Java.Lang.Class[]{}).Invoke(stream.btDevice, new Java.Lang.Object[]{});
                }
                catch {}
            }
            // Clearing both references makes a second CloseDevice skip the socket and unbond
            // steps.
            stream.btDevice = null;
            stream.btSocket = null;
        }
        

        public BluetoothAdapter btAdapter;
        AndroidBluetoothFinder finder;
        Method createInsecureRfcommSocket;

        /// <summary>
        /// Enable only starts the switch; IsBluetoothActivated turns true later, once the adapter
        /// reports On.
        /// </summary>
        public void ActivateBluetooth()
        {
            if (this.IsBluetoothSupported && !this.IsBluetoothActivated)
            {
                btAdapter.Enable();
            }
        }

        public void DeactivateBluetooth()
        {
            if (this.IsBluetoothSupported && IsBluetoothActivated)
            {
                btAdapter.Disable();
            }
        }
            
        /// <summary>
        /// The constructor throws when the device has no adapter, so btAdapter is non-null in every
        /// instance; the reflected socket factory takes the RFCOMM channel as an int.
        /// </summary>
        public AndroidBluetoothIO (Context AppContext) : base()
        {
            this.AppContext = AppContext;
            this.btAdapter = BluetoothAdapter.DefaultAdapter;
            if (btAdapter == null)
            {
                throw new CommunicationException(CommunicationError.BLUETOOTH_NOT_SUPPORTED);
            }

            Class c = Class.ForName("android.bluetooth.BluetoothDevice");
            createInsecureRfcommSocket = c.GetMethod("createInsecureRfcommSocket", 
                new Java.Lang.Class[]{ Java.Lang.Integer.Type });
        }
        #endregion
    }
}
