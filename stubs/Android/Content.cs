// Stand-in for Xamarin's Android.Content, Android.OS and Android.App.PendingIntent: only the
// members the library and the app call. Broadcasts go to the registered receivers on the UI thread.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.OS;

namespace Android.OS
{
    public interface IParcelable : Android.Runtime.IJavaObject { }

    public class Bundle : Java.Lang.Object { }

    /// <summary>The one UI thread: the host's thread. Work posted from elsewhere waits until the host drains it.</summary>
    public static class Looper
    {
        static readonly Queue<Action> queue = new Queue<Action>();

        /// <summary>The thread that counts as the UI thread (the one that first drained or ran on it).</summary>
        public static System.Threading.Thread MainThread { get; set; }

        public static bool IsMainThread { get { return MainThread == null || MainThread == System.Threading.Thread.CurrentThread; } }

        public static void Post(Action action)
        {
            lock (queue)
                queue.Enqueue(action);
        }

        /// <summary>Runs what was posted to the UI thread, including what that posts in turn; returns how many ran.</summary>
        public static int Drain()
        {
            MainThread = MainThread ?? System.Threading.Thread.CurrentThread;
            int count = 0;
            while (true)
            {
                Action action;
                lock (queue)
                {
                    if (queue.Count == 0)
                        return count;
                    action = queue.Dequeue();
                }
                action();
                count++;
            }
        }
    }
}

namespace Android.Content
{
    public enum FileCreationMode { Private = 0 }

    public abstract class Context : Java.Lang.Object
    {
        public const string WindowService = "window";
        public const string ConnectivityService = "connectivity";
        public const string WifiService = "wifi";
        public const string UsbService = "usb";

        static readonly List<KeyValuePair<BroadcastReceiver, IntentFilter>> receivers = new List<KeyValuePair<BroadcastReceiver, IntentFilter>>();

        public virtual Java.Lang.Object GetSystemService(string name)
        {
            switch (name)
            {
                case ConnectivityService: return Android.Net.ConnectivityManager.Instance;
                case WifiService: return Android.Net.Wifi.WifiManager.Instance;
                case UsbService: return Android.Hardware.Usb.UsbManager.Instance;
                case WindowService: return Android.Views.WindowManager.Instance;
            }
            return null;
        }

        public Android.Content.Res.Resources Resources { get { return new Android.Content.Res.Resources(this); } }

        public string GetString(int resId) { return Resources.GetString(resId); }

        public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) { return new SharedPreferences(name); }

        /// <summary>Stand-in only: the folder where preferences are kept.</summary>
        public static string PreferencesFolder { set { SharedPreferences.Folder = value; } }

        public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (receivers)
                receivers.Add(new KeyValuePair<BroadcastReceiver, IntentFilter>(receiver, filter));
            return null;
        }

        public virtual void UnregisterReceiver(BroadcastReceiver receiver)
        {
            lock (receivers)
            {
                if (receivers.RemoveAll(r => r.Key == receiver) == 0)
                    throw new Java.Lang.Exception("Receiver not registered");
            }
        }

        /// <summary>Delivers the intent on the UI thread to every receiver whose filter has its action.</summary>
        public virtual void SendBroadcast(Intent intent)
        {
            Context context = this;
            Looper.Post(() =>
            {
                List<BroadcastReceiver> targets;
                lock (receivers)
                    targets = receivers.Where(r => r.Value.actions.Contains(intent.Action)).Select(r => r.Key).ToList();
                foreach (BroadcastReceiver receiver in targets)
                    receiver.OnReceive(context, intent);
            });
        }
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";

        readonly Dictionary<string, object> extras = new Dictionary<string, object>();

        public Intent(string action) { Action = action; }

        public string Action { get; private set; }
        public Android.Net.Uri Data { get; private set; }

        public Intent SetData(Android.Net.Uri data) { Data = data; return this; }

        public Intent PutExtra(string name, object value) { extras[name] = value; return this; }

        public IParcelable GetParcelableExtra(string name) { object v; return extras.TryGetValue(name, out v) ? v as IParcelable : null; }
        public int GetIntExtra(string name, int defaultValue) { object v; return extras.TryGetValue(name, out v) ? (int)v : defaultValue; }
        public bool GetBooleanExtra(string name, bool defaultValue) { object v; return extras.TryGetValue(name, out v) ? (bool)v : defaultValue; }
    }

    public class IntentFilter : Java.Lang.Object
    {
        internal readonly List<string> actions = new List<string>();

        public IntentFilter() { }
        public IntentFilter(string action) { AddAction(action); }

        public void AddAction(string action) { actions.Add(action); }
    }
}

namespace Android.App
{
    using Android.Content;

    [Flags]
    public enum PendingIntentFlags { }

    public class PendingIntent : Java.Lang.Object
    {
        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            return new PendingIntent();
        }
    }
}
