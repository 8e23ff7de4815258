/*
 * Runs the game on Android. OnCreate hides the system bars, finds the CCGameView in the Main
 * layout, starts loading a banner and an interstitial ad, and waits for the view's ViewCreated
 * event. LoadGame then starts GameController's scene and schedules an ad check. OnPause and
 * OnResume flip the scene's GamePlaying flag, which that check reads.
 */
using System;

using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Widget;
using Android.Views;
using Microsoft.Xna.Framework.Content;
using CocosSharp;
using Minecolony.Utils;
using Android.Gms.Ads;
using Minecolony;

namespace Minecolony
{
	public static class AdWrapper
	{
		public static InterstitialAd ConstructFullPageAdd(Android.Content.Context con, string UnitID)
		{
			return new InterstitialAd(con)
			{
				AdUnitId = UnitID
			};
		}
	
		/// <summary>
		/// Loads a new request into the ad and returns the same instance. OnCreate and OnResume
		/// both use it to load the interstitial again.
		/// </summary>
		public static InterstitialAd CustomBuild(this InterstitialAd ad)
		{
			var adRequestBuilder = new AdRequest.Builder();
			ad.LoadAd(adRequestBuilder.Build());
			return ad;
		}	
	}

		
	[Activity(Label = "Minecolony"
			, Icon = "@drawable/icon"
			, AlwaysRetainTaskState = true
			, LaunchMode = LaunchMode.SingleInstance
			, MainLauncher = true
			, Theme = "@style/Theme.Splash"
			, ScreenOrientation = ScreenOrientation.Landscape
			, ConfigurationChanges =  Android.Content.PM.ConfigChanges.ScreenSize | Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.KeyboardHidden | Android.Content.PM.ConfigChanges.Keyboard)]
	public class MainActivity : Activity
	{			
		private AdView adView;
		private InterstitialAd mInterstitialAd;
		
		protected override void OnCreate(Bundle bundle)
		{
			var decorView = this.Window.DecorView;
			var uiOptions = (int)decorView.SystemUiVisibility;
			uiOptions |= (int)SystemUiFlags.LowProfile;
			uiOptions |= (int)SystemUiFlags.Fullscreen;
			uiOptions |= (int)SystemUiFlags.HideNavigation;
			uiOptions |= (int)SystemUiFlags.Immersive;
			decorView.SystemUiVisibility = (Android.Views.StatusBarVisibility)uiOptions;

			MC.Curr.Activity = this;
			base.OnCreate(bundle);

			Minecolony.ContentLoading.XmlDeserializer.Self.Activity = this;

			// Marks uncaught Java-side exceptions as handled and logs them, so they do not end the
			// app.
			AndroidEnvironment.UnhandledExceptionRaiser += HandleAndroidException;

			SetContentView(Resource.Layout.Main);
			CCGameView gameView = (CCGameView)FindViewById(Resource.Id.GameView);

			CCTexture2D.DefaultIsAntialiased = false;
			CCLayer.DefaultCameraProjection = CCCameraProjection.Projection3D;

			var display = this.WindowManager.DefaultDisplay;
			Android.Graphics.Point point = new Android.Graphics.Point();
			display.GetSize(point);
			var screenWidth = point.X;

			ViewGroup.LayoutParams adParams = new ViewGroup.LayoutParams(screenWidth, 100);

			adView = (AdView)FindViewById(Resource.Id.adView);

			AdRequest.Builder builder = new AdRequest.Builder();
			
			mInterstitialAd = new InterstitialAd(this);
			mInterstitialAd.AdUnitId =  "ca-app-pub-XXXXXXXXXXXXXXXX/XXXXXXXXXX";

			adlistener adlistener = new adlistener();
			mInterstitialAd.AdListener = adlistener;
				
			// Starts loading early so the ad may be ready by the first check. LoadGame still tests
			// IsLoaded before calling Show.
			AdWrapper.CustomBuild(mInterstitialAd);

			AdRequest adRequest = builder.Build();
			adView.LoadAd(adRequest);

			//Now we are creating our view. We want to start our game 
			//once it has been created, so we have it call the LoadGame 
			//method.
			gameView.ViewCreated += LoadGame;

		}

		private void HandleAndroidException(object sender, RaiseThrowableEventArgs e)
		{
			e.Handled = true;
			Android.Util.Log.Debug("Minecolony", e.Exception.Message + " " + e.Exception.StackTrace);
		}

		/// <summary>
		/// The order matters: Initialize creates Scene, Run hands it to the director, and only then
		/// are Scene.Initialize and the schedule set up.
		/// </summary>
		private void LoadGame(object sender, EventArgs e)
		{			
			var view = sender as CCGameView;

			if(view != null)
			{
				GameController.Initialize(view);

				GameController.Run();

				GameController.Scene.Initialize();
				// Runs once a second, and t is the elapsed seconds. For example, from about the
				// fourth tick playTime is above 3 and every later tick updates the ads. Ad views
				// are Android views, so that work is posted to the UI thread.
				GameController.Scene.Schedule(t => {
					playTime += t;
					if(playTime > 3)
					{
						RunOnUiThread(()=>{
							if(GameController.Scene.GamePlaying)
							{
								adView.Visibility = ViewStates.Visible;
								adView.BringToFront();
								// Clearing the flag first allows one show each time the scene sets
								// it. If the ad has not loaded yet, that chance is lost.
								if (GameController.Scene.CanShowInterstital)
								{
									GameController.Scene.CanShowInterstital = false;
									if (mInterstitialAd.IsLoaded)
									{
										mInterstitialAd.Show();
									}
								}
							}
							else
							{
								adView.Visibility = ViewStates.Gone;
							}
						});
					}
			
				}, 1f);
			}
		}


		/// <summary>
		/// Seconds since the schedule in LoadGame began. Nothing in this class resets it.
		/// </summary>
		float playTime;
		public override void OnBackPressed()
		{
			RunOnUiThread(() =>
			{
				GameController.Scene.BackToMenu();
			});
		}

		protected override void OnPause ()
		{
			base.OnPause ();

			if (CCAudioEngine.SharedEngine != null)
			{
				CCAudioEngine.SharedEngine.PauseBackgroundMusic();
			}

			if(GameController.Scene != null)
			{
				// With GamePlaying false, the next ad check hides the banner.
				GameController.Scene.GamePlaying = false;
			}
			
		}

		protected override void OnResume()
		{
			base.OnResume ();

			if (CCAudioEngine.SharedEngine != null)
			{
				CCAudioEngine.SharedEngine.ResumeBackgroundMusic();
			}
			if(GameController.Scene != null)
			{
				// Play restarts only if the scene allows it or Sky1 is hidden. The interstitial is
				// then reloaded for a later show.
				if(GameController.Scene.CanResume || !GameController.Scene.Sky1.Visible)
				{
					GameController.Scene.GamePlaying = true;
					GameController.Scene.CenterCameraAroundPlayer();
					AdWrapper.CustomBuild(mInterstitialAd);
				}
			}
			
		}
	}
}
