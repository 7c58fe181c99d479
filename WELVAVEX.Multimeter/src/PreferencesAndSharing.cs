/*
 * Stores the meter settings in shared preferences, separately for each device class type, and runs
 * the countdown while the device is offered for sharing. Turning Sharing on starts a one-second
 * timer. On each tick the timer updates the text and announces the device over the network while
 * counting down from MaxTimeout. The countdown ends when a client connects, or when the count
 * reaches zero, which switches sharing off through main. Pref must be assigned before any method
 * of Preferences is called.
 */
using Android.App;
using Android.Content;
using Android.Hardware.Usb;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using WELVAVEX.Api;
using WELVAVEX.Api.IOs;
using WELVAVEX.Api.Communication;
using WELVAVEX.Multimeter.AnalogMeter;
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Timers;

namespace WELVAVEX.Multimeter
{
	internal static class DensityExtensions
	{
		private static readonly Android.Util.DisplayMetrics displayMetrics = new Android.Util.DisplayMetrics();

		public static int ToPixels(this Context ctx, int dp)
		{
			var windowManager = (IWindowManager)ctx.GetSystemService(Context.WindowService).JavaCast<IWindowManager>();
			windowManager.DefaultDisplay.GetMetrics(displayMetrics);
			var scale = displayMetrics.Density;
			// Adding 0.5 rounds to the nearest pixel: 10 dp at density 2.625 gives 26.25 + 0.5,
			// which truncates to 26.
			return (int)(dp * scale + 0.5f);
		}
	}

	public class Preferences
	{
		public static ISharedPreferences Pref;

		public static bool FirstStart(Main main)
			{
				// Returns true until SetStarted has stored the flag.
				return !Pref.GetBoolean("DISABLE_OVERLAY", false);
			}

		public static void SetStarted(Main main)
			{
				Pref.Edit().PutBoolean("DISABLE_OVERLAY", true).Commit();
			}

		public static bool Load(Main main)
			{
				if (main.Device.IsConnected)
					{
						// The prefix is the enum name plus a dot, for example "Sensor2.". The bare
						// prefix is itself a key, and it marks that Save has run for this type.
						string prefix = main.Device.CurrentCASSY.CASSYClassType + ".";
						// Returns false only when connected and no settings were ever saved for
						// this type. When no device is connected it returns true and changes
						// nothing.
						if (!Pref.GetBoolean(prefix, false))
							return false;
						var source = main.FindViewById<Switch>(Resource.Id.enableVoltageMeasurement);
						// "input" is stored inverted: true means the voltage switch was off.
						source.Checked = !Pref.GetBoolean(prefix + "input", false);
						// The meter mode follows the "input" key (current chosen), the same one that
						// drives the voltage switch.
						main.AnalogMeter.Mode = Pref.GetBoolean(prefix + "input", false) ? Mode.Amperemeter : Mode.Voltmeter;
						var result = main.FindViewById<Switch>(Resource.Id.switchMeasurement);
						result.Checked = Pref.GetBoolean(prefix + "mode", false);
						main.AnalogMeter.RoundedRangeIndex = Pref.GetInt(prefix + "rangeIndex", 0);
						main.AnalogMeter.Origin = (Origin)Pref.GetInt(prefix + "rangeOrigin", 0);
					}
				return true;
			}

		public static bool Save(Main main)
			{
				if (main.Device.IsConnected)
					{
						var editor = Pref.Edit();
						string prefix = main.Device.CurrentCASSY.CASSYClassType + ".";
						// Written so that Load can tell that settings exist for this type.
						editor.PutBoolean(prefix, true);
						var source = main.FindViewById<Switch>(Resource.Id.enableVoltageMeasurement);
						editor.PutBoolean(prefix + "input", !source.Checked);
						
						var result = main.FindViewById<Switch>(Resource.Id.switchMeasurement);
						editor.PutBoolean(prefix + "mode", result.Checked);
						editor.PutInt(prefix + "rangeIndex", main.AnalogMeter.RoundedRangeIndex);
						editor.PutInt(prefix + "rangeOrigin", (int)main.AnalogMeter.Origin);
						// Apply writes in the background, unlike the synchronous Commit in
						// SetStarted.
						editor.Apply();
					}
				return true;
			}
	}

