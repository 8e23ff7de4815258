// Stand-in for Google Mobile Ads (not the real SDK; no network): the full-screen ad. LoadAd loads a
// placeholder at once and tells the listener; Show puts it on screen, counts it and uses it up
// (IsLoaded is false until the next LoadAd); it stays showing until the host closes it with Close,
// as a person would, which tells the listener. Show with nothing loaded does nothing.
using Android.Content;

namespace Android.Gms.Ads
{
	public class InterstitialAd
	{
		public InterstitialAd(Context context)
		{
			Context = context;
			LastCreated = this;
		}

		// The most recently created interstitial (the app makes one in OnCreate), so the host can
		// read its state.
		public static InterstitialAd LastCreated { get; private set; }

		public Context Context { get; private set; }

		public string AdUnitId { get; set; }

		public AdListener AdListener { get; set; }

		public bool IsLoaded { get; private set; }

		// True from Show until Close.
		public bool Showing { get; private set; }

		// How many times an ad was shown.
		public int ShownCount { get; private set; }

		public void LoadAd(AdRequest request)
		{
			IsLoaded = true;
			if (AdListener != null)
			{
				AdListener.OnAdLoaded();
			}
		}

		public void Show()
		{
			if (!IsLoaded)
			{
				return;
			}
			IsLoaded = false;
			Showing = true;
			ShownCount++;
			if (AdListener != null)
			{
				AdListener.OnAdOpened();
			}
		}

		// For the host: the person closes the ad on screen.
		public void Close()
		{
			if (!Showing)
			{
				return;
			}
			Showing = false;
			if (AdListener != null)
			{
				AdListener.OnAdClosed();
			}
		}
	}
}
