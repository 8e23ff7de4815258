/*
 * Each test builds a fresh world or game, puts one tile, chunk or saved object into a given state,
 * and checks what the path map, light map, tile node or loaded object holds afterwards.
 */
using System;
using System.IO;
using CocosSharp;
using Minecolony.Entities;
using Xunit;

namespace Minecolony.Tests
{
	/// <summary>Places where the first commit gave a wrong result on a job's path.</summary>
	public class SlipTests
	{
		[Fact]
		public void ABackgroundWallClearsItsOwnCellForPathFinding()
		{
			Game.NewWorld();
			var world = Game.World;
			var chunk = world.CurrentChunk;
			// A solid cell (x, y) underground whose mirror cell (x, x) is solid too.
			int x = 5, y = 20;
			world.AddTileAt(x, y, Blocks.Stone);
			// The mirror cell is made solid too, so the test shows that only (x, y) is cleared and
			// not (x, x).
			world.AddTileAt(x, x, Blocks.Stone);
			chunk.UpdateCollisions();
			Assert.True(chunk.solidVoidMap[x, y]);

			world.CreateBackgroundTile(chunk, world.GetTileAt(x, y), x, y, true, Blocks.Plank);

			Assert.False(chunk.solidVoidMap[x, y]);
			Assert.True(chunk.solidVoidMap[x, x]);
		}

		[Fact]
		public void ADisposedChunkLetsGoOfTheLightOfItsTiles()
		{
			Game.NewWorld();
			var chunk = Game.World.CurrentChunk.LeftChunk;
			chunk.UpdateLightmap(true);
			Game.WaitForSaves();
			var tile = chunk.GetTileAt(chunk.GetWorldX(5), 3);
			// The light map is read row by row, 32 cells a row: index 3 * 32 + 5 is column 5 of
			// row 3.
			var light = chunk.lightMap[3 * 32 + 5];
			Assert.NotNull(tile);
			Assert.NotNull(light);

			chunk.Dispose();

			Assert.Null(chunk.lightMap[3 * 32 + 5]);
			// Collisions a chunk has not built yet are disposed too.
			new MapCollisions().Dispose();
		}

		[Fact]
		public void ATileDisposedAgainAfterItWasRedrawnGivesBackItsNode()
		{
			Game.NewWorld();
			var tile = Game.World.AddTileAt(10, 62, Blocks.Plank);
			// Drawing, disposing and drawing again gives the tile a second node, which the last
			// dispose must release.
			tile.Draw();
			tile.Dispose();
			tile.Draw();
			Assert.NotNull(tile.Node);

			tile.Dispose();

			Assert.Null(tile.Node);
		}

		[Serializable]
		public class Holder
		{
			/// <summary>
			/// A CCNode with no children, carried by a serializable holder beside a plain string.
			/// </summary>
			public CCNode Node = new CCNode();
			public string Name = "kept";
		}

		[Fact]
		public void ASaveHoldingABareNodeReadsBack()
		{
			Game.Start();
			GameController.SaveObject(new Holder(), "holder.sav");
			Game.WaitForSaves();

			// A null here would mean the file did not read back as a Holder.
			var holder = GameController.LoadObject("holder.sav") as Holder;

			Assert.NotNull(holder);
			Assert.Equal("kept", holder.Name);
			Assert.NotNull(holder.Node);
		}
	}
}
