/*
 * Hosts the multimeter screen. On creation it registers Bluetooth, USB and, when Wi-Fi is
 * available, network sub-IOs with the DeviceManager singleton, creates the ThreadedDevice and the
 * AnalogMeterView, and builds the layout. CreateContent rebuilds the view tree and rewires every
 * view handler on create, restart and configuration change, reusing the same meter and device
 * objects. Lifecycle methods suspend, resume or stop the device. Errors reported by the device
 * manager become alert dialogs on the UI thread. ExplanationOverlay is a transparent full-screen
 * hint that any touch dismisses.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android;
using Android.Bluetooth;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.App;
using Android.Webkit;
using Android.Widget;
using Android.OS;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Preferences;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace WELVAVEX.Multimeter
{
	using Api;
	using Api.Communication;
	using WELVAVEX.Multimeter.AnalogMeter;
	
	[Activity(Label = "Multimeter", MainLauncher = true, ConfigurationChanges = ConfigChanges.Keyboard | ConfigChanges.KeyboardHidden)]
	public partial class Main : Activity
	{
		/// <summary>
		/// Replaced by a new instance on each CreateContent.
		/// </summary>
		private AboutDialog AboutDialog;
		
		private ExplanationOverlay Overlay;
		
		private ServerEventBox EventBox;
		
		private NetworkEvent networkEvent;
		
		private IntentFilter intentFilter;
		
		/// <summary>
		/// Kept in a field so that OnDestroy can remove exactly this delegate.
		/// </summary>
		private EventHandler<bool> wifiConnectionChanged;
		
		public AnalogMeterView AnalogMeter { get; private set; }
		
		public ThreadedDevice Device { get; set; }
		
		public ProgressDialog ConnectDialog { get; private set; }
		
		protected override void OnCreate(Bundle bundle)
		{
			this.RequestWindowFeature(WindowFeatures.NoTitle);
			
			base.OnCreate(bundle);
			
			LeftMenu.Instance.AppContext = this;
			
			DeviceManager.Instance.AddSubIO(new AndroidBluetoothIO(this));
			DeviceManager.Instance.AddSubIO(new AndroidUsbIO(this));
			DeviceManager.Instance.DeviceError += ErrorHandle;
			
			// When the network connection closes and no client is left, an active share is
			// reported as ended and switched off, and the device reconnects. This work is
			// marshalled to the UI thread because it shows dialogs and changes views.
			RunWorkerCompletedEventHandler OnConnectionClosed = (sender, e) =>
			{
				RunOnUiThread(() =>
				{
					if (!NetworkIO.GetInstance.HasClient)
					{
						if (Device.Sharing)
						{
							ThrowError(GetString(Resource.String.tcp_connectionClosed));
							Sharing = false;
						}
						
						Device.ReConnect();
					}
				});
			};
			
			if (NetworkIO.IsWifiAvaible(this))
			{
				NetworkIO networkIO = new NetworkIO(this);
				DeviceManager.Instance.AddSubIO(networkIO);
				
				networkIO.ConnectionClosed += OnConnectionClosed;
			}
			
			// The sub-IOs are only queued; they must be in the tree before it is read below.
			DeviceManager.Instance.DispatchEvent();
			
			intentFilter = new IntentFilter();
			intentFilter.AddAction("android.net.wifi.STATE_CHANGE");
			intentFilter.AddAction("android.net.wifi.WIFI_AP_STATE_CHANGED");
			networkEvent = new NetworkEvent();
			RegisterReceiver(networkEvent, intentFilter);
			
			// Registered through a static event until this activity is destroyed. A NetworkIO is
			// only added when none exists, and only removed when one exists, so repeated broadcasts
			// of the same state do nothing.
			wifiConnectionChanged = (sender, state) =>
			{
				if (state && NetworkIO.GetInstance == null)
				{
					NetworkIO networkIO = new NetworkIO(this);
					DeviceManager.Instance.AddSubIO(networkIO);
					
					networkIO.ConnectionClosed += OnConnectionClosed;
				}
				else if (!state && NetworkIO.GetInstance != null)
				{
					// A device connected over LAN is stopped before its IO is removed. Devices on
					// other connections keep running.
					if (Device.CurrentCASSY != null && Device.CurrentCASSY.node.ConnectionType == Connection.Lan)
					{
						Device.Stop();
					}
					
					// Unsubscribing first leaves the removed NetworkIO with no reference to this
					// activity's handler.
					NetworkIO.GetInstance.ConnectionClosed -= OnConnectionClosed;
					DeviceManager.Instance.RemoveSubIO(Connection.Lan);
				}
			};
			NetworkIO.WifiConnectionChanged += wifiConnectionChanged;
			
			EventBox   = new ServerEventBox(this);
			Device     = new ThreadedDevice(this);
			// This event can arrive off the UI thread. It swaps the play/pause icon and closes the
			// sidebar once a connected device starts running.
			Device.IsRunningChanged += (sender, e) =>
			{
				RunOnUiThread(() =>
				{
					View resume = FindViewById(Resource.Id.button_playPause);
					if (Device.IsRunning)
						resume.SetBackgroundResource(Resource.Drawable.button_pause);
					else
						resume.SetBackgroundResource(Resource.Drawable.button_play);
						
					SwipeContainer swipe = FindViewById<SwipeContainer>(Resource.Id.sidebar);
					if (Device.IsConnected && Device.IsRunning && swipe.IsShown)
					{
						swipe.SetOpened(opened: false, animated: true);
					}
				});
			};
			AnalogMeter = new AnalogMeterView(this, CASSYRangeUI.NoInput, 72);
			// Must be set before CreateContent below, because CreateContent begins by saving the
			// preferences.
			Preferences.Pref = this.GetSharedPreferences("de.ld-didactic.oscilloscope", FileCreationMode.Private);
			
			AndroidBluetoothIO AndroidBT = AndroidBluetoothIO.GetInstance;
			if (AndroidBT != null)
			{
				// The handler looks up the list when the event fires, so after a rebuild it finds
				// the list of the current layout.
				AndroidBT.btStateChanged += (sender, state) =>
				{
					ExpandableListView list = FindViewById<ExpandableListView>(Resource.Id.expandableListView);
					int index = (int)LeftMenu.Instance.GetGroupIdOf(Connection.Bluetooth);
					
					if (state == State.On && !list.IsGroupExpanded(index))
						list.ExpandGroup(index);
					else if (state == State.Off && list.IsGroupExpanded(index))
						list.CollapseGroup(index);
				};
			
			}
			CreateContent();
			
			ConnectDialog = new ProgressDialog(this);
			ConnectDialog.SetTitle(Resources.GetString(Resource.String.dialog_connect));
			ConnectDialog.SetMessage(Resources.GetString(Resource.String.please_wait));
			
			// Runs after CreateContent has attached LeftMenu as the list adapter.
			LeftMenu.Instance.StartSearch();
		}
		
		protected override void OnRestart()
		{
			base.OnRestart();
			
			// CreateContent calls SetContentView, so the handlers it adds belong to fresh views
			// and the old views are dropped along with their handlers.
			CreateContent();
		}
		
		public override void OnConfigurationChanged(Configuration newConfig)
		{
			base.OnConfigurationChanged(newConfig);
			
			CreateContent();
		}
		
		/// <summary>
		/// Setting the same value as the device's current state does nothing. Enabling sharing also
		/// saves the preferences.
		/// </summary>
		public bool Sharing
		{
			set
			{
				if (value == Device.Sharing)
				{
					return;
				}
				
				EventBox.Sharing = value;
				Device.Sharing   = value;
				
				if (value)
				{
					Preferences.Save(this);
				}
			}
		}
		
		private void CreateContent()
		{
			Preferences.Save(this);
			
			RelativeLayout graphView = FindViewById<RelativeLayout>(Resource.Id.main_graphView);
			if (graphView != null)
			{
				// The meter view is reused, so it must leave its old parent first; Android refuses
				// to add a view that already has a parent.
				graphView.RemoveView(AnalogMeter);
			}

			SetContentView(Resource.Layout.main);
			
			graphView = FindViewById<RelativeLayout>(Resource.Id.main_graphView);
			graphView.AddView(AnalogMeter);

			ExpandableListView listView = FindViewById<ExpandableListView>(Resource.Id.expandableListView);
			listView.SetAdapter(LeftMenu.Instance);
			
			// The click toggles the group by hand and passes LeftMenu the state from before the
			// click.
			listView.GroupClick += (sender, e) =>
			{
				bool expanded = listView.IsGroupExpanded(e.GroupPosition);
				
				if (expanded)
					listView.CollapseGroup(e.GroupPosition);
				else
					listView.ExpandGroup(e.GroupPosition);
				
				LeftMenu.Instance.OnGroupClick(e, expanded);
			};
			
			if(AndroidBluetoothIO.GetInstance.State)
			{
				listView.ExpandGroup((int)LeftMenu.Instance.GetGroupIdOf(Connection.Bluetooth));
			}
			
			listView.ExpandGroup((int)LeftMenu.Instance.GetGroupIdOf(Connection.Usb));
			listView.ExpandGroup((int)LeftMenu.Instance.GetGroupIdOf(Connection.Lan));
			
			// Announces the connected device again so that the new list shows it.
			if (Device.CurrentCASSY != null && Device.IsConnected)
			{
				DeviceManager.Instance.InvokeEvent(DeviceManager.Event.AddDevice, Device.CurrentCASSY.node);
			}
			
			AnalogMeter.LayoutParameters = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
			
			SwipeContainer swipe = FindViewById<SwipeContainer>(Resource.Id.sidebar);
			View swipeBar        = FindViewById(Resource.Id.sideContainer);
			swipeBar.Click += (sender, e) =>
			{
				swipe.AnimatedOpened = !swipe.AnimatedOpened;
			};
			
			View resume = FindViewById(Resource.Id.button_playPause);
			resume.Click += (sender, e) =>
			{
				if (!Device.IsConnected)
				{
					ThrowError(Resources.GetString(Resource.String.device_notConnected));
					return;
				}
				
				if (Device.IsRunning)
				{
					Device.Suspend();
				}
				else
				{
					Device.Resume();
				}
			};
			
			Switch zeroSwitch = FindViewById<Switch>(Resource.Id.resetOffset);
			// Acts as a momentary button. Switching it on queues a tare, and a background task
			// turns it off after 400 ms on the UI thread; the resulting unchecked event is
			// ignored.
			zeroSwitch.CheckedChange += delegate(object sender, Switch.CheckedChangeEventArgs e)
			{
				if (e.IsChecked)
				{
					Device.QueueTare();
					Task.Factory.StartNew(() =>
					{
						Thread.Sleep(400);
						
						RunOnUiThread(() =>
						{
							zeroSwitch.Checked = false;
						});
					});
				}
			};
			
			EventBox.UpdateUI();
			EventBox.UpdateInnertext();
			if (NetworkIO.IsWifiAvaible(this))
			{
				EventBox.Sharing = Device.Sharing;
			}
			
			View share = FindViewById(Resource.Id.button_share);
			share.Click += (sender, e) =>
			{
				if (!Device.IsConnected)
				{
					ThrowError(Resources.GetString(Resource.String.device_notConnected));
					return;
				}
				
				// Sharing can only be toggled for an open device connected over USB; any other
				// connection type shows an error.
				if (Device.CurrentCASSY != null && Device.CurrentCASSY.IsOpen)
				{
					if(Device.CurrentCASSY.node.ConnectionType != Connection.Usb)
					{
						ThrowError(GetString(Resource.String.tcp_cantSharedBySharing));
					}
					else
						Sharing = !Device.Sharing;
				}
			};
			
			Switch valueSwitcher = FindViewById<Switch>(Resource.Id.enableVoltageMeasurement);
			// Both values are set before the handler is attached, so setting them does not call
			// ModeChanged.
			valueSwitcher.Enabled = AnalogMeter.InputEnabled;
			valueSwitcher.Checked = AnalogMeter.Mode == Mode.Voltmeter;
			valueSwitcher.CheckedChange += (sender, e) =>
			{
				AnalogMeter.Mode = e.IsChecked ? Mode.Voltmeter : Mode.Amperemeter;
				Device.ModeChanged();
			};
			
			Switch measurementSwitcher = FindViewById<Switch>(Resource.Id.switchMeasurement);
			measurementSwitcher.Checked = AnalogMeter.Measurement == WELVAVEX.Api.IOs.Measurement.Mean;
			measurementSwitcher.CheckedChange += (sender, e) =>
			{
				AnalogMeter.Measurement = e.IsChecked ? WELVAVEX.Api.IOs.Measurement.Mean : WELVAVEX.Api.IOs.Measurement.AC;
			};
			
			NetworkIO networkIO = NetworkIO.GetInstance;
			// && binds tighter than ||, so the input is refreshed when there is no device, or when
			// a NetworkIO exists but has no client.
			if (Device.CurrentCASSY == null || networkIO != null && !networkIO.HasClient)
				Device.InputChanged();
			ImageView about = FindViewById<ImageView>(Resource.Id.about);
			about.Click += (sender, e) =>
			{
				AboutDialog.Show();
			};

			if (Device.IsRunning)
				resume.SetBackgroundResource(Resource.Drawable.button_pause);
			else
				resume.SetBackgroundResource(Resource.Drawable.button_play);
			
			// Only a connected device reapplies its UI state and reloads preferences before the
			// event box refreshes.
			if (Device.IsConnected)
			{
				Device.ApplyUI();
				
				Preferences.Load(this);
				EventBox.UpdateUI();
			}
			
			// The previous dialogs belong to the old content and are dismissed before new ones are
			// created. The overlay is recreated on every rebuild, and its constructor only shows it
			// on first start.
			if (AboutDialog != null && AboutDialog.IsShowing)
				AboutDialog.Dismiss();
			if (Overlay != null && Overlay.IsShowing)
				Overlay.Dismiss();
			
			AboutDialog  = new AboutDialog(this);
			Overlay      = new ExplanationOverlay(this);
		}

		/// <summary>
		/// Maps each communication error to a string resource on the UI thread and shows it. A
		/// closed server connection also stops the device.
		/// </summary>
		public void ErrorHandle(object sender, CommunicationException ex)
		{
			RunOnUiThread(() =>
			{
				int id = 0;
				switch (ex.Error)
				{
				case CommunicationError.TIMEOUT: 
					id = Resource.String.device_noDataReceived; 
					break;
					
				case CommunicationError.CANNOT_OPEN: 
					id = Resource.String.device_connectionError; 
					break;
					
				case CommunicationError.OPENING: 
					id = Resource.String.device_connecting; 
					break;
					
				case CommunicationError.DEVICE_NOT_FOUND: 
					id = Resource.String.device_notFound; 
					break;
					
				case CommunicationError.PERMISSION_DENIED: 
					id = Resource.String.no_permission_denied; 
					break;
					
				case CommunicationError.REQUEST_PERMISSION: 
					id = Resource.String.no_connection_permission; 
					break;
				case CommunicationError.TCP_LIMIT_CONNECTIONS: 
					id = Resource.String.tcp_limitConnections; 
					break;
					
				case CommunicationError.SERVER_CONNECTION_CLOSED: 
					Device.Stop();
					id = Resource.String.device_hangUp; 
					break;
				}
				
				ThrowError(Resources.GetString(id));
			});
		}
		
		/// <summary>
		/// The connect progress dialog is dismissed first so that it does not stay open behind the
		/// error.
		/// </summary>
		public void ThrowError(string error)
		{
			if (ConnectDialog.IsShowing)
				ConnectDialog.Dismiss();
			
			AlertDialog alert = new AlertDialog.Builder(this).Create();
			alert.SetTitle(Resources.GetString(Resource.String.error_title));
			alert.SetMessage(error);
			alert.Show();
		}
		
		protected override void OnStart()
		{
			base.OnStart();
			
			// Asks the manager to reopen the last device, and adds it to the list once it reports
			// opened.
			if (Device.CurrentCASSY != null)
			{
				DeviceManager.Instance.InvokeEvent(DeviceManager.Event.OpenDevice, Device.CurrentCASSY.node);
				
				// The handler is declared before it is assigned so that the delegate can
				// unsubscribe itself and run only once.
				EventHandler<DeviceNode> handler = null;
				handler = delegate
				{
					DeviceManager.Instance.InvokeEvent(DeviceManager.Event.AddDevice, Device.CurrentCASSY.node);
					DeviceManager.Instance.DeviceOpened -= handler;
				};
				DeviceManager.Instance.DeviceOpened += handler;
			}
		}

		protected override void OnResume()
		{
			base.OnResume();
			
			// Mirrors OnPause, but the device resumes only when it is connected.
			AnalogMeter.Resume();
			if (Device.IsConnected)
				Device.Resume();
		}
		
		protected override void OnPause()
		{
			base.OnPause();
			
			AnalogMeter.Suspend();
			Device.Suspend();
		}
		
		protected override void OnStop()
		{
			base.OnStop();
			
			Preferences.Save(this);
			
			// Unlike OnPause, stopping the device ends the session rather than pausing it;
			// preferences are saved before that.
			Device.Stop();
		}
		
		protected override void OnUserLeaveHint()
		{
			base.OnUserLeaveHint();
		}
		
		protected override void OnDestroy()
		{
			base.OnDestroy();
			
			// The process and its singletons outlive this activity: they must not call it again.
			NetworkIO.WifiConnectionChanged -= wifiConnectionChanged;
			DeviceManager.Instance.DeviceError -= ErrorHandle;
			UnregisterReceiver(networkEvent);
		}
		
		protected override void OnSaveInstanceState(Bundle outState)
		{
			base.OnSaveInstanceState(outState);
		}
		
		protected override void OnRestoreInstanceState(Bundle savedInstanceState)
		{
			base.OnRestoreInstanceState(savedInstanceState);
		}
	}

	#region ExplanationOverlay
	public class ExplanationOverlay : Dialog
	{
		private Main main;
		
		public ExplanationOverlay(Main main) : base(main)
		{
			this.main = main;
			
			// Show is called from the constructor, so the overlay appears as soon as CreateContent
			// creates it on a first start.
			if (Preferences.FirstStart(main))
			{
				Show();
			}
		}
		
		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			this.RequestWindowFeature((int)WindowFeatures.NoTitle);
			
			SetContentView(Resource.Layout.dialog_overlay);
			// A full-screen window with a transparent background lets the arrows point at the real
			// controls underneath.
			Window.Attributes.Width  = ViewGroup.LayoutParams.MatchParent;
			Window.Attributes.Height = ViewGroup.LayoutParams.MatchParent;
			Window.SetBackgroundDrawable(new ColorDrawable(Color.Transparent));
			
			Window.FindViewById(Resource.Id.arrow1).SetBackgroundDrawable(new ColorDrawable(Color.Transparent));
			Window.FindViewById(Resource.Id.arrow2).SetBackgroundDrawable(new ColorDrawable(Color.Transparent));
		}
		
        /// <summary>
        /// Any touch closes the overlay. If the checkbox is ticked, the app is marked as started,
        /// so FirstStart stops showing it.
        /// </summary>
        public override bool OnTouchEvent(MotionEvent e)
        {
			CheckBox checkbox = FindViewById<CheckBox>(Resource.Id.checkDontShowHint);
			if (checkbox.Checked)
			{
				Preferences.SetStarted(main);
			}
			
			Dismiss();
			
			return true;
        }
	}
	#endregion
}
