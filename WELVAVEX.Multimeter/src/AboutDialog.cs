/*
 * Shows a title-less about dialog on top of the Main activity. The dialog closes on a tap anywhere
 * on its root layout or on the OK button. The help button opens a URL from the string resources
 * through a view intent that Main starts.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using System;

namespace WELVAVEX.Multimeter
{
	public class AboutDialog : Dialog
	{
		private Main main;

		public AboutDialog(Main main) : base(main)
			{
				this.main = main;
			}

		/// <summary>
		/// Launches the URL through Main, so the browser or other handler opens as an activity on
		/// top of the app.
		/// </summary>
		private void OpenUrl(string url)
			{
				var intent = new Intent(Intent.ActionView).SetData(Android.Net.Uri.Parse(url));
				main.StartActivity(intent);
			}

		protected override void OnCreate(Bundle savedInstanceState)
			{
				base.OnCreate(savedInstanceState);
				RequestWindowFeature((int)WindowFeatures.NoTitle);
				SetContentView(Resource.Layout.about);
				var displayMetrics = main.Resources.DisplayMetrics;
				const float minimumDesiredDialogWidth = 700f; //in dip
				const float minimumDesiredDialogHeight = 500f; //in dip

				// The dialog goes full screen when the display, in dip, is smaller than 700×500 in
				// either orientation. For example, 640×360 dip gives 640 < 700 and 360 < 500, so
				// it fills the screen. The plain & and | evaluate every comparison, which gives
				// the same result here as && and ||.
				if (
					(displayMetrics.WidthPixels / displayMetrics.Density < minimumDesiredDialogWidth & displayMetrics.HeightPixels / displayMetrics.Density < minimumDesiredDialogHeight) |
					(displayMetrics.WidthPixels / displayMetrics.Density < minimumDesiredDialogHeight & displayMetrics.HeightPixels / displayMetrics.Density < minimumDesiredDialogWidth)
				) {
					Window.Attributes.Width = ViewGroup.LayoutParams.MatchParent;
					Window.Attributes.Height = ViewGroup.LayoutParams.MatchParent;
				}

				// The root view covers the whole dialog, so a tap outside the buttons also closes
				// it.
				var relativeLayout = FindViewById(Resource.Id.wholedialog);

				relativeLayout.Click += (object sender, EventArgs e) =>
					{
						this.Dismiss();
					};

				var okBtn = FindViewById<Button>(Resource.Id.okBtn);
				okBtn.Click += (object sender, EventArgs e) =>
					{
						this.Dismiss();
					};

				var helpBtn = FindViewById<Button>(Resource.Id.helpBtn);
				helpBtn.Click += (object sender, EventArgs e) =>
					{
						OpenUrl(main.Resources.GetString(Resource.String.urlHelp));
					};
			}
	}
}
