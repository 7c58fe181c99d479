// Stand-in for Xamarin's Android.App: activities and dialogs with only the members the app calls.
// Instrumentation is how the host runs an activity's lifecycle, as Android's own does.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.Views;

namespace Android.Content
{
    public class ContextWrapper : Context { }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
    }

    public class Activity : ContextWrapper
    {
        View content;

        public LayoutInflater LayoutInflater { get { return new LayoutInflater(this); } }

        /// <summary>
        /// Always returns true in this stub, and never throws once content is set. Android throws
        /// when a feature is requested after SetContentView.
        /// </summary>
        public bool RequestWindowFeature(WindowFeatures featureId) { return true; }

        public void SetContentView(int layoutResID)
        {
            content = LayoutInflater.Inflate(layoutResID, null);
            content.Attach();
        }

        /// <summary>Stand-in only: the root of the content view.</summary>
        public View ContentView { get { return content; } }

        public View FindViewById(int id) { return content == null ? null : content.FindViewById(id); }

        public T FindViewById<T>(int id) where T : View { return (T)FindViewById(id); }

        public void RunOnUiThread(Action action)
        {
            if (Looper.IsMainThread)
                action();
            else
                Looper.Post(action);
        }

        /// <summary>
        /// Only records the intent for the host to inspect. No activity is created or run, unlike
        /// Android.
        /// </summary>
        public void StartActivity(Intent intent) { Instrumentation.StartedActivities.Add(intent); }

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnRestart() { }
        protected virtual void OnStart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnUserLeaveHint() { }
        protected virtual void OnSaveInstanceState(Bundle outState) { }
        protected virtual void OnRestoreInstanceState(Bundle savedInstanceState) { }
        public virtual void OnConfigurationChanged(Android.Content.Res.Configuration newConfig) { }

        internal void Perform(string step)
        {
            switch (step)
            {
                case "create": OnCreate(null); break;
                case "start": OnStart(); break;
                case "restart": OnRestart(); break;
                case "resume": OnResume(); break;
                case "pause": OnPause(); break;
                case "stop": OnStop(); break;
                case "destroy": OnDestroy(); break;
            }
        }
    }

    /// <summary>Runs activities as Android does; the host calls it.</summary>
    public static class Instrumentation
    {
        /// <summary>Intents the app handed to StartActivity.</summary>
        public static List<Intent> StartedActivities { get; } = new List<Intent>();

        /// <summary>Dialogs showing now, the newest last.</summary>
        public static List<Dialog> ShownDialogs { get; } = new List<Dialog>();

        public static void CallActivityOnCreate(Activity activity) { activity.Perform("create"); }
        public static void CallActivityOnStart(Activity activity) { activity.Perform("start"); }
        public static void CallActivityOnRestart(Activity activity) { activity.Perform("restart"); }
        public static void CallActivityOnResume(Activity activity) { activity.Perform("resume"); }
        public static void CallActivityOnPause(Activity activity) { activity.Perform("pause"); }
        public static void CallActivityOnStop(Activity activity) { activity.Perform("stop"); }
        public static void CallActivityOnDestroy(Activity activity) { activity.Perform("destroy"); }
    }

    public class Dialog : Java.Lang.Object
    {
        readonly Context context;
        bool created;
        View content;

        public Dialog(Context context)
        {
            this.context = context;
            Window = new Window(this);
        }

        public Window Window { get; private set; }
        public bool IsShowing { get; private set; }
        /// <summary>Stand-in only: what SetTitle and SetMessage set.</summary>
        public string Title { get; private set; }
        public string Message { get; protected set; }
        public View ContentView { get { return content; } }

        protected virtual void OnCreate(Bundle savedInstanceState) { }

        public bool RequestWindowFeature(int featureId) { return true; }

        public void SetContentView(int layoutResID)
        {
            content = new LayoutInflater(context).Inflate(layoutResID, null);
            content.Attach();
        }

        public void SetTitle(string title) { Title = title; }

        public View FindViewById(int id) { return content == null ? null : content.FindViewById(id); }

        public T FindViewById<T>(int id) where T : View { return (T)FindViewById(id); }

        public void Show()
        {
            if (!created)
            {
                created = true;
                OnCreate(null);
            }
            if (!IsShowing)
            {
                IsShowing = true;
                lock (Instrumentation.ShownDialogs)
                    Instrumentation.ShownDialogs.Add(this);
            }
        }

        public void Dismiss()
        {
            IsShowing = false;
            lock (Instrumentation.ShownDialogs)
                Instrumentation.ShownDialogs.Remove(this);
        }

        /// <summary>Stand-in only: whether a touch outside cancels it, as for an alert.</summary>
        internal bool CanceledOnTouchOutside { get; set; }

        /// <summary>A touch outside cancels a dialog that allows it.</summary>
        public virtual bool OnTouchEvent(MotionEvent e)
        {
            // Any touch event dismisses a dialog that allows it, wherever it lands, and Dismiss
            // runs rather than a cancel. Android cancels only on a touch outside the window, and
            // only when the dialog is cancelable.
            if (!CanceledOnTouchOutside || !IsShowing)
                return false;
            Dismiss();
            return true;
        }
    }

    public class AlertDialog : Dialog
    {
        protected AlertDialog(Context context) : base(context) { CanceledOnTouchOutside = true; }

        public void SetMessage(string message) { Message = message; }

        public class Builder : Java.Lang.Object
        {
            readonly Context context;

            public Builder(Context context) { this.context = context; }

            public AlertDialog Create() { return new AlertDialog(context); }
        }
    }

    public class ProgressDialog : AlertDialog
    {
        public ProgressDialog(Context context) : base(context) { }
    }
}
