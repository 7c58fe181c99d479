// Stand-in for Xamarin's Android.Views: views keep their state (text, checked, enabled,
// visibility, background, children) and fire Click as Android does. No pixels: every view gets a
// fixed screen size when it is attached, so that OnSizeChanged runs. Layouts are read from the
// app's Resources/layout/*.axml.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Graphics;
using Android.Util;

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }
    public enum WindowFeatures { NoTitle = 1 }
    public enum MotionEventActions { Down = 0, Up = 1, Move = 2, Cancel = 3 }

    public class View : Java.Lang.Object
    {
        /// <summary>Stand-in only: the size every attached view gets.</summary>
        public const int ScreenWidth = 1280, ScreenHeight = 800;

        bool attached;

        public View(Context context) { }
        public View(Context context, IAttributeSet attrs) : this(context) { }

        public event EventHandler Click;
        public int Id { get; set; }
        public ViewStates Visibility { get; set; }
        public bool Enabled { get; set; } = true;
        public ViewGroup Parent { get; internal set; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        public int Width { get; private set; }
        public int Height { get; private set; }
        public int PaddingLeft { get { return 0; } }
        public int PaddingRight { get { return 0; } }
        public int PaddingTop { get { return 0; } }
        /// <summary>Stand-in only: the last background resource set.</summary>
        public int BackgroundResource { get; private set; }

        public virtual bool IsShown
        {
            get { return Visibility == ViewStates.Visible && (Parent != null ? Parent.IsShown : attached); }
        }

        public void SetBackgroundResource(int resid) { BackgroundResource = resid; }
        public void SetBackgroundDrawable(Android.Graphics.Drawables.Drawable d) { }
        public void PostInvalidate() { }
        public void RequestLayout() { }

        public virtual View FindViewById(int id) { return Id == id ? this : null; }
        public T FindViewById<T>(int id) where T : View { return (T)FindViewById(id); }

        /// <summary>Calls the click handlers, as a tap does.</summary>
        public virtual bool PerformClick()
        {
            EventHandler handler = Click;
            if (handler == null)
                return false;
            handler(this, EventArgs.Empty);
            return true;
        }

        protected virtual void OnSizeChanged(int w, int h, int oldw, int oldh) { }
        protected virtual void OnDraw(Canvas canvas) { }
        public virtual bool OnTouchEvent(MotionEvent e) { return false; }

        /// <summary>The root of a window: it and what it holds count as shown.</summary>
        internal void Attach()
        {
            attached = true;
            Measure();
        }

        internal virtual void Measure()
        {
            if (Width != ScreenWidth || Height != ScreenHeight)
            {
                int oldw = Width, oldh = Height;
                Width = ScreenWidth;
                Height = ScreenHeight;
                OnSizeChanged(Width, Height, oldw, oldh);
            }
        }
    }

    public class ViewGroup : View
    {
        readonly List<View> children = new List<View>();

        public ViewGroup(Context context) : base(context) { }
        public ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }

        /// <summary>Stand-in only: the views it holds.</summary>
        public IList<View> Children { get { lock (children) return children.ToList(); } }

        public void AddView(View child)
        {
            if (child.Parent != null)
                throw new Java.Lang.Exception("The specified child already has a parent.");
            lock (children)
                children.Add(child);
            child.Parent = this;
            child.Measure();
        }

        public void RemoveView(View view)
        {
            lock (children)
                children.Remove(view);
            if (view != null)
                view.Parent = null;
        }

        internal void RemoveAllViews()
        {
            foreach (View child in Children)
                RemoveView(child);
        }

        public override View FindViewById(int id)
        {
            return base.FindViewById(id) ?? Children.Select(c => c.FindViewById(id)).FirstOrDefault(v => v != null);
        }

        internal override void Measure()
        {
            base.Measure();
            foreach (View child in Children)
                child.Measure();
        }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height) { Width = width; Height = height; }

            public int Width { get; set; }
            public int Height { get; set; }
        }
    }

    public class LayoutInflater : Java.Lang.Object
    {
        readonly Context context;

        internal LayoutInflater(Context context) { this.context = context; }

        /// <summary>Builds the views of layout/NAME.axml: element names are widget names or full class names.</summary>
        public View Inflate(int resource, ViewGroup root)
        {
            var resources = new Android.Content.Res.Resources(context);
            XElement xml = XElement.Load(resources.PathOf("layout", resources.NameOf("Layout", resource) + ".axml"));
            View view = Create(xml, resources);
            if (root != null)
                root.AddView(view);
            return view;
        }

        View Create(XElement element, Android.Content.Res.Resources resources)
        {
            string name = element.Name.LocalName;
            Type type = name.Contains('.')
                ? context.GetType().Assembly.GetType(name) ?? typeof(View).Assembly.GetType(name)
                : typeof(View).Assembly.GetType("Android.Widget." + name) ?? typeof(View).Assembly.GetType("Android.Views." + name);
            if (type == null)
                throw new Java.Lang.Exception("Binary XML file: Error inflating class " + name);
            var attrs = new AttributeSet(element);
            View view = type.GetConstructor(new[] { typeof(Context), typeof(IAttributeSet) }) != null
                ? (View)Activator.CreateInstance(type, context, attrs)
                : (View)Activator.CreateInstance(type, context);
            // Only the id, text and visibility attributes are applied, and sizes, margins and
            // every other attribute are ignored, unlike Android, which applies them all.
            string id = attrs.Get("id"), text = attrs.Get("text"), visibility = attrs.Get("visibility");
            if (id != null)
                view.Id = resources.IdOf("Id", id.Substring(id.IndexOf('/') + 1));
            var textView = view as Android.Widget.TextView;
            if (textView != null && text != null)
                textView.Text = text.StartsWith("@string/") ? resources.GetString(resources.IdOf("String", text.Substring(8))) : text;
            if (visibility != null)
                view.Visibility = visibility == "gone" ? ViewStates.Gone : visibility == "invisible" ? ViewStates.Invisible : ViewStates.Visible;
            foreach (XElement child in element.Elements())
                ((ViewGroup)view).AddView(Create(child, resources));
            return view;
        }

        class AttributeSet : Java.Lang.Object, IAttributeSet
        {
            readonly XElement element;

            public AttributeSet(XElement element) { this.element = element; }

            public string Get(string name)
            {
                XAttribute a = element.Attributes().FirstOrDefault(x => x.Name.LocalName == name);
                return a == null ? null : a.Value;
            }
        }
    }

    public class WindowManagerLayoutParams : ViewGroup.LayoutParams
    {
        public WindowManagerLayoutParams() : base(MatchParent, MatchParent) { }
    }

    public class Window : Java.Lang.Object
    {
        readonly Android.App.Dialog dialog;

        internal Window(Android.App.Dialog dialog) { this.dialog = dialog; }

        public WindowManagerLayoutParams Attributes { get; } = new WindowManagerLayoutParams();
        public void SetBackgroundDrawable(Android.Graphics.Drawables.Drawable d) { }
        public View FindViewById(int id) { return dialog.FindViewById(id); }
    }

    public interface IWindowManager : Android.Runtime.IJavaObject
    {
        Display DefaultDisplay { get; }
    }

    internal sealed class WindowManager : Java.Lang.Object, IWindowManager
    {
        internal static readonly WindowManager Instance = new WindowManager();

        public Display DefaultDisplay { get; } = new Display();
    }

    public class Display : Java.Lang.Object
    {
        /// <summary>
        /// Every display reports density 1.5 and 1280 by 800 pixels here, unlike Android, which
        /// reports the device's own metrics.
        /// </summary>
        public void GetMetrics(DisplayMetrics outMetrics)
        {
            outMetrics.Density = DisplayMetrics.DefaultDensity;
            outMetrics.WidthPixels = View.ScreenWidth;
            outMetrics.HeightPixels = View.ScreenHeight;
        }
    }

    public sealed class MotionEvent : Java.Lang.Object
    {
        float x, y;

        public MotionEventActions Action { get; private set; }
        public long EventTime { get; private set; }

        public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, int metaState)
        {
            // Only the event time, action and position are kept, and downTime and metaState are
            // dropped, unlike Android, whose events report them.
            return new MotionEvent { EventTime = eventTime, Action = action, x = x, y = y };
        }

        public float GetX() { return x; }
        public float GetY() { return y; }
    }

    /// <summary>Turns touch events into down, scroll and fling: a fling is an up moving faster than 50 pixels a second.</summary>
    public class GestureDetector : Java.Lang.Object
    {
        const float MinimumFlingVelocity = 50;

        readonly IOnGestureListener listener;
        MotionEvent down, last;

        public GestureDetector(IOnGestureListener listener) { this.listener = listener; }

        public bool OnTouchEvent(MotionEvent e)
        {
            switch (e.Action)
            {
                case MotionEventActions.Down:
                    down = last = e;
                    return listener.OnDown(e);
                case MotionEventActions.Move:
                    if (down == null)
                        return false;
                    // OnScroll runs on every move after a down, unlike Android, which waits until
                    // the finger has passed the touch slop before the first scroll.
                    bool scrolled = listener.OnScroll(down, e, last.GetX() - e.GetX(), last.GetY() - e.GetY());
                    last = e;
                    return scrolled;
                case MotionEventActions.Up:
                    if (down == null || last == null)
                        return false;
                    // Velocity comes only from the last move and the up, with at least one
                    // millisecond between them, while Android tracks it over recent motion against
                    // a device-dependent minimum. For example, an up 250 pixels to the right 10 ms
                    // after the last move gives 250 / 0.01 = 25000 pixels a second, which counts
                    // as a fling.
                    float seconds = Math.Max(1, e.EventTime - last.EventTime) / 1000f;
                    float vx = (e.GetX() - last.GetX()) / seconds, vy = (e.GetY() - last.GetY()) / seconds;
                    MotionEvent start = down;
                    down = last = null;
                    if (Math.Abs(vx) > MinimumFlingVelocity || Math.Abs(vy) > MinimumFlingVelocity)
                        return listener.OnFling(start, e, vx, vy);
                    return false;
            }
            return false;
        }

        public interface IOnGestureListener : Android.Runtime.IJavaObject
        {
            bool OnDown(MotionEvent e);
            bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY);
            bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY);
        }

        public class SimpleOnGestureListener : Java.Lang.Object, IOnGestureListener
        {
            public virtual bool OnDown(MotionEvent e) { return false; }
            public virtual bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY) { return false; }
            public virtual bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY) { return false; }
        }
    }
}

namespace Android.Util
{
    public interface IAttributeSet : Android.Runtime.IJavaObject { }

    public class DisplayMetrics : Java.Lang.Object
    {
        internal const float DefaultDensity = 1.5f;

        public float Density;
        public int WidthPixels;
        public int HeightPixels;
    }
}
