using System;
using System.IO;
using Minecolony.Example;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Minecolony.Tests
{
	/// <summary>Starts the game as the example host does, with HOME in a fresh folder.</summary>
	public static class Game
	{
		public static Host Start()
		{
			var home = Path.Combine(Path.GetTempPath(), "minecolony-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(home);
			Environment.SetEnvironmentVariable("HOME", home);
			return Restart();
		}

		/// <summary>A new start of the program, with the saves of the one before.</summary>
		public static Host Restart()
		{
			// A new process starts with none of the last one's work on the pool still running.
			WaitForSaves();
			Utils.MC.Curr.World = null;
			var host = new Host();
			host.Start();
			return host;
		}

		// Screen pixels of the controls while playing.
		public const float LeftPadX = 160, LeftPadY = 528, RightPadX = 1040, RightPadY = 528;

		/// <summary>Turns the tutorial off on the options screen, as a person would.</summary>
		public static void TutorialOff(Host host)
		{
			host.Tap(MenuTests.MenuX, MenuTests.OptionsY);
			host.Tap(625, 496);
			host.Tap(620, 560);
		}

		/// <summary>A new world from the menu, without the tutorial, once its first interstitial is closed.</summary>
		public static Host NewWorld()
		{
			var host = Start();
			TutorialOff(host);
			host.Tap(MenuTests.MenuX, MenuTests.NewWorldY);
			host.Wait(4.5f);
			host.Tap(640, 700);
			return host;
		}

		/// <summary>Waits until the saves the game queued are written.</summary>
		public static void WaitForSaves()
		{
			new Host().Stop();
		}

		public static Entities.World World { get { return Utils.MC.Curr.World; } }

		/// <summary>
		/// Lays a floor above the land, nine columns wide with room above it, and puts the player on
		/// it: the land is random, the test's footing is not. Returns the row the player stands in.
		/// </summary>
		public static int OnFlatLand(Host host, Entities.Blocks floor = Entities.Blocks.Plank)
		{
			var world = World;
			for (int x0 = -28; x0 < 50; x0 += 4)
			{
				int top = 0;
				for (int x = x0 - 1; x <= x0 + 7; x++)
				{
					top = Math.Max(top, world.GetHeightAt(x));
				}
				if (top > 58)
				{
					continue;
				}
				for (int x = x0 - 1; x <= x0 + 7; x++)
				{
					world.AddTileAt(x, top + 1, floor);
					// Clears what grows above the floor (a tree may stand there).
					for (int y = top + 2; y < top + 7; y++)
					{
						world.AddTileAt(x, y, Entities.Blocks.Void);
					}
				}
				world.GetChunkAt(x0 - 1).UpdateCollisions();
				world.GetChunkAt(x0 + 7).UpdateCollisions();
				world.Player.Node.Position = new CocosSharp.CCPoint(x0 * 32, (top + 2) * 32 + 8);
				host.Wait(1);
				return top + 2;
			}
			throw new InvalidOperationException("no room above the land");
		}

		/// <summary>Holds the left pad pushed by (dx, dy) pixels for the given seconds.</summary>
		public static void HoldLeftPad(Host host, float dx, float dy, float seconds)
		{
			host.Press((LeftPadX, LeftPadY));
			host.Move((LeftPadX + dx, LeftPadY + dy));
			host.Wait(seconds);
			host.Release();
		}

		/// <summary>Where the game saves: the Personal folder, $HOME/Documents here.</summary>
		public static string Saves { get { return Environment.GetFolderPath(Environment.SpecialFolder.Personal); } }
	}
}
