// Stand-in for Google Mobile Ads (not the real SDK; no network): the banner view. A loaded ad is a
// placeholder; the view remembers that it has one.
using Android.Content;
using Android.Views;

namespace Android.Gms.Ads
{
	public class AdView : View
	{
		public AdView(Context context) : base(context)
		{
		}

		// True once LoadAd has been called.
		public bool IsLoaded { get; private set; }

		// What a person would see: a loaded banner on a visible view.
		public bool Showing
		{
			get { return IsLoaded && Visibility == ViewStates.Visible; }
		}

		public void LoadAd(AdRequest request)
		{
			IsLoaded = true;
		}
	}
}
