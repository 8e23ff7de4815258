/*
 * Unit checks on the helpers under the game's jobs: converting pixels to 32-pixel tiles in
 * Location, PathFinder on a walkable grid, SimplexNoise ranges and seeding, and animation chains
 * read from the assets. Apart from the animation test, which needs XmlDeserializer's Activity set,
 * the tests run without a game host.
 */
using System;
using System.Linq;
using CocosSharp;
using Minecolony.ContentLoading;
using Minecolony.ContentLoading.Animations;
using Minecolony.ContentRuntime.Animations;
using Minecolony.Utils;
using Minecolony.Utils.Pathfinder;
using Xna = Microsoft.Xna.Framework;
using Xunit;

namespace Minecolony.Tests
{
	/// <summary>The rules of the classes the game's jobs rest on.</summary>
	public class UtilsTests
	{
		/// <summary>
		/// Each pixel goes to the nearest tile of 32 pixels, with a halfway pixel going up. 80 / 32
		/// = 2.5 gives 3, 16 / 32 = 0.5 gives 1, and -16 / 32 = -0.5 gives 0, while -16.5 is just
		/// past halfway and gives -1. GetLoc goes back the other way: tile 3, row 2 is (96, 64).
		/// </summary>
		[Theory]
		[InlineData(-16.5f, -1)]
		[InlineData(-16f, 0)]
		[InlineData(15.9f, 0)]
		[InlineData(16f, 1)]
		[InlineData(80f, 3)]
		public void LocationRoundsAPixelToTheTileWhoseCellHoldsIt(float pixel, int tile)
		{
			Assert.Equal(tile, Location.GetLocX(pixel));
			Assert.Equal(tile, new Location(new CCPoint(pixel, pixel)).Y);
			Assert.Equal(new CCPoint(32 * tile, 64), Location.GetLoc(tile, 2));
		}

		/// <summary>
		/// A width by height grid where true marks an open cell; every cell starts open.
		/// </summary>
		static bool[,] OpenMap(int width, int height)
		{
			var map = new bool[width, height];
			for (int x = 0; x < width; x++)
			{
				for (int y = 0; y < height; y++)
				{
					map[x, y] = true;
				}
			}
			return map;
		}

		[Fact]
		public void PathFinderGoesAroundAWallInWorldColumns()
		{
			// Column 5 is walled on rows 0 to 8, so row 9 is the only way through.
			var map = OpenMap(10, 10);
			for (int y = 0; y < 9; y++)
			{
				map[5, y] = false;
			}

			// The last argument, 100, is added to X on every point of the path; Y stays as it is.
			// The start cell (102, 0) is left out, and the path ends at (108, 0).
			var path = new PathFinder(new SearchParameters(new Xna.Point(2, 0), new Xna.Point(8, 0), map, 100)).FindPath();

			Assert.Equal(new Xna.Point(108, 0), path.Last());
			Assert.DoesNotContain(new Xna.Point(102, 0), path);
			Assert.Contains(path, p => p.X == 105 && p.Y == 9);
			// Each point, less the 100 added to X, falls on an open cell of the map.
			Assert.All(path, p => Assert.True(map[p.X - 100, p.Y]));
		}

		[Fact]
		public void PathFinderFindsNothingWhenWalledOff()
		{
			// With column 5 walled on every row the goal can't be reached, and FindPath returns an
			// empty list.
			var map = OpenMap(10, 10);
			for (int y = 0; y < 10; y++)
			{
				map[5, y] = false;
			}

			Assert.Empty(new PathFinder(new SearchParameters(new Xna.Point(2, 0), new Xna.Point(8, 0), map, 0)).FindPath());
		}

		[Fact]
		public void SimplexNoiseStaysInRangeAndFollowsItsSeed()
		{
			// Seed is static and applies to every later call. Raw values stay within -1 to 1 and
			// go past both 0.5 and -0.5, while Calc2D's grid is scaled to 0 to 255.
			SimplexNoise.Seed = 7;
			var first = Enumerable.Range(0, 2000).Select(i => SimplexNoise.Generate(i * 0.37f, i * 0.11f)).ToArray();
			Assert.All(first, n => Assert.InRange(n, -1f, 1f));
			Assert.Contains(first, n => n > 0.5f);
			Assert.Contains(first, n => n < -0.5f);
			var grid = SimplexNoise.Calc2D(32, 64, 0.05f);
			Assert.All(grid.Cast<float>(), n => Assert.InRange(n, 0f, 255f));

			// Going back to seed 7 repeats the first sequence exactly, while seed 8 gives a
			// different one.
			SimplexNoise.Seed = 8;
			var other = Enumerable.Range(0, 2000).Select(i => SimplexNoise.Generate(i * 0.37f, i * 0.11f)).ToArray();
			SimplexNoise.Seed = 7;
			var again = Enumerable.Range(0, 2000).Select(i => SimplexNoise.Generate(i * 0.37f, i * 0.11f)).ToArray();

			Assert.Equal(first, again);
			Assert.NotEqual(first, other);
		}

		[Fact]
		public void AnimationDataIsReadFromTheAssetsAndLoops()
		{
			// The deserializer's Activity is set before anything is read from the assets.
			XmlDeserializer.Self.Activity = new Android.App.Activity();
			var list = XmlDeserializer.Self.XmlDeserialize<AnimationChainListSave>(GConst.AnimationsPath + "playeranimations.achx");
			var walk = Animation.FromAnimationSave(list.AnimationChains.First(c => c.Name == "WalkRight"));

			Assert.True(walk.Frames.Count > 1);
			// The chain's length is the sum of its frame durations, to six decimal places.
			Assert.Equal(walk.Frames.Sum(f => f.Duration.TotalSeconds), walk.Duration.TotalSeconds, 6);
			var first = walk.Frames[0];
			// Frame lookup by time: zero gives the first frame, 1 ms past the first frame's
			// duration gives the second, and 1 ms past the full length wraps round to the first,
			// so the chain loops.
			Assert.Same(first, walk.GetAnimationFrameAtTime(TimeSpan.Zero));
			Assert.Same(walk.Frames[1], walk.GetAnimationFrameAtTime(first.Duration + TimeSpan.FromMilliseconds(1)));
			Assert.Same(first, walk.GetAnimationFrameAtTime(walk.Duration + TimeSpan.FromMilliseconds(1)));
			Assert.Equal(first.SourceRectangle, walk.GetRectangleAtTime(first));
		}
	}
}
