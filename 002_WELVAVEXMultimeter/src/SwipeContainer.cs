using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace WELVAVEX.Multimeter
{
	/// <summary>
	/// A panel that slides open and closed; while closed, neither it nor its content is shown.
	/// </summary>
	public class SwipeContainer : RelativeLayout
	{
		public SwipeContainer(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		/// <summary>
		/// Opens or closes the panel.
		/// </summary>
		public bool AnimatedOpened
		{
			get { return Visibility == ViewStates.Visible; }
			set { SetOpened(value, true); }
		}

		public void SetOpened(bool opened, bool animated)
		{
			Visibility = opened ? ViewStates.Visible : ViewStates.Gone;
		}
	}
}
