// The host example: does Android's part for the app and no more. It starts the activity marked
// MainLauncher, runs its lifecycle on this thread (the UI thread), puts a simulated device in
// Bluetooth range and carries out one command a line.
using System;
using System.Collections.Generic;
using Stopwatch = System.Diagnostics.Stopwatch;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Android.App;
using Android.Bluetooth;
using Android.Content;
using Android.Net;
using Android.OS;
using Android.Views;
using Android.Widget;
using WELVAVEX.Device;

namespace WELVAVEX.AndroidHost
{
    public class Host
    {
        readonly TextWriter output;
        readonly Type resource;
        Activity activity;
        int startedShown;

        /// <param name="device">The device in Bluetooth range.</param>
        /// <param name="dataFolder">Where the app's preferences are kept.</param>
        public Host(SimulatedDevice device, string dataFolder, TextWriter output)
        {
            Device = device;
            this.output = output;
            Context.PreferencesFolder = dataFolder;
            Type main = typeof(WELVAVEX.Multimeter.Main).Assembly.GetTypes()
                .Single(t => t.GetCustomAttribute<ActivityAttribute>() != null && t.GetCustomAttribute<ActivityAttribute>().MainLauncher);
            resource = main.Assembly.GetType("WELVAVEX.Multimeter.Resource");
            Remote = new BluetoothDevice("00:06:66:01:02:03", "CASSY " + device.Type, DeviceClass.ComputerWearable) { Connector = Connector };
            BluetoothAdapter.DefaultAdapter.DevicesInRange.Add(Remote);
            activity = (Activity)Activator.CreateInstance(main);
            BluetoothAdapter.DefaultAdapter.BroadcastContext = activity;
        }

        public SimulatedDevice Device { get; private set; }

        /// <summary>Opens a link to the simulated device, as its Bluetooth socket connects.</summary>
        Stream Connector() { return new DeviceLink(Device, true); }
        public BluetoothDevice Remote { get; private set; }
        public Activity Activity { get { return activity; } }

        /// <summary>Creates, starts and resumes the activity.</summary>
        public void Start()
        {
            Looper.MainThread = System.Threading.Thread.CurrentThread;
            Instrumentation.CallActivityOnCreate(activity);
            Instrumentation.CallActivityOnStart(activity);
            Instrumentation.CallActivityOnResume(activity);
            Run(300);
        }

        /// <summary>Runs what waits for the UI thread, for the given time.</summary>
        public void Run(int milliseconds)
        {
            var watch = Stopwatch.StartNew();
            do
            {
                // Queued UI work runs in steps about ten milliseconds apart, and at least one step
                // runs even for zero milliseconds, unlike Android's looper, which runs work as
                // soon as it is posted.
                Looper.Drain();
                System.Threading.Thread.Sleep(10);
            }
            while (watch.ElapsedMilliseconds < milliseconds);
            foreach (Intent intent in Instrumentation.StartedActivities.Skip(startedShown))
                output.WriteLine("start activity: " + intent.Action + " " + intent.Data);
            startedShown = Instrumentation.StartedActivities.Count;
        }

