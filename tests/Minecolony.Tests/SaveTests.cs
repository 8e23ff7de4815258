/*
 * Checks that a world survives saving and loading and that the save files resist damage.
 * DigBesideThePlayer makes the world different from a fresh one: a dug-out cell and one more dirt
 * block. Leaving play with Back then Frame then Stop writes GConst.SavegameFile in Game.Saves, and
 * Play continues either the same World object or, after Game.Restart, one read back from disk.
 * Further tests cover the autosave, pause and resume, recovery from the .bak copy, and
 * GameController.SaveObject and LoadObject called directly. Each write is awaited with
 * Game.WaitForSaves before the file is checked or read.
 */
using System;
using System.IO;
using System.Linq;
using Minecolony.Entities;
using Minecolony.Entities.GameEntities;
using Minecolony.Utils;
using Xunit;

namespace Minecolony.Tests
{
	/// <summary>Save, continue, back to the menu, pause and resume.</summary>
	public class SaveTests
	{
		/// <summary>
		/// The world's save file in the test save folder; its backup is this path plus ".bak".
		/// </summary>
		static string SaveFile { get { return Path.Combine(Game.Saves, GConst.SavegameFile); } }

		/// <summary>
		/// A cell with no tile reads as Void, the same value a dug-out cell gives.
		/// </summary>
		static Blocks TypeAt(World world, int x, int y)
		{
			var tile = world.GetTileAt(x, y);
			return tile == null ? Blocks.Void : tile.TileType;
		}

		/// <summary>
		/// Dirt blocks are found by matching ItemType against DirtBlock's full type name; with no
		/// such item the count is 0.
		/// </summary>
		static int DirtBlocks(World world)
		{
			var item = world.Inventory.Items.FirstOrDefault(it => it.ItemType == typeof(DirtBlock).ToString());
			return item == null ? 0 : item.Count;
		}

		/// <summary>
		/// A new world whose player digs the dirt block beside it with the right pad and picks it
		/// up; returns its cell and the dirt blocks then held.
		/// </summary>
		static (Example.Host host, int x, int y, int dirt) DigBesideThePlayer()
		{
			// The dirt block goes one column right of the player, on the row Build.Start reports.
			var host = Build.Start(out int row);
			var world = Game.World;
			int x = world.Player.LocationX + 1;
			Build.SetTile(x, row, Blocks.Dirt);
			int before = DirtBlocks(world);

			// The right pad is held at offset (100, 0) until the cell is empty and the dirt count
			// has grown, with 15 as the limit. RealTime is then set to false for the callers'
			// later waits.
			Build.Dig(host, 100, 0, () => TypeAt(world, x, row) == Blocks.Void && DirtBlocks(world) > before, 15);
			host.RealTime = false;
			Assert.Equal(Blocks.Void, TypeAt(world, x, row));
			Assert.Equal(before + 1, DirtBlocks(world));
			return (host, x, row, before + 1);
		}

		[Fact]
		public void BackSavesAndPlayContinuesTheSameWorld()
		{
			var (host, x, y, dirt) = DigBesideThePlayer();
			var world = Game.World;

			host.Back();
			host.Frame();
			host.Stop();
			// The hour is read after Stop, so the one-second wait at the menu must leave the world
			// clock unchanged.
			var hour = world.TimeHour;
			var screen = host.Screen();
			Assert.Contains("label \"Play\"", screen);
			Assert.DoesNotContain("sprite heart.png", screen);
			Assert.Contains("music: Music/Jahzzar_-_06_-_Going_to", screen);
			Assert.False(GameController.Scene.GamePlaying);
			Assert.True(File.Exists(SaveFile));
			host.Wait(1);
			Assert.Equal(hour, world.TimeHour);

			// Play from the menu picks up the very same World object without reading the file.
			host.Tap(MenuTests.MenuX, MenuTests.PlayY);
			Assert.Same(world, Game.World);
			Assert.True(GameController.Scene.GamePlaying);
			Assert.Equal(Blocks.Void, TypeAt(world, x, y));
			Assert.Equal(dirt, DirtBlocks(world));
			screen = Build.ScreenWith(host, "sprite entities:DirtBlock at (280, 80)");
			Assert.Contains("sprite heart.png", screen);
			// On the strip beside the hammer, not only in the player's hand.
			Assert.Contains("sprite entities:DirtBlock at (280, 80)", screen);
			Assert.DoesNotContain("label \"Play\"", screen);
		}

