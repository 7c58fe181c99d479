/*
 * Owns the connection to one CASSY, held in CurrentCASSY, and a worker thread that, while running,
 * measures the first input and writes the value to main.AnalogMeter. DeviceOpened polls the opened
 * node until its device type is known, builds CurrentCASSY, rebuilds the inputs and resumes the
 * worker. DeviceClosed resets the meter UI. IsRunning, which Resume, Suspend and Sharing toggle,
 * gates the measuring, and the worker loop also dispatches DeviceManager events on every pass
 * whether running or not. UI work is posted with RunOnUiThread, while inputs and tareQueued are
 * touched both by the worker and by public callers.
 */
using System;
using System.Threading;
using System.Diagnostics;

using Android.OS;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Util;

using WELVAVEX.Api;
using WELVAVEX.Api.IOs;
using WELVAVEX.Api.Communication;
using WELVAVEX.Multimeter.Extensions;
using Switch = Android.Widget.Switch;

namespace WELVAVEX.Multimeter
{
	public class ThreadedDevice
	{
		/// <summary>
		/// INTERVAL is the worker loop's sleep in ms. TIMEOUT is both the input recheck period and
		/// the grace time before exceptions mark the meter as in error.
		/// </summary>
		private const int INTERVAL = 50;
		private const int TIMEOUT = 1000;
		/// <summary>
		/// OnOpened waits up to MAXPOLLS × POLLING = 50 × 100 ms = 5 s for the device to finish
		/// connecting.
		/// </summary>
		private const int POLLING = 100;
		private const int MAXPOLLS = 50;

		private Main           main;
		private Thread         thread;
		private Stopwatch      errorStopWatch;
		private Stopwatch      inputStopWatch;
		private CASSYIOs       inputs;

		private bool isRunning;
		private bool tareQueued;
		private bool sharing;

		public CASSY CurrentCASSY { get; private set; }
		public bool IsRunning {
			get { return isRunning; }
			private set { SetRunning (value); }
		}
		public bool IsConnected {
			get { return CurrentCASSY != null && CurrentCASSY.IsOpen;}
		}
		public bool Sharing {
			get { return sharing; }
			// Setting the current value does nothing. Otherwise the NetworkIO instance, if there
			// is one, is updated, and measuring is suspended while sharing and resumed afterwards.
			set {
				if(value == sharing)
					return;

				sharing = value;

				var nio = NetworkIO.GetInstance;
				if(nio != null)
					nio.Sharing = value;

				if(value)
					Suspend();
				else
					Resume();
			}
		}

		public event EventHandler IsRunningChanged;

		public ThreadedDevice(Main main)
		{
			this.main = main;

			errorStopWatch = new Stopwatch ();
			inputStopWatch = new Stopwatch ();
			inputs         = new CASSYIOs ();

			thread = new Thread(Worker);
			thread.Start();

			DeviceManager.Instance.DeviceOpened += OnOpened;
			DeviceManager.Instance.DeviceClosed += OnClosed;
		}

		private void OnOpened (object sender, DeviceNode e)
		{
			CASSY newCASSY = null;
			// A temporary CASSY with no pid reads the connection state and type of the node. It is
			// disposed when the block ends, and the real CASSY is built for the detected type.
			using (CASSY conCASSY = new CASSY (WELVAVEX.Api.Pids.None)) {
				conCASSY.node = e;

				for (int i = 0; i < MAXPOLLS; i++) {
					if (conCASSY.IsOpen && !conCASSY.IsConnecting) {
						newCASSY = CASSYs.Create (conCASSY.CASSYType, null);
						if (newCASSY != null) {
							newCASSY.node = e;
							newCASSY.node.CASSYType = (int)newCASSY.CASSYType;
							newCASSY.node.HardwareVersion = newCASSY.HardwareVersion;
							CurrentCASSY = newCASSY;
							break;
						}
					}
					Thread.Sleep (POLLING);
				}
			}

			InputChanged ();

			// The two posts run in order, so preferences are loaded before the dialog closes. If
			// no CASSY was created, a TIMEOUT error is raised after the dismissal.
			main.RunOnUiThread (() => { Preferences.Load (main); });
			main.RunOnUiThread (() => {
				main.ConnectDialog.Dismiss();
				if(newCASSY == null)
					DeviceManager.Instance.InvokeError ( new CommunicationException (CommunicationError.TIMEOUT));
			});

			Resume();
		}