        /// <summary>Carries out one command; false for quit.</summary>
        public bool Execute(string line)
        {
            string[] w = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 0)
                return true;
            switch (w[0])
            {
                case "screen": Screen(); break;
                case "tap": Find(w[1]).PerformClick(); break;
                case "switch": ((CompoundButton)Find(w[1])).Checked = w[2] == "on"; break;
                case "group": List.PerformGroupClick(int.Parse(w[1])); break;
                case "row": List.ChildViews[int.Parse(w[1])][int.Parse(w[2])].PerformClick(); break;
                case "swipe": Swipe(w[1] == "up" ? -1 : 1); Run(800); break;
                case "fling": Fling(w[1] == "left" ? -1 : 1); break;
                case "touch": Instrumentation.ShownDialogs.Last().OnTouchEvent(MotionEvent.Obtain(0, 0, MotionEventActions.Down, 0, 0, 0)); break;
                case "wifi":
                    ConnectivityManager.WifiConnected = w[1] == "on";
                    activity.SendBroadcast(new Intent("android.net.wifi.STATE_CHANGE").PutExtra("networkInfo", new NetworkInfo(w[1] == "on")));
                    break;
                case "hotspot":
                    activity.SendBroadcast(new Intent("android.net.wifi.WIFI_AP_STATE_CHANGED").PutExtra("wifi_state", w[1] == "on" ? 13 : 11));
                    break;
                case "bluetooth":
                    if (w[1] == "on")
                        BluetoothAdapter.DefaultAdapter.Enable();
                    else
                        BluetoothAdapter.DefaultAdapter.Disable();
                    break;
                case "input":
                    {
                        int ab = w[1] == "B" ? 1 : 0;
                        var signal = new Signal(Number(w[3]), w.Length > 4 ? Number(w[4]) : 0);
                        if (w[2] == "I")
                            Device.Current[ab] = signal;
                        else
                            Device.Voltage[ab] = signal;
                        break;
                    }
                case "reachable": Remote.Connector = w[1] == "on" ? Connector : null; break;
                case "wait": Run(int.Parse(w[1])); return true;
                // Rotation only calls OnConfigurationChanged on the running activity, with an
                // empty configuration. Android does this only for an activity that declares the
                // change in its configChanges, and otherwise recreates the activity.
                case "rotate": activity.OnConfigurationChanged(new Android.Content.Res.Configuration()); break;
                case "pause": Instrumentation.CallActivityOnPause(activity); break;
                case "resume": Instrumentation.CallActivityOnResume(activity); break;
                case "stop": Instrumentation.CallActivityOnStop(activity); break;
                case "restart":
                    Instrumentation.CallActivityOnRestart(activity);
                    Instrumentation.CallActivityOnStart(activity);
                    Instrumentation.CallActivityOnResume(activity);
                    break;
                case "quit":
                    Instrumentation.CallActivityOnPause(activity);
                    Instrumentation.CallActivityOnStop(activity);
                    Instrumentation.CallActivityOnDestroy(activity);
                    return false;
                default: output.WriteLine("unknown command: " + w[0]); return true;
            }
            Run(200);
            return true;
        }

        static double Number(string s) { return double.Parse(s, CultureInfo.InvariantCulture); }

        ExpandableListView List
        {
            get { return (ExpandableListView)activity.FindViewById(IdOf("expandableListView")); }
        }

        int IdOf(string name)
        {
            FieldInfo field = resource.GetNestedType("Id").GetField(name);
            if (field == null)
                throw new ArgumentException("no view id " + name);
            return (int)field.GetValue(null);
        }

        string NameOf(string kind, int id)
        {
            FieldInfo field = resource.GetNestedType(kind).GetFields().FirstOrDefault(f => (int)f.GetValue(null) == id);
            return field == null ? null : field.Name;
        }

        /// <summary>The view with this id in the front dialog, else in the activity.</summary>
        View Find(string name)
        {
            int id = IdOf(name);
            Dialog dialog = Instrumentation.ShownDialogs.LastOrDefault();
            View view = (dialog == null ? null : dialog.FindViewById(id)) ?? activity.FindViewById(id);
            if (view == null)
                throw new ArgumentException("no view " + name + " on the screen");
            return view;
        }