		[Fact]
		public void PlayAfterARestartLoadsTheSavedWorld()
		{
			// The player's position and the hour are taken before Back, to compare with the world
			// loaded after the restart.
			var (host, x, y, dirt) = DigBesideThePlayer();
			var world = Game.World;
			var player = world.Player.Node.Position;
			var hour = world.TimeHour;
			host.Back();
			host.Frame();
			host.Stop();

			// After Restart, Play reads the file into a new World object, so the checks compare
			// values and not identity.
			var next = Game.Restart();
			next.Tap(MenuTests.MenuX, MenuTests.PlayY);
			// The inventory strip is rebuilt on a pool thread, as on a phone, in real time.
			next.RealTime = true;
			next.Wait(2);

			var loaded = Game.World;
			Assert.NotSame(world, loaded);
			Assert.True(GameController.Scene.GamePlaying);
			Assert.Equal(Blocks.Void, TypeAt(loaded, x, y));
			// The tile under the dug cell must still be solid after loading.
			Assert.True(loaded.GetTileAt(x, y - 1).IsSolid);
			Assert.Equal(dirt, DirtBlocks(loaded));
			// Loading allows some drift: under 0.1 of an hour ahead on the clock, and at most 32
			// pixels, one tile, sideways for the player.
			Assert.InRange(loaded.TimeHour - hour, 0, 0.1f);
			Assert.InRange(loaded.Player.Node.PositionX - player.X, -32, 32);
			var screen = Build.ScreenWith(next, "sprite entities:Crafting");
			Assert.Contains("sprite heart.png", screen);
			Assert.Contains("sprite entities:Crafting", screen);
			Assert.Contains("sprite player:", screen);

			// The hammer opens the crafting panel in the continued game.
			Build.OpenCrafting(next);
			Assert.True(loaded.Inventory.CraftingUI.Node.Visible);
		}

		[Fact]
		public void AutosaveWritesTheWorldWhilePlaying()
		{
			// A new world has not yet been written to disk.
			var host = Game.NewWorld();
			Assert.False(File.Exists(SaveFile));

			// Four short of the autosave period is enough for a save to happen. WaitForSaves lets
			// the write finish before the check.
			host.Wait(GConst.SavegameFrequency - 4);
			Game.WaitForSaves();
			Assert.True(File.Exists(SaveFile));
		}

		[Fact]
		public void PauseStopsPlayAndResumeContinuesIt()
		{
			var host = Game.NewWorld();
			var world = Game.World;

			// While paused, two seconds pass with no change in the world's hour and play stopped;
			// after Resume the same two seconds move the clock on.
			host.Pause();
			var hour = world.TimeHour;
			host.Wait(2);
			Assert.Equal(hour, world.TimeHour);
			Assert.False(GameController.Scene.GamePlaying);

			host.Resume();
			host.Wait(2);
			Assert.True(GameController.Scene.GamePlaying);
			Assert.True(world.TimeHour > hour);
		}

		[Fact]
		public void PauseAtTheMenuStaysAtTheMenu()
		{
			// Pause then Resume at the menu must not start a game.
			var host = Game.Start();
			host.Pause();
			host.Resume();
			host.Wait(1);

			Assert.False(GameController.Scene.GamePlaying);
			Assert.Contains("label \"Play\"", host.Screen());
		}

		[Fact]
		public void ADamagedSaveContinuesFromItsBackup()
		{
			// Two rounds of Back, Frame and Stop with a Play between them write the save twice.
			// The second write leaves the first as .bak.
			var host = Game.NewWorld();
			var world = Game.World;
			host.Back();
			host.Frame();
			host.Stop();
			// A second save keeps the first as .bak.
			host.Tap(MenuTests.MenuX, MenuTests.PlayY);
			host.Back();
			host.Frame();
			host.Stop();
			Assert.True(File.Exists(SaveFile + ".bak"));
			// Three bytes replace the main save, so only the backup can still be loaded.
			File.WriteAllBytes(SaveFile, new byte[] { 1, 2, 3 });

			var next = Game.Restart();
			next.Tap(MenuTests.MenuX, MenuTests.PlayY);

			Assert.True(GameController.Scene.GamePlaying);
			// The same seed as the first world shows the game came from the backup rather than
			// from a new world.
			Assert.Equal(world.Seed, Game.World.Seed);
		}

		[Fact]
		public void SaveObjectKeepsThePreviousFileAndLoadObjectRecoversOnlyWorlds()
		{
			// The game is started and stopped once first, so that GameController's save folder is
			// ready. A missing file loads as null.
			Game.Start().Stop();
			Assert.Null(GameController.LoadObject("missing.sav"));

			// The second save replaces the first, and the earlier content is kept aside as the
			// backup.
			GameController.SaveObject("first", "world2.sav");
			Game.WaitForSaves();
			GameController.SaveObject("second", "world2.sav");
			Game.WaitForSaves();
			Assert.Equal("second", GameController.LoadObject("world2.sav"));

			// A coloured light reads back in its colour.
			GameController.SaveObject(new Light(new CocosSharp.CCColor3B(255, 190, 0), 255), "light.sav");
			Game.WaitForSaves();
			var color = ((Light)GameController.LoadObject("light.sav")).LightColor;
			Assert.Equal((255, 190, 0), (color.R, color.G, color.B));

			// One stray byte in the .sav file makes LoadObject fall back to the previous content,
			// "first".
			File.WriteAllBytes(Path.Combine(Game.Saves, "world2.sav"), new byte[] { 9 });
			Assert.Equal("first", GameController.LoadObject("world2.sav"));

			// A .cfg file gets no such fallback: even after two saves, a damaged one reads as
			// null.
			GameController.SaveObject("third", "other.cfg");
			GameController.SaveObject("fourth", "other.cfg");
			Game.WaitForSaves();
			File.WriteAllBytes(Path.Combine(Game.Saves, "other.cfg"), new byte[] { 9 });
			Assert.Null(GameController.LoadObject("other.cfg"));
		}
	}
}
