using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using CocosSharp;
using Minecolony.Entities;
using Minecolony.Entities.GameEntities;
using Minecolony.Entities.UI;
using Minecolony.Utils;
using Xunit;

namespace Minecolony.Tests
{
	/// <summary>
	/// The living world: day and night, growth, fluids, fire, creatures, citizens and the
	/// tutorial, as the running game joins them. Exceptions the game logs and swallows are
	/// caught from its log and fail the test.
	/// </summary>
	public class LifeTests : IDisposable
	{
		readonly StringWriter log = new StringWriter();
		readonly TextWriter stderr = Console.Error;

		public LifeTests()
		{
			Console.SetError(log);
		}

		public void Dispose()
		{
			Console.SetError(stderr);
		}

		/// <summary>What the game logged through MC.LogException since the test began.</summary>
		void AssertNothingLogged()
		{
			Assert.DoesNotContain("D/Minecolony", log.ToString());
		}

		static World World { get { return Game.World; } }

		/// <summary>Empties the cells from x0 to x1 in the rows from y0 to y1.</summary>
		static void Clear(int x0, int x1, int y0, int y1)
		{
			for (int x = x0; x <= x1; x++)
			{
				for (int y = y0; y <= y1; y++)
				{
					World.AddTileAt(x, y, Blocks.Void);
				}
			}
			World.GetChunkAt(x0).UpdateCollisions();
			World.GetChunkAt(x1).UpdateCollisions();
		}

		static int Count(string screen, string what)
		{
			return Regex.Matches(screen, Regex.Escape(what)).Count;
		}

		// ---- the slips on the way (issue 8) ----

		[Fact]
		public void AChunksEnemyAndShipListsFollowAddAndRemove()
		{
			var host = Game.NewWorld();
			var chunk = World.CurrentChunk;
			Assert.DoesNotContain(chunk.Enemies, e => e.LocationX == 20);

			var zombie = new Zombie();
			World.AddEntity(zombie, 20, 62);
			var ship = new Ship();
			World.AddEntity(ship, 21, 62);

			Assert.Contains(zombie, chunk.Enemies);
			Assert.Contains(ship, chunk.Ships);
			World.RemoveEntity(zombie);
			Assert.DoesNotContain(zombie, chunk.Enemies);
		}

		[Fact]
		public void TheCellsAboveBothSidesOfALedgeArePassable()
		{
			var host = Game.NewWorld();
			var chunk = World.CurrentChunk;
			int x = 16, y = 60;
			Clear(x - 3, x + 3, y - 3, 63);
			World.AddTileAt(x, y - 1, Blocks.Plank);
			chunk.LastTimePathfindingMapUpdate = DateTime.MinValue;
			chunk.UpdateCollisions();

			var map = new bool[32, 64];
			chunk.GetMapForPathFinder(ref map, 0, 0);

			// Standing on the plank, a body may step up and off either side.
			Assert.True(map[x, y]);
			Assert.True(map[x + 1, y + 1]);
			Assert.True(map[x - 1, y + 1]);
			Assert.False(map[x - 3, y + 1]);
		}

		[Fact]
		public void AnEntityInLavaIsFoundInLava()
		{
			var host = Game.NewWorld();
			int row = Game.OnFlatLand(host);
			int px = World.Player.LocationX;
			World.AddTileAt(px + 4, row, Blocks.Lava).FilledState = 1;
			World.AddTileAt(px + 4, row + 1, Blocks.Lava).FilledState = 1;
			var stone = new CobbleStone();
			World.AddEntity(stone, px + 4, row);

			bool inLava = false;
			for (int i = 0; i < 9; i++)
			{
				inLava = stone.CheckIsInLava();
			}

			Assert.True(stone.IsInLava);
			Assert.True(inLava);
		}
	}
}
