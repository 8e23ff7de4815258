// Stand-in for Google Mobile Ads (not the real SDK; no network): an ad request, which carries
// nothing here.
namespace Android.Gms.Ads
{
	public class AdRequest
	{
		private AdRequest()
		{
		}

		public class Builder
		{
			public AdRequest Build()
			{
				return new AdRequest();
			}
		}
	}
}
