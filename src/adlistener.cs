namespace Minecolony
{
	/// <summary>The interstitial's listener, as MainActivity hands it to the ad.</summary>
	public class adlistener : Android.Gms.Ads.AdListener
	{
	}
}
