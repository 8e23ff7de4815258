using Android.Gms.Ads;
using Xunit;

namespace Minecolony.Tests
{
	/// <summary>The banner while playing, and the interstitial when the scene asks for one.</summary>
	public class AdsTests
	{
		[Fact]
		public void TheBannerShowsOnlyWhilePlaying()
		{
			var host = Game.Start();
			Assert.Contains("banner: hidden", host.Screen());
			host.Wait(4);
			Assert.Contains("banner: hidden", host.Screen());

			Game.TutorialOff(host);
			host.Tap(MenuTests.MenuX, MenuTests.NewWorldY);
			host.Wait(1.1f);
			Assert.Contains("banner: showing", host.Screen());

			host.Back();
			host.Wait(1.1f);
			Assert.Contains("banner: hidden", host.Screen());
		}

		[Fact]
		public void AnInterstitialIsShownOnceWhenLoadedAndARequestWithoutOneIsDropped()
		{
			var host = Game.Start();
			Game.TutorialOff(host);
			host.Tap(MenuTests.MenuX, MenuTests.NewWorldY);
			host.Wait(4.5f);
			var ad = InterstitialAd.LastCreated;
			Assert.Contains("interstitial: showing (shown 1)", host.Screen());
			Assert.False(ad.IsLoaded);
			host.Tap(640, 700);
			host.Wait(2);
			Assert.Equal(1, ad.ShownCount);

			// The shown ad is used up: the next request finds none and is dropped, not retried.
			BackToMenuAndPlay();
			Assert.False(GameController.Scene.CanShowInterstital);
			host.Pause();
			host.Resume();
			Assert.True(ad.IsLoaded);
			host.Wait(2);
			Assert.Equal(1, ad.ShownCount);

			// A resume into play loaded one, so the next Play shows it.
			BackToMenuAndPlay();
			Assert.Equal(2, ad.ShownCount);
			Assert.False(ad.IsLoaded);

			void BackToMenuAndPlay()
			{
				host.Back();
				host.Wait(0.1f);
				host.Tap(MenuTests.MenuX, MenuTests.PlayY);
				host.Wait(1.1f);
			}
		}
	}
}