        /// <summary>Moves a finger slowly over the meter by a little more than one scale height, so that the range turns by one.</summary>
        void Swipe(int direction)
        {
            View meter = Meter;
            float height = (int)meter.GetType().GetField("screenHeight", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(meter);
            float x = meter.Width / 2f, y = meter.Height / 2f;
            meter.OnTouchEvent(MotionEvent.Obtain(0, 0, MotionEventActions.Down, x, y, 0));
            for (int i = 1; i <= 10; i++)
                meter.OnTouchEvent(MotionEvent.Obtain(0, 100 * i, MotionEventActions.Move, x, y + direction * height * 1.3f * i / 10, 0));
            meter.OnTouchEvent(MotionEvent.Obtain(0, 2000, MotionEventActions.Up, x, y + direction * height * 1.3f, 0));
        }

        /// <summary>A quick sideways stroke over the meter.</summary>
        void Fling(int direction)
        {
            View meter = Meter;
            float x = meter.Width / 2f, y = meter.Height / 2f;
            meter.OnTouchEvent(MotionEvent.Obtain(0, 0, MotionEventActions.Down, x, y, 0));
            meter.OnTouchEvent(MotionEvent.Obtain(0, 10, MotionEventActions.Move, x + direction * 50, y, 0));
            meter.OnTouchEvent(MotionEvent.Obtain(0, 20, MotionEventActions.Up, x + direction * 300, y, 0));
        }

        WELVAVEX.Multimeter.AnalogMeter.AnalogMeterView Meter
        {
            get { return ((WELVAVEX.Multimeter.Main)activity).AnalogMeter; }
        }

        /// <summary>Prints the views shown, the dialogs open, the device list and the meter.</summary>
        public void Screen()
        {
            output.WriteLine("screen:");
            Print(activity.ContentView, 1);
            foreach (Dialog dialog in Instrumentation.ShownDialogs.ToList())
            {
                output.WriteLine("dialog: " + dialog.GetType().Name + (dialog.Title != null ? " title=\"" + dialog.Title + "\"" : "")
                    + (dialog.Message != null ? " message=\"" + dialog.Message + "\"" : ""));
                if (dialog.ContentView != null)
                    Print(dialog.ContentView, 1);
            }
            output.WriteLine("devices:");
            ExpandableListView list = List;
            for (int g = 0; g < list.GroupViews.Count; g++)
            {
                output.WriteLine("  group " + g + ": " + Text(list.GroupViews[g]) + (list.IsGroupExpanded(g) ? " (expanded)" : ""));
                for (int r = 0; r < list.ChildViews[g].Count; r++)
                    output.WriteLine("    row " + g + " " + r + ": " + Text(list.ChildViews[g][r]));
            }
            var meter = Meter;
            output.WriteLine(string.Format(CultureInfo.InvariantCulture,
                "meter: mode={0} range={1} max={2} {3} measurement={4} origin={5} value={6} error={7} overrange={8}",
                meter.Mode, meter.RoundedRangeIndex, meter.CurrentRange.Maximum, meter.CurrentRange.Unit, meter.Measurement,
                meter.Origin, meter.TargetValue, meter.IsError, meter.OverRange));
            output.WriteLine(string.Format(CultureInfo.InvariantCulture, "device: type={0} range=0x{1:X2} relay={2} mean time={3} ms",
                Device.Type, Device.LastRange, Device.Relay, Device.MeanTime));
        }

        /// <summary>The texts of a row and its children.</summary>
        static string Text(View view)
        {
            var parts = new List<string>();
            var text = view as TextView;
            if (text != null && text.Text != null)
                parts.Add(text.Text);
            var group = view as ViewGroup;
            if (group != null)
                parts.AddRange(group.Children.Select(Text).Where(t => t != ""));
            return string.Join(" ", parts);
        }

        void Print(View view, int depth)
        {
            if (view == null || !view.IsShown)
                return;
            if (view is ExpandableListView)
            {
                output.WriteLine(new string(' ', 2 * depth) + "ExpandableListView #" + NameOf("Id", view.Id) + " (device list below)");
                return;
            }
            var line = new StringBuilder(new string(' ', 2 * depth) + view.GetType().Name);
            string id = NameOf("Id", view.Id);
            if (id != null)
                line.Append(" #" + id);
            var text = view as TextView;
            if (text != null && text.Text != null)
                line.Append(" \"" + text.Text + "\"");
            var compound = view as CompoundButton;
            if (compound != null)
                line.Append(compound.Checked ? " on" : " off");
            var sw = view as Switch;
            if (sw != null && (sw.TextOff != null || sw.TextOn != null))
                line.Append(" [" + sw.TextOff + "|" + sw.TextOn + "]");
            if (!view.Enabled)
                line.Append(" disabled");
            if (view.BackgroundResource != 0)
                line.Append(" background=" + NameOf("Drawable", view.BackgroundResource));
            var image = view as ImageView;
            if (image != null && image.ImageResource != 0)
                line.Append(" image=" + NameOf("Drawable", image.ImageResource));
            output.WriteLine(line);
            var group = view as ViewGroup;
            if (group != null)
                foreach (View child in group.Children)
                    Print(child, depth + 1);
        }
    }
}
