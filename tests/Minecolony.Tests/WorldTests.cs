/*
 * Builds new worlds through Game.NewWorld and checks the result mostly by counting entries in the
 * screen dump. The tests also call chunk generation directly, walk and raise the player with the
 * left pad, move into new chunks, pinch to zoom and respawn after death. Player and world
 * positions are in pixels, at 32 per tile, and the pad and pinch inputs are screen pixels sent
 * through the host.
 */
using System.Linq;
using System.Text.RegularExpressions;
using CocosSharp;
using Minecolony.Utils;
using Xunit;

namespace Minecolony.Tests
{
	/// <summary>A new world: the land, the player, the HUD, moving around and new land.</summary>
	public class WorldTests
	{
		/// <summary>
		/// The text is escaped, so dots and brackets count literally and not as a pattern.
		/// </summary>
		static int Count(string screen, string what)
		{
			return Regex.Matches(screen, Regex.Escape(what)).Count;
		}

		[Fact]
		public void NewWorldShowsTheLandThePlayerAndTheHud()
		{
			var host = Game.NewWorld();
			var screen = Build.ScreenWith(host, "sprite entities:Crafting");

			Assert.True(GameController.Scene.GamePlaying);
			Assert.False(GameController.Scene.Sky1.Visible);
			Assert.Contains("sprite entities:Crafting", screen);
			// The HUD shows ten hearts, two dPad sprites, the dig button, the player and more than
			// 20 block sprites.
			Assert.Equal(10, Count(screen, "sprite heart.png"));
			Assert.Equal(2, Count(screen, "sprite dPad.png"));
			Assert.Contains("sprite digAction.png", screen);
			Assert.Contains("sprite player:", screen);
			Assert.True(Count(screen, "Block.png") > 20);
			Assert.DoesNotContain("label \"Play\"", screen);
			// Play starts one of two tracks, either of which passes.
			Assert.Matches("music: Music/Jahzzar_-_(10_-_Vanlig|07_-_Solitude)", screen);

			var world = Game.World;
			// Chunks on both sides of the start exist at once, and every active chunk has finished
			// its fluids, trees, underground fill and treasures.
			Assert.NotNull(world.GetChunkAtChunkX(-1));
			Assert.NotNull(world.GetChunkAtChunkX(1));
			Assert.True(world.ActiveChunks.All(c => c.InitialFluidsFill && c.InitialTreeGrowthDone && c.InitialUndergroundStuffAdded && c.InitialTreasuresAdded));

			// With the screen controller (saved options may hold it) the pads stay hidden.
			MC.Curr.Options.ControllerType = Entities.UI.ControllerType.Standard;
			host.Frame();
			Assert.Equal(0, Count(host.Screen(), "sprite dPad.png"));
		}

		[Fact]
		public void TheDeepRowsGetStoneForDiamonds()
		{
			Game.Start();
			// Mountains put stone from row 34 up; the diamonds grow on stone below row 16.
			bool deepStone = false;
			for (int x = 0; x < 20 && !deepStone; x++)
			{
				// Up to 20 chunks are generated directly. The index range 32 to 639 covers rows 1
				// to 19, at 32 cells a row, and holding stone anywhere there passes.
				var chunk = new Entities.Chunk(x);
				chunk.GenerateChunk(1, false);
				deepStone = Enumerable.Range(32, 19 * 32).Any(i => chunk.Map[i] == (byte)Entities.Blocks.Stone);
			}

			Assert.True(deepStone);
		}

		[Fact]
		public void TheLeftPadWalksThePlayerAndTheLandScrolls()
		{
			var host = Game.NewWorld();
			// One second on the pad at offset (100, 0) must carry the player more than 64 pixels,
			// two tiles, to the right on flat land, with its height unchanged.
			Game.OnFlatLand(host);
			var player = Game.World.Player;
			var startX = player.Node.PositionX;
			var startY = player.Node.PositionY;
			var worldNodeX = Game.World.Node.PositionX;

			Game.HoldLeftPad(host, 100, 0, 1);

			Assert.True(player.Node.PositionX > startX + 64, "walked " + (player.Node.PositionX - startX));
			Assert.Equal(startY, player.Node.PositionY, 0);
			// The world moves the other way, keeping the player where it started (within a frame's step).
			Assert.InRange(Game.World.Node.PositionX - (worldNodeX - (player.Node.PositionX - startX)), -8, 8);

			startX = player.Node.PositionX;
			// Half a second at (-100, 0) must walk it back more than one tile.
			Game.HoldLeftPad(host, -100, 0, 0.5f);
			Assert.True(player.Node.PositionX < startX - 32);

			// Let go anywhere, the knob comes back to the very centre.
			Game.HoldLeftPad(host, 30, 30, 0.2f);
			host.Wait(1);
			Assert.Equal(0, MC.Curr.TouchScreen.DPadLeft.HorizontalRatio);
			Assert.Equal(0, MC.Curr.TouchScreen.DPadLeft.VerticalRatio);
		}

		[Fact]
		public void PushingTheLeftPadUpRaisesThePlayer()
		{
			var host = Game.NewWorld();
			Game.OnFlatLand(host);
			var player = Game.World.Player;
			Assert.True(player.IsOnGround);
			var startY = player.Node.PositionY;
			var highest = startY;

			// Moving the touch 100 pixels up the screen pushes the pad up. The highest Y over 30
			// frames must beat the start by more than 16 pixels, half a tile.
			host.Press((Game.LeftPadX, Game.LeftPadY));
			host.Move((Game.LeftPadX, Game.LeftPadY - 100));
			for (int i = 0; i < 30; i++)
			{
				host.Frame();
				highest = System.Math.Max(highest, player.Node.PositionY);
			}
			host.Release();

			Assert.True(highest > startY + 16, "rose " + (highest - startY));
		}

