using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace WELVAVEX.Multimeter
{
	/// <summary>
	/// A panel that is shown when opened and gone when closed, its content with it.
	/// </summary>
	public class SwipeContainer : RelativeLayout
	{
		public SwipeContainer(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		/// <summary>
		/// Whether the panel is shown; setting it shows or hides the panel.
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
