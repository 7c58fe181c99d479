// Stand-in for Xamarin's Android.Widget: widgets keep their state; CheckedChange fires when Checked
// changes, from a tap or from code, as on Android.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public class TextView : View
    {
        public TextView(Context context) : base(context) { }
        public TextView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public string Text { get; set; }

        /// <summary>
        /// SetTextColor does nothing here, while Android changes the colour of the drawn text.
        /// </summary>
        public void SetTextColor(Color color) { }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }
        public Button(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class CompoundButton : Button
    {
        bool isChecked;

        public CompoundButton(Context context) : base(context) { }
        public CompoundButton(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public bool Checked
        {
            get { return isChecked; }
            set
            {
                if (isChecked == value)
                    return;
                isChecked = value;
                EventHandler<CheckedChangeEventArgs> handler = CheckedChange;
                if (handler != null)
                    handler(this, new CheckedChangeEventArgs(value));
            }
        }

        /// <summary>A tap toggles, then clicks.</summary>
        public override bool PerformClick()
        {
            Checked = !Checked;
            return base.PerformClick();
        }

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked) { IsChecked = isChecked; }

            public bool IsChecked { get; private set; }
        }
    }

    public class Switch : CompoundButton
    {
        // The text layouts Android caches; the app clears them through reflection.
        private object mOnLayout = new object();
        private object mOffLayout = new object();

        public Switch(Context context) : base(context) { }
        public Switch(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public string TextOn { get; set; }
        public string TextOff { get; set; }
    }

    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context) : base(context) { }
        public CheckBox(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }
        public ImageView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public int ImageResource { get; private set; }

        public void SetImageResource(int resId) { ImageResource = resId; }
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context context) : base(context) { }
        public ProgressBar(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context) { }
        public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public new class LayoutParams : ViewGroup.LayoutParams
        {
            public LayoutParams(int w, int h) : base(w, h) { }
        }
    }

    public interface IExpandableListAdapter : Android.Runtime.IJavaObject
    {
        int GroupCount { get; }
        int GetChildrenCount(int groupPosition);
        View GetGroupView(int groupPosition, bool isExpanded, View convertView, ViewGroup parent);
        View GetChildView(int groupPosition, int childPosition, bool isLastChild, View convertView, ViewGroup parent);
        void OnGroupExpanded(int groupPosition);
        void OnGroupCollapsed(int groupPosition);
    }

    public abstract class BaseExpandableListAdapter : Java.Lang.Object, IExpandableListAdapter
    {
        internal event Action DataSetChanged;

        public abstract Java.Lang.Object GetChild(int groupPosition, int childPosition);
        public abstract long GetChildId(int groupPosition, int childPosition);
        public abstract int GetChildrenCount(int groupPosition);
        public abstract Java.Lang.Object GetGroup(int groupPosition);
        public abstract long GetGroupId(int groupPosition);
        public abstract int GroupCount { get; }
        public abstract bool HasStableIds { get; }
        public abstract bool IsChildSelectable(int groupPosition, int childPosition);
        public abstract View GetChildView(int groupPosition, int childPosition, bool isLastChild, View convertView, ViewGroup parent);
        public abstract View GetGroupView(int groupPosition, bool isExpanded, View convertView, ViewGroup parent);
        public virtual void OnGroupExpanded(int groupPosition) { }
        public virtual void OnGroupCollapsed(int groupPosition) { }

        public void NotifyDataSetChanged() { Notify(); }
        /// <summary>
        /// NotifyDataSetInvalidated does the same as NotifyDataSetChanged here and rebuilds every
        /// row, while Android tells observers that the data is no longer valid.
        /// </summary>
        public void NotifyDataSetInvalidated() { Notify(); }

        void Notify()
        {
            Action handler = DataSetChanged;
            if (handler != null)
                handler();
        }
    }

    /// <summary>Lays out one row per group and, for an expanded group, one per child, as views it holds.</summary>
    public class ExpandableListView : ViewGroup
    {
        readonly HashSet<int> expanded = new HashSet<int>();
        IExpandableListAdapter adapter;

        public ExpandableListView(Context context) : base(context) { }
        public ExpandableListView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public event EventHandler<GroupClickEventArgs> GroupClick;

        /// <summary>Stand-in only: the row view of each group, after the last layout.</summary>
        public List<View> GroupViews { get; } = new List<View>();
        /// <summary>Stand-in only: the row views of each group's children, after the last layout.</summary>
        public List<List<View>> ChildViews { get; } = new List<List<View>>();

        public void SetAdapter(IExpandableListAdapter adapter)
        {
            var old = this.adapter as BaseExpandableListAdapter;
            if (old != null)
                old.DataSetChanged -= Layout;
            this.adapter = adapter;
            var notifying = adapter as BaseExpandableListAdapter;
            if (notifying != null)
                notifying.DataSetChanged += Layout;
            Layout();
        }

        public bool IsGroupExpanded(int groupPosition) { return expanded.Contains(groupPosition); }

        public bool ExpandGroup(int groupPosition)
        {
            if (!expanded.Add(groupPosition))
                return false;
            adapter.OnGroupExpanded(groupPosition);
            Layout();
            return true;
        }

        public bool CollapseGroup(int groupPosition)
        {
            if (!expanded.Remove(groupPosition))
                return false;
            adapter.OnGroupCollapsed(groupPosition);
            Layout();
            return true;
        }

        /// <summary>A tap on a group row: the app's handler decides, otherwise the group toggles.</summary>
        public bool PerformGroupClick(int groupPosition)
        {
            var e = new GroupClickEventArgs(GroupViews[groupPosition], groupPosition);
            EventHandler<GroupClickEventArgs> handler = GroupClick;
            if (handler != null)
                handler(this, e);
            else
                e.Handled = false;
            if (!e.Handled)
            {
                if (IsGroupExpanded(groupPosition))
                    CollapseGroup(groupPosition);
                else
                    ExpandGroup(groupPosition);
            }
            return true;
        }

        void Layout()
        {
            RemoveAllViews();
            GroupViews.Clear();
            ChildViews.Clear();
            if (adapter == null)
                return;
            for (int g = 0; g < adapter.GroupCount; g++)
            {
                // Every group row and every expanded child row is built anew on each layout, with
                // no view to reuse, unlike Android, which creates rows only for what is on screen
                // and passes recycled views as convertView.
                View group = adapter.GetGroupView(g, IsGroupExpanded(g), null, this);
                GroupViews.Add(group);
                ChildViews.Add(new List<View>());
                AddView(group);
                if (!IsGroupExpanded(g))
                    continue;
                int count = adapter.GetChildrenCount(g);
                for (int c = 0; c < count; c++)
                {
                    View child = adapter.GetChildView(g, c, c == count - 1, null, this);
                    ChildViews[g].Add(child);
                    AddView(child);
                }
            }
        }

        public class GroupClickEventArgs : EventArgs
        {
            public GroupClickEventArgs(View clickedView, int groupPosition)
            {
                ClickedView = clickedView;
                GroupPosition = groupPosition;
                Handled = true;
            }

            public bool Handled { get; set; }
            public View ClickedView { get; private set; }
            public int GroupPosition { get; private set; }
        }
    }
}