		[Fact]
		public void EnteringTheNextChunkBringsNewLandLinkedBothWays()
		{
			var host = Game.NewWorld();
			var world = Game.World;
			Assert.Null(world.GetChunkAtChunkX(2));

			// Pixel (1280, 2016) is tile (40, 63). Column 40 is in chunk 1, and chunk 1 must
			// become current within one frame.
			world.Player.Node.Position = new CCPoint(40 * 32, 63 * 32);
			host.Frame();

			var chunk1 = world.GetChunkAtChunkX(1);
			var chunk2 = world.GetChunkAtChunkX(2);
			Assert.Same(chunk1, world.CurrentChunk);
			Assert.NotNull(chunk2);
			// The new chunk is linked in both directions, already loaded and filled, and its node
			// is added to the world's node.
			Assert.Same(chunk2, chunk1.RightChunk);
			Assert.Same(chunk1, chunk2.LeftChunk);
			Assert.True(chunk2.ChunkLoaded);
			Assert.True(chunk2.InitialFluidsFill && chunk2.InitialTreeGrowthDone);
			Assert.Contains(chunk2.Node, world.Node.Children);
		}

		[Fact]
		public void PinchZoomsWithinItsBoundsAndTheCameraFollows()
		{
			var host = Game.NewWorld();
			var touchScreen = MC.Curr.TouchScreen;
			var camera = Game.World.GameplayLayer.Camera;
			// The zoom starts at 412, giving a camera width of 600 × 412 / 512 ≈ 482.8 world
			// pixels, centred on the player's start.
			Assert.Equal(412, touchScreen.CurrentZoom);
			Assert.Equal(600 * 412 / 512f, camera.OrthographicViewSizeWorldspace.Width, 2);
			Assert.Equal(new CCPoint(Game.World.PlayerInitialPositionX, Game.World.PlayerInitialPositionY), camera.CenterInWorldspace);

			// Fingers moving from 100 to 140 pixels apart lower the zoom by 50, to 362. At 700
			// apart it stops at 312, the lower bound, giving a width of 365.625. Bringing them to
			// 20 and then 1 pixel apart brings it up to 512, the upper bound.
			host.Press((600, 300), (700, 300));
			host.Move((580, 300), (720, 300));
			Assert.Equal(362, touchScreen.CurrentZoom);
			host.Move((300, 300), (1000, 300));
			Assert.Equal(312, touchScreen.CurrentZoom);
			Assert.Equal(600 * 312 / 512f, Game.World.GameplayLayer.Camera.OrthographicViewSizeWorldspace.Width, 2);
			host.Move((640, 300), (660, 300));
			host.Move((650, 300), (651, 300));
			host.Release();

			Assert.InRange(touchScreen.CurrentZoom, 312, 512);
			Assert.Equal(512, touchScreen.CurrentZoom);
		}

		[Fact]
		public void APlayerWithNoHpRespawnsOnTheSurfaceWithTenHearts()
		{
			// HP 0 at tile (20, 10), deep underground. A single frame must respawn the player with
			// 10 HP, in columns 0 to 31, on top of the surface and at row 35 or higher.
			var host = Game.NewWorld();
			var world = Game.World;
			world.Player.HP = 0;
			world.Player.Node.Position = new CCPoint(20 * 32, 10 * 32);

			host.Frame();

			var player = world.Player;
			Assert.Equal(10, player.HP);
			Assert.InRange(player.LocationX, 0, 31);
			Assert.True(player.LocationY >= 35);
			Assert.Equal(world.GetHeightAt(player.LocationX) + 1, player.LocationY);
			Assert.Equal(10, Regex.Matches(host.Screen(), "sprite heart.png").Count);

			// Dying far from the start while falling at the cap, the new life doesn't keep the fall;
			// tried at a few moments, as the collisions near the player are gathered every 17 frames.
			// The start's columns get planks on top, so no water there sinks the player.
			for (int x = 0; x <= 2; x++)
			{
				// The planks raise the surface in columns 0 to 2, and UpdateCollisions on chunk 0
				// makes the new tiles solid at once.
				world.AddTileAt(x, world.GetHeightAt(x) + 1, Entities.Blocks.Plank);
			}
			world.GetChunkAt(0).UpdateCollisions();
			// Each attempt takes the player across columns 8 to 104 at 0.1 s a step, then waits 0,
			// 0.05 and so on up to 0.2 s extra, so the death lands at different points of the
			// collision cycle. It then dies at full falling speed, and after 1.5 s the player must
			// be standing on the surface.
			for (int attempt = 0; attempt < 5; attempt++)
			{
				for (int x = 8; x <= 104; x += 8)
				{
					player.Node.Position = new CCPoint(x * 32, (world.GetHeightAt(x) + 1) * 32 + 8);
					host.Wait(0.1f);
				}
				host.Wait(attempt * 0.05f);
				player.VelocityY = GConst.MaxFallingSpeed;
				player.HP = 0;
				host.Frame();
				host.Wait(1.5f);
				Assert.Equal(world.GetHeightAt(player.LocationX) + 1, player.LocationY);
			}
		}
	}
}
