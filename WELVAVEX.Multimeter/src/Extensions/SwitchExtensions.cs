using Android.Widget;
using Java.Lang.Reflect;

namespace WELVAVEX.Multimeter.Extensions
{
	public static class SwitchExtensions
	{
		/// <summary>
		/// Forces a Switch widget to update its displayed text if the text has been changed after initial setup.
		/// </summary>
		/// <param name="target">The switch widget to update.</param>
		public static void UpdateText(this Switch target)
			{
				// Clears the Switch's private cached text layouts so they are rebuilt from the
				// current text on the next layout pass. GetDeclaredField throws if the platform's
				// Switch lacks these fields.
				var onLayoutField = target.Class.GetDeclaredField("mOnLayout");
				var offLayoutField = target.Class.GetDeclaredField("mOffLayout");
				onLayoutField.Accessible = true;
				onLayoutField.Set(target, null);
				offLayoutField.Accessible = true;
				offLayoutField.Set(target, null);
				target.RequestLayout();
			}
	}
}