		private void OnClosed (object sender, DeviceNode e)
		{
			// CurrentCASSY is not cleared here; only Stop(true) clears it.
			main.RunOnUiThread (() => {
				var inputLabel = main.FindViewById<TextView> (Resource.Id.input);
				inputLabel.Text = main.Resources.GetString (Resource.String.noinput);
				main.AnalogMeter.Ranges = CASSYRangeUI.NoInput;
				main.AnalogMeter.Origin = Origin.Center;
				main.AnalogMeter.TargetValue = 0;
				main.AnalogMeter.IsError = false;
				ResetSwitches ();
			});
		}

		/// <summary>
		/// Raises IsRunningChanged only on a real change, on the calling thread.
		/// </summary>
		private void SetRunning(bool value)
		{
			if (isRunning != value) {
				isRunning = value;

				EventHandler handler = IsRunningChanged;
				if (handler != null)
					handler (this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Centers str in width spaces. leftPref puts an odd extra space on the left. For example,
		/// "U" with width 7 gives padWidth 6 and three spaces on each side, and "ab" gives 5, split
		/// as 3 left and 2 right. A string at or beyond width is returned unchanged.
		/// </summary>
		private string PadString(string str, int width, bool leftPref = true) {
			
			var padWidth = width - str.Length;
			if (padWidth > 0) {
				var s = new string (' ', padWidth / 2 + padWidth % 2);
				if (leftPref)
					return s + str + s.Substring (0, padWidth / 2);
				else
					return s.Substring (0, padWidth / 2) + str + s;
			}
			return str;
		}

		private string GetSymbol(CASSYQuantity quantity)
		{
			// Uses the part of Symbol before the first '_', followed by the comment, centered in 7
			// characters.
			return PadString(quantity.Symbol.Split('_')[0] + " " + quantity.Comment , 7);
		}

		private void SetSwitches(CASSYQuantity quantity)
		{
			var swap = main.FindViewById<Switch> (Resource.Id.swap);
			var swmr = main.FindViewById<Switch> (Resource.Id.swmr);

			if (swap != null) {
				swap.TextOff = GetSymbol (quantity);
				swap.Checked = false;
				swap.Enabled = false;
				swap.UpdateText ();
			}
			if (swmr != null) {
				swmr.Checked = false;
				// With one quantity the swap switch is disabled, and the other switch is enabled
				// only for an RMS-capable quantity.
				swmr.Enabled = quantity is IRmsMeasurement;
			}
		}

		private void SetSwitches(CASSYQuantity quantity1, CASSYQuantity quantity2)
		{
			var swap = main.FindViewById<Switch> (Resource.Id.swap);
			var swmr = main.FindViewById<Switch> (Resource.Id.swmr);

			if (swap != null) {
				swap.TextOff = GetSymbol (quantity1);
				swap.TextOn = GetSymbol (quantity2);
				swap.Checked = false;
				swap.Enabled = true;
				swap.UpdateText ();
			}
			if (swmr != null) {
				swmr.Checked = false;
				swmr.Enabled = quantity1 is IRmsMeasurement && quantity2 is IRmsMeasurement;
			}
		}

		/// <summary>
		/// Maps known sensor box ids to their name strings. Any other id shows the no-input text.
		/// </summary>
		private string GetSensorboxName(int box)
		{
			switch (box) {
			case 5240381:
			case 5240382:
			case 5240383:
			case 524436:
				return main.Resources.GetString (Resource.String.typebox);
			case 52812:
			case 524040:
			case 524054:
			case 524438:
				return main.Resources.GetString (Resource.String.xylbox);
			case 524042:
			case 524060:
			case 524434:
					return main.Resources.GetString (Resource.String.ab200box);
			case 524043:
			case 5240431:
				return main.Resources.GetString (Resource.String.ab200d10box);
			default:
				return main.Resources.GetString(Resource.String.noinput);
			}
		}

		private void ResetSwitches()
		{
			var swap = main.FindViewById<Switch> (Resource.Id.swap);
			var swmr = main.FindViewById<Switch> (Resource.Id.swmr);

			if (swap != null) {
				swap.TextOff = PadString ("U", 7 );
				swap.TextOn = PadString ("I", 7 );
				swap.Checked = false;
				swap.Enabled = true;
				swap.UpdateText ();
			}
			if (swmr != null) {
				swmr.Checked = false;
				swmr.Enabled = true;
			}

		}

		public void ApplyUI()
		{
			// The quantity count of the first input picks the layout. No inputs gives a centered
			// zero, leaving Ranges as they were. One or two quantities fill the ranges and switch
			// labels. More than two count as no input.
			if(inputs.Count == 0) {
				main.AnalogMeter.Origin = Origin.Center;
				main.AnalogMeter.TargetValue = 0;
				main.AnalogMeter.IsError = false;
				ResetSwitches ();
			}else if(inputs[0].Count == 1) {
				var qx = inputs [0] [0];
				main.AnalogMeter.Ranges = CASSYRangeUI.ConvertFrom (new CASSYQuantity[]{qx});
				SetSwitches (qx);
			}else if(inputs[0].Count == 2) {
				var qx = inputs [0] [0];
				var qy = inputs [0] [1];
				main.AnalogMeter.Ranges = CASSYRangeUI.ConvertFrom (new CASSYQuantity[]{qx, qy});
				SetSwitches (qx, qy);
			}else {
				main.AnalogMeter.Ranges = CASSYRangeUI.NoInput;
				ResetSwitches ();
			}

			ModeChanged ();

			var inputLabel = main.FindViewById<TextView> (Resource.Id.input);
			// The sensor box name is shown only while connected and with at least one input.
			if (IsConnected && inputs.Count >= 1) {
				inputLabel.Text = GetSensorboxName (inputs[0].SensorBox);
			}else {
				inputLabel.Text = main.Resources.GetString (Resource.String.noinput);
			}
		}

		public void InputChanged()
		{
			// Rebuilds the input list from channel 0 of CurrentCASSY and drops any pending tare.
			// The stopwatch restart means the worker rechecks the input after another TIMEOUT.
			inputs.Clear ();
			tareQueued = false;

			if (IsConnected) {
				inputs.Add (CASSYIO.Create (CurrentCASSY, 0, CurrentCASSY.GetSensorBox (0), false));
			}

			main.RunOnUiThread (() => { ApplyUI(); });

			inputStopWatch.Restart();
		}

		public void ModeChanged()
		{
			var degC = main.FindViewById (Resource.Id.degC);
			var tare = main.FindViewById (Resource.Id.tare);

			tareQueued = false;

			if (tare != null) {
				// The tare control and degC view are shown only when the quantity of the current
				// range supports tare.
				if(main.AnalogMeter.CurrentRange.Quantity is ITare) {
					tare.Visibility = degC.Visibility = ViewStates.Visible;
				}else {
					tare.Visibility = degC.Visibility = ViewStates.Invisible;
				}
			}
		}

		public bool IsInputConnected(CASSYIO input)
		{
			// An input counts as connected only if it belongs to the open CASSY and the sensor box
			// now on its channel matches the one it was created for. A swapped box makes the
			// worker rebuild the inputs.
			if (!IsConnected || input.CASSY != CurrentCASSY) {
				return false;
			}

			var sensorBoxId = CurrentCASSY.GetSensorBox (input.AB);
			return input.SensorBox == sensorBoxId;
		}

		public void QueueTare()
		{
			// Only sets a flag; the worker performs the tare on its next pass.
			tareQueued = true;
		}

		private void DoTare()
		{
			var tareQuantity = main.AnalogMeter.CurrentRange.Quantity as ITare;
			if (tareQuantity != null)
				tareQuantity.DoTare ();
			tareQueued = false;
		}

		public void Resume()
		{
			// Measuring resumes only with an open device that is not shared.
			if (IsConnected && !sharing) {
				IsRunning = true;
			}
		}
		public void Suspend()
		{
			IsRunning = false;
		}

		public void Stop(bool purge = false)
		{
			// Measuring is suspended before the close is requested, so the worker stops touching
			// the device.
			Suspend();

			if (!IsConnected)
				return;

			main.Sharing = false;
			// Purging registers a one-shot DeviceClosed handler that clears CurrentCASSY and
			// unsubscribes itself.
			if (purge) {
				EventHandler<DeviceNode> handler = null;
				handler = (sender, e) => {
					CurrentCASSY = null;
					DeviceManager.Instance.DeviceClosed -= handler;
				};
				DeviceManager.Instance.DeviceClosed += handler;
			}
			DeviceManager.Instance.InvokeEvent (DeviceManager.Event.CloseDevice, CurrentCASSY.node);
		}

		public void ReConnect()
		{
			if (CurrentCASSY != null && CurrentCASSY.IsOpen) {
				// Stop(false) keeps CurrentCASSY, so the same node can be reopened right after the
				// close is requested.
				Stop (false);
				if (CurrentCASSY != null)
					DeviceManager.Instance.InvokeEvent (DeviceManager.Event.OpenDevice, CurrentCASSY.node);
			}
		}

		private double Measure()
		{
			var range = main.AnalogMeter.CurrentRange;
			var quantity = range.Quantity;
			// Copies the meter's selected range index and measurement mode into the quantity and
			// selects it, then runs a single measurement over all inputs and reads the value.
			quantity.RangeIndex = range.Index;
			quantity.Measurement = main.AnalogMeter.Measurement;
			if (!quantity.Selected)
				quantity.Selected = true;

			inputs.DoSingleMeasurement ();

			return quantity.Value;
		}

		private void Worker()
		{
			// Runs for the life of the thread. Measuring happens only while running, connected and
			// with a meter present.
			while (true) {
				if (isRunning && IsConnected && main.AnalogMeter != null) {
					try {
						// Every TIMEOUT ms, a missing or swapped input triggers a rebuild.
						if (inputStopWatch.ElapsedMilliseconds > TIMEOUT) {
							if (inputs.Count == 0 || !IsInputConnected(inputs[0])) {
								InputChanged();
							}
							inputStopWatch.Restart();
						}
						if (tareQueued) {
							DoTare ();
						}
						// An input with no quantities shows as an error at zero.
						if (inputs.Count == 0 || inputs[0].Count == 0) {
							main.AnalogMeter.IsError = true;
							main.AnalogMeter.TargetValue = 0.0f;
						} else {
							main.AnalogMeter.IsError = false;
							main.AnalogMeter.TargetValue = (float)Measure();
							main.AnalogMeter.OverRange = main.AnalogMeter.CurrentRange.Quantity.OverRange;
						}
						// A successful pass stops and clears the error timer, so only errors that
						// persist beyond TIMEOUT set IsError.
						if (errorStopWatch.IsRunning) {
							errorStopWatch.Stop();
							errorStopWatch.Reset ();
						}
					} catch(Exception ex) {
						Console.WriteLine ("Measure: Caught exception: " + ex.Message);
						// The first exception starts the error timer, and IsError is set only once
						// exceptions have kept coming for more than TIMEOUT ms.
						if (errorStopWatch.ElapsedMilliseconds > TIMEOUT)
							main.AnalogMeter.IsError = true;
						if(!errorStopWatch.IsRunning)
							errorStopWatch.Start ();
					}
				}
				DeviceManager.Instance.DispatchEvent ();
				Thread.Sleep(INTERVAL);
			}
		}
	}
}
