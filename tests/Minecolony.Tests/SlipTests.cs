using System;
using System.IO;
using System.Linq;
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
			var (x, y) = Enumerable.Range(1, 9).SelectMany(i => Enumerable.Range(10, 20).Select(j => (i, j)))
				.First(c => chunk.solidVoidMap[c.i, c.j] && chunk.solidVoidMap[c.i, c.i]);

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
			var light = chunk.lightMap[3 * 32 + 5];
			Assert.NotNull(tile);
			Assert.NotNull(light);

			chunk.Dispose();

			Assert.Null(chunk.lightMap[3 * 32 + 5]);
		}

		[Serializable]
		public class Holder
		{
			public CCNode Node = new CCNode();
			public string Name = "kept";
		}

		[Fact]
		public void ASaveHoldingABareNodeReadsBack()
		{
			Game.Start();
			GameController.SaveObject(new Holder(), "holder.sav");
			Game.WaitForSaves();

			var holder = GameController.LoadObject("holder.sav") as Holder;

			Assert.NotNull(holder);
			Assert.Equal("kept", holder.Name);
			Assert.NotNull(holder.Node);
		}
	}
}
