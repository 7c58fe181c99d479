using Android.Content;
using Android.Util;
using Android.Widget;

namespace WELVAVEX.Multimeter
{
	/// <summary>
	/// A panel that slides open and closed; while closed, neither it nor its content is shown.
	/// </summary>
	public class SwipeContainer : RelativeLayout
	{
		private bool opened = true;

		public SwipeContainer(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		/// <summary>
		/// Opens or closes the panel.
		/// </summary>
		public bool AnimatedOpened
		{
			get { return opened; }
			set { SetOpened(value, true); }
		}

		public override bool IsShown
		{
			get { return opened && base.IsShown; }
		}

		public void SetOpened(bool opened, bool animated)
		{
			this.opened = opened;
		}
	}
}
