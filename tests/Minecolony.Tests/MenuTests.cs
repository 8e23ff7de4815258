/*
 * Drives the menu screens through a test host that taps screen pixels and reads back a text dump
 * of the scene, where a button shows as label "caption" and the playing track as "music: ...". The
 * tests check the main menu's captions and track, toggling options and having the toggles survive
 * a Back and a restart through options.cfg in the save folder, the phone's Back key, and the
 * credits scrolling. Taps only land when the pixel constants match the buttons, so the options
 * buttons are tapped only after the Options tap has opened that screen.
 */
using System.IO;
using CocosSharp;
using Xunit;

namespace Minecolony.Tests
{
	/// <summary>The main menu, the options screen and the credits, as a person taps them.</summary>
	public class MenuTests
	{
		// Screen pixels (1280 x 720) of the menu's buttons and the options screen's.
		public const float MenuX = 599, PlayY = 272, NewWorldY = 380, OptionsY = 488, CreditsY = 596;
		/// <summary>
		/// These four are on the options screen, not the menu. The Music toggle sits on the same
		/// row as Sounds, at x 805.
		/// </summary>
		const float SoundsX = 450, SoundsY = 380, BackX = 620, BackY = 560;

		[Fact]
		public void StartShowsTheMenuWithItsMusic()
		{
			var screen = Game.Start().Screen();

			foreach (var caption in new[] { "Play", "New world", "Options", "Credits" })
			{
				Assert.Contains("label \"" + caption + "\"", screen);
			}
			Assert.Contains("music: Music/Jahzzar_-_06_-_Going_to", screen);
			Assert.True(GameController.Scene.Sky1.Visible);
			Assert.False(GameController.Scene.GamePlaying);
		}

		[Fact]
		public void OptionsToggleIsSavedOnBackAndReadAtTheNextStart()
		{
			var host = Game.Start();
			host.Tap(MenuX, OptionsY);
			var screen = host.Screen();
			foreach (var caption in new[] { "Sounds On", "Music On", "Tutorial On", "Back" })
			{
				Assert.Contains("label \"" + caption + "\"", screen);
			}
			Assert.DoesNotContain("label \"Play\"", screen);

			// A toggle only changes its caption's last word, so "Sounds On" reads "Sounds Off"
			// afterwards.
			host.Tap(SoundsX, SoundsY);
			Assert.Contains("label \"Sounds Off\"", host.Screen());

			// The saved file is checked only after Back and Stop, once the menu's Play caption is
			// showing again.
			host.Tap(BackX, BackY);
			host.Stop();
			Assert.Contains("label \"Play\"", host.Screen());
			Assert.True(File.Exists(Path.Combine(Game.Saves, "options.cfg")));

			// The restarted game's options object also reports sound effects off, so the value was
			// read from the file and not only shown on the label.
			var next = Game.Restart();
			next.Tap(MenuX, OptionsY);
			Assert.Contains("label \"Sounds Off\"", next.Screen());
			Assert.False(Utils.MC.Curr.Options.SoundEffects);
		}

		[Fact]
		public void MusicOffStopsTheMenuTrackAndThePhonesBackKeepsIt()
		{
			var host = Game.Start();
			host.Tap(MenuX, OptionsY);
			host.Tap(805, SoundsY);

			Assert.Contains("label \"Music Off\"", host.Screen());
			// With music off the audio engine holds no background track at all.
			Assert.Null(CCAudioEngine.SharedEngine.BackgroundMusic);

			// The phone's Back leaves the screen as its own Back button does.
			host.Back();
			host.Frame();
			host.Stop();
			var screen = host.Screen();
			Assert.Contains("label \"Play\"", screen);
			Assert.DoesNotContain("label \"Music Off\"", screen);

			var next = Game.Restart();
			// The restarted menu starts without its track, so the music setting was read before
			// the menu began playing.
			Assert.Contains("music: none", next.Screen());
			next.Tap(MenuX, OptionsY);
			Assert.Contains("label \"Music Off\"", next.Screen());
		}

		[Fact]
		public void CreditsScrollAndATapReturnsToTheMenu()
		{
			var host = Game.Start();
			host.Tap(MenuX, CreditsY);
			var screen = host.Screen();
			Assert.Contains("label \"Produced by\" at (640, 360)", screen);
			Assert.DoesNotContain("label \"Play\"", screen);

			// In ten seconds the "Produced by" label goes from y 360 to y 199, 161 pixels.
			host.Wait(10);
			Assert.Contains("label \"Produced by\" at (640, 199)", host.Screen());

			// A tap anywhere on the credits, here the screen centre, goes back to the menu and
			// removes every credits label.
			host.Tap(640, 360);
			screen = host.Screen();
			Assert.Contains("label \"Play\"", screen);
			Assert.DoesNotContain("Produced by", screen);
		}
	}
}
