// Stand-in for Google Mobile Ads (not the real SDK; no network): the callbacks an ad makes. The
// stand-in InterstitialAd calls OnAdLoaded after LoadAd, OnAdOpened on Show and OnAdClosed on
// Close.
namespace Android.Gms.Ads
{
	public class AdListener
	{
		public virtual void OnAdLoaded()
		{
		}

		public virtual void OnAdOpened()
		{
		}

		public virtual void OnAdClosed()
		{
		}
	}
}