	public class ServerEventBox
	{
		private Main main;
		private System.Timers.Timer timer;
		
		private bool sharing;
		public bool Sharing
			{
				set
					{
						// Ignores repeated values, so an active countdown is not restarted.
						if (sharing == value)
							return;

						IsRunning = sharing = value;
						UpdateUI();
					}
			}

		private int currTimeout;
		public int MaxTimeout;

		private bool IsRunning
			{
				set
					{
						if (value)
							{
								currTimeout = MaxTimeout;

								timer.Start();
								// Runs the first tick at once on the calling thread, so the text
								// and the first announcement do not wait for the 1000 ms interval.
								OnTimedEvent(null, null);
							}
						else
							{
								timer.Stop();
								currTimeout = 0;
							}
					}
			}

		public void UpdateUI()
			{
				var informationTab = main.FindViewById(Resource.Id.InformationTab);
				var serveringTab = main.FindViewById<RelativeLayout>(Resource.Id.ServeringTab);
				
				var source = main.FindViewById<Switch>(Resource.Id.enableVoltageMeasurement);
				var result = main.FindViewById<Switch>(Resource.Id.switchMeasurement);
				var server = main.FindViewById<Switch>(Resource.Id.ServerSwitch);
				
				if (sharing)
					{
						informationTab.Visibility = ViewStates.Gone;
						serveringTab.Visibility = ViewStates.Visible;

						// The switches stay locked while sharing.
						source.Enabled = result.Enabled = server.Enabled = false;
					}
				else
					{
						serveringTab.Visibility = ViewStates.Gone;
						informationTab.Visibility = ViewStates.Visible;
						
						source.Enabled = result.Enabled = server.Enabled = true;
					}
			}

		public void UpdateInnertext()
			{
				if (!sharing)
					return;
				
				var serverIo = NetworkIO.GetInstance;

				if (serverIo.HasClient)
					{
						var client = serverIo.Client;
						main.RunOnUiThread(() =>
							{
								var serveringTextView = main.FindViewById<TextView>(Resource.Id.ServeringTextView);
								// Shows the IP address of the connected client.
								serveringTextView.Text = string.Format(main.GetString(Resource.String.serveringText), ((IPEndPoint)client.Client.RemoteEndPoint).Address);
							});
					}
				else
					main.RunOnUiThread(() =>
						{
							var serveringTextView = main.FindViewById<TextView>(Resource.Id.ServeringTextView);
							serveringTextView.Text = string.Format(main.GetString(Resource.String.waitingText), currTimeout);
						});
			}

		private void OnTimedEvent(object sender, ElapsedEventArgs e)
			{
				UpdateInnertext();
				Thread.Sleep(100);

				// With MaxTimeout 15, the immediate call sees 15 and the timer ticks see 14 down
				// to 0. At 0 the timer stops and main.Sharing = false is posted to the UI thread.
				if (currTimeout == 0)
					{
						timer.Stop();
						main.RunOnUiThread(() =>
							{
								main.Sharing = false;
							});
					}
				else
					{
						if (NetworkIO.GetInstance.HasClient)
							{
								// A client has connected: announcements stop and the text switches
								// to the client's address.
								timer.Stop();
								UpdateInnertext();
							}
						else
							{
								var cassy = (Api.UsbSerial) main.Device.CurrentCASSY;
								// Announces the node of the current device while no client is
								// connected.
								NetworkIO.GetInstance.discover.SendDeviceEvent(cassy.node);
							}
					}
				// Also runs after a stop, so the count can end at -1.
				currTimeout--;
			}

		public ServerEventBox(Main main)
			{
				this.main = main;
				MaxTimeout = 15;
				// System.Timers.Timer raises Elapsed on a thread-pool thread, which is why all
				// view changes go through RunOnUiThread.
				timer = new System.Timers.Timer();
				timer.Interval = 1000;
				timer.Elapsed += OnTimedEvent;
			}
	}
}
