using System;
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
	/// tutorial, as the running game joins them.
	/// </summary>
	public class LifeTests
	{
		static World World { get { return Game.World; } }

		/// <summary>Empties the cells from x0 to x1 in the rows from y0 to y1.</summary>
		static void Clear(int x0, int x1, int y0, int y1)
		{
			Fill(x0, x1, y0, y1, Blocks.Void);
		}

		/// <summary>Puts the block in the cells from x0 to x1 in the rows from y0 to y1.</summary>
		static void Fill(int x0, int x1, int y0, int y1, Blocks block)
		{
			for (int x = x0; x <= x1; x++)
			{
				for (int y = y0; y <= y1; y++)
				{
					World.AddTileAt(x, y, block);
				}
			}
			World.GetChunkAt(x0).UpdateCollisions();
			World.GetChunkAt(x1).UpdateCollisions();
		}

		/// <summary>The chunks of the columns look for saplings, dirt and grass again at their next pass.</summary>
		static void LookAgain(params int[] columns)
		{
			foreach (var x in columns)
			{
				typeof(Chunk).GetField("lastTimeTreeLocationUpdated", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
					.SetValue(World.GetChunkAt(x), DateTime.MinValue);
			}
		}

		/// <summary>
		/// Path maps are rebuilt at most every 5 to 10 s of real time; the footing a test has just
		/// built goes into them now, as it would a few seconds later.
		/// </summary>
		static void FreshPathMaps()
		{
			foreach (var chunk in World.ActiveChunks)
			{
				chunk.LastTimePathfindingMapUpdate = DateTime.MinValue;
			}
			var maps = (System.Collections.IList)typeof(World).GetField("pathFindingMaps", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(World);
			maps.Clear();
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
			// Column x - 3 is passable only beside a standable cell of x - 4: both are cleared.
			Clear(x - 4, x + 4, GConst.GroundLevel, 63);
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

		// ---- day and night ----

		[Theory]
		[InlineData(4f, false, true)]
		[InlineData(12f, true, false)]
		[InlineData(20.5f, true, true)]
		[InlineData(22f, false, true)]
		public void TheSunShowsByDayAndTheMoonByNight(float hour, bool sun, bool moon)
		{
			var host = Game.NewWorld();
			World.TimeHour = hour;
			host.Wait(1.1f);

			Assert.Equal(sun, World.Sky.Sun.Node.Visible);
			Assert.Equal(moon, World.Sky.Moon.Node.Visible);
		}

		[Fact]
		public void TheHourAdvancesByTimeScaleAndWrapsAt24()
		{
			var host = Game.NewWorld();
			World.TimeHour = 23.95f;
			host.Wait(MC.Curr.TimeScale * 0.1f);

			Assert.InRange(World.TimeHour, 0f, 0.1f);
		}

		[Fact]
		public void NightDarkensTheWorldAndPlaysItsTrackAndSounds()
		{
			var host = Game.NewWorld();
			Game.OnFlatLand(host);
			Assert.Contains("music: Music/Jahzzar_-_10_-_Vanlig", host.Screen());
			Assert.True(World.SunLightValue > 200);

			var effects = CCAudioEngine.SharedEngine.EffectsPlayed;
			effects.Clear();
			World.TimeHour = 19.5f;
			host.Frame();
			Assert.Contains("Sounds/97788__cgeffex__cricket-chirping", effects);

			World.TimeHour = 22;
			MC.Curr.StopMusic();
			host.Wait(1.1f);
			Assert.Equal(40, World.SunLightValue);
			Assert.Contains("music: Music/Jahzzar_-_07_-_Solitude", host.Screen());
			Assert.Contains("sprite moon.png", host.Screen());

			effects.Clear();
			World.TimeHour = 5.6f;
			host.Frame();
			Assert.Contains(effects, e => Regex.IsMatch(e, "Sounds/(134049__setuniman__cock-and-hen|43382__agfx__rooster-chicken-calls-2)"));
		}

		[Fact]
		public void ATorchLightsItsSurroundingsAtNight()
		{
			var host = Game.NewWorld();
			int row = Game.OnFlatLand(host);
			int px = World.Player.LocationX;
			World.AddTileAt(px + 4, row, Blocks.Plank);
			World.GetChunkAt(px).UpdateCollisions();
			World.TimeHour = 22;
			host.RealTime = true;
			host.Wait(2.2f);
			Assert.True(World.GetLightAt(px + 3, row).LightValue < 70);

			Assert.True(new Torch().Attach(World.GetTileAt(px + 4, row), Direction.Left));
			host.Wait(1.2f);

			Assert.True(World.GetLightAt(px + 3, row).LightValue > 150);
			Assert.True(World.GetLightAt(px + 3, row + 1).LightValue > World.GetLightAt(px + 7, row + 3).LightValue);
		}

		[Fact]
		public void ALightBlendedWithAWeakerOneKeepsMostOfItsColour()
		{
			var red = new Light(new CCColor3B(255, 0, 0), 200);
			red.Blend(new Light(new CCColor3B(0, 0, 255), 50), null);

			Assert.True(red.LightColor.R > red.LightColor.B);
		}

		// ---- growth, fluids, fire ----

		[Fact]
		public void SaplingsGrowIntoTrees()
		{
			var host = Game.NewWorld();
			int row = Game.OnFlatLand(host);
			int px = World.Player.LocationX;
			Clear(px - 1, px + 7, row, row + 2);
			for (int x = px - 1; x <= px + 7; x++)
			{
				for (int y = row; y <= row + 2; y++)
				{
					World.AddTileAt(x, y, Blocks.TreeSapling);
				}
			}
			// The chunk looks for saplings again at its next growth pass, as 15 s after the last look.
			LookAgain(px);

			host.Wait(51);
			host.Stop();

			// A sapling's leaf grows in the cell above it, pushed up as the trunk grows on: the two
			// cleared rows above the saplings count too.
			var grown = Enumerable.Range(px - 1, 9).SelectMany(x => Enumerable.Range(row, Math.Min(5, 64 - row)).Select(y => World.GetTileAt(x, y).TileType)).ToList();
			Assert.Contains(Blocks.Trunk, grown);
			Assert.Contains(Blocks.Leafes, grown);
		}

		[Fact]
		public void BareDirtGrowsGrassAndCoveredGrassTurnsBackToDirt()
		{
			var host = Game.NewWorld();
			int row = Game.OnFlatLand(host, Blocks.Dirt);
			int px = World.Player.LocationX;
			Func<int> grass = () => Enumerable.Range(px - 1, 9).FirstOrDefault(x => World.GetTileAt(x, row - 1).TileType == Blocks.Grass, int.MinValue);
			LookAgain(px - 1, px + 7);
			for (int i = 0; i < 20 && grass() == int.MinValue; i++)
			{
				host.Wait(10);
			}
			int x0 = grass();
			Assert.NotEqual(int.MinValue, x0);

			World.AddTileAt(x0, row, Blocks.Plank);
			LookAgain(x0);
			// Covered grass turns back on about one growth pass in four; 20 passes were seen to fall short.
			for (int i = 0; i < 40 && World.GetTileAt(x0, row - 1).TileType == Blocks.Grass; i++)
			{
				host.Wait(10);
			}
			Assert.Equal(Blocks.Dirt, World.GetTileAt(x0, row - 1).TileType);
		}

		[Fact]
		public void WaterFlowsIntoADugHole()
		{
			var host = Game.NewWorld();
			int row = Game.OnFlatLand(host);
			int px = World.Player.LocationX;
			World.AddTileAt(px + 4, row, Blocks.Plank);
			World.AddTileAt(px + 6, row, Blocks.Plank);
			World.AddTileAt(px + 5, row, Blocks.Water).FilledState = 1;
			World.AddTileAt(px + 5, row - 2, Blocks.Plank);
			World.GetChunkAt(px).UpdateCollisions();
			host.Wait(1);

			World.RemoveTile(World.GetChunkAt(px + 5), World.GetTileAt(px + 5, row - 1));
			host.Wait(3);

			var hole = World.GetTileAt(px + 5, row - 1);
			Assert.Equal(Blocks.Water, hole.TileType);
			Assert.True(hole.FilledState > 0.5f);
		}

		[Fact]
		public void FireSpreadsOverPlanksAndGoesOut()
		{
			var host = Game.NewWorld();
			int row = Game.OnFlatLand(host);
			int px = World.Player.LocationX;
			var plank = World.GetTileAt(px + 3, row - 1);
			var fire = new Fire();
			fire.Attach(plank, false);

			host.Wait(9);
			Assert.True(World.CurrentEntities.Count(e => e is Fire) > 1);

			host.Wait(40);
			Assert.DoesNotContain(fire, World.CurrentEntities);
			Assert.NotEqual(Blocks.Plank, World.GetTileAt(px + 3, row - 1).TileType);
		}

		[Fact]
		public void ABurningThingShinesUntilTheFireIsOutAndOneItKillsTakesNoFlamesAlong()
		{
			var host = Game.NewWorld();
			int row = Game.OnFlatLand(host);
			int px = World.Player.LocationX;
			var stone = new CobbleStone();
			World.AddEntity(stone, px + 5, row);
			stone.HP = 100;
			stone.IsOnFire = true;
			host.Wait(2.5f);
			Assert.Equal(255, stone.LightEmitting.LightValue);
			stone.IsOnFire = false;
			host.Frame();
			Assert.Equal(0, stone.LightEmitting.LightValue);

			// Its node goes back to the pool as it dies, and stays bare there. A fence keeps it out
			// of water, which would put the fire out.
			Fill(px + 2, px + 2, row, row + 4, Blocks.Plank);
			Fill(px + 8, px + 8, row, row + 4, Blocks.Plank);
			var chicken = new Chicken();
			World.AddEntity(chicken, px + 7, row);
			host.Wait(1.5f);
			var node = chicken.Node;
			chicken.HP = 1;
			chicken.IsOnFire = true;
			host.Wait(1.2f);
			Assert.DoesNotContain(chicken, World.Animals);
			Assert.DoesNotContain(node.Children, c => c is CCParticleFire);
		}

		// ---- enemies ----

		[Fact]
		public void AZombieWalksToThePlayerAtNightAndHitsHeartsAway()
		{
			var host = Game.NewWorld();
			int row = Game.OnFlatLand(host, Blocks.Dirt);
			int px = World.Player.LocationX;
			World.TimeHour = 22;
			FreshPathMaps();
			var zombie = new Zombie();
			World.AddEntity(zombie, px + 6, row);

			for (int i = 0; i < 20 && World.Player.HP == 10; i++)
			{
				host.Wait(1);
			}

			Assert.True(World.Player.HP < 10);
			Assert.True(Count(host.Screen(), "sprite heart.png") < 10);
		}

		[Fact]
		public void AZombieWithNoPathToANearPlayerHeadsStraightForIt()
		{
			var host = Game.NewWorld();
			int row = Game.OnFlatLand(host, Blocks.Dirt);
			int px = World.Player.LocationX;
			// Walled in and roofed over, on two more layers (a body may swim up through a floor
			// with water under it): no path reaches the player.
			Fill(px - 1, px + 1, row - 3, row - 2, Blocks.Plank);
			Fill(px - 1, px - 1, row, row + 2, Blocks.Plank);
			Fill(px + 1, px + 1, row, row + 2, Blocks.Plank);
			Fill(px, px, row + 2, row + 2, Blocks.Plank);
			FreshPathMaps();
			var zombie = new Zombie();
			World.AddEntity(zombie, px + 4, row);

			var found = (bool)typeof(Enemy).GetMethod("SearchForPlayer", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(zombie, null);

			Assert.True(found);
			Assert.Empty(zombie.CurrentPath);
			Assert.Equal(px, zombie.Destination.X);
		}

		[Fact]
		public void AZombieComingFromTheNextChunkIsHeardOnTheGrass()
		{
			var host = Game.NewWorld();
			// The player stands in chunk 0 by its left edge, on grass laid from chunk -1.
			int top = Enumerable.Range(-8, 13).Max(x => World.GetHeightAt(x));
			int row = Math.Min(top + 2, 58);
			Fill(-8, 4, row - 1, row - 1, Blocks.Grass);
			Clear(-8, 4, row, row + 5);
			// Chunk 0's own cells in the same local columns are no grass.
			Clear(24, 31, row - 1, row - 1);
			World.Player.Node.Position = new CCPoint(2 * 32, row * 32 + 8);
			World.TimeHour = 22;
			host.Wait(1);
			FreshPathMaps();
			var zombie = new Zombie();
			World.AddEntity(zombie, -6, row);
			var effects = CCAudioEngine.SharedEngine.EffectsPlayed;

			// Each frame's sounds count while the zombie is still in chunk -1.
			bool heard = false;
			for (int i = 0; i < 600 && !heard && zombie.LocationX < 0 && World.Player.HP == 10; i++)
			{
				effects.Clear();
				host.Frame();
				heard = zombie.LocationX < 0 && effects.Contains("Sounds/footsteps-grass");
			}

			Assert.True(heard);
		}

		[Fact]
		public void ByDayAZombieSinksAwayAndADeadSkeletonLeavesBones()
		{
			var host = Game.NewWorld();
			int row = Game.OnFlatLand(host, Blocks.Dirt);
			int px = World.Player.LocationX;
			// A chunk's light is worked out again at most once a second of the wall clock.
			host.RealTime = true;
			Build.Until(host, () => World.GetLightAt(px + 6, row).LightValue > 80, 3);
			host.RealTime = false;
			var zombie = new Zombie();
			World.AddEntity(zombie, px + 6, row);
			// One that jumps in the first second is gone at once: it sinks only on dirt or grass.
			Assert.Contains(zombie, World.Enemies);

			for (int i = 0; i < 40 && World.Enemies.Contains(zombie); i++)
			{
				host.Wait(1);
			}
			Assert.DoesNotContain(zombie, World.Enemies);

			var skeleton = new Skeleton();
			World.AddEntity(skeleton, px + 4, row);
			// As in play, it has lived a frame, which reads where it stands.
			host.Frame();
			skeleton.HP = 0;
			skeleton.UpdateHP();
			host.Wait(0.5f);
			Assert.Contains(World.CurrentEntities, e => e is Bones && e.LocationX == px + 4 && e.LocationY == row);
		}

		[Fact]
		public void EnemiesSpawnOnlyInTheDarkAwayFromThePlayerAndAtMostEightAChunk()
		{
			var host = Game.NewWorld();
			Game.OnFlatLand(host);
			World.TimeHour = 22;
			host.RealTime = true;
			host.Wait(2.2f);
			host.RealTime = false;

			for (int pass = 0; pass < 6; pass++)
			{
				var before = World.Enemies;
				World.SpawnEntities(21);
				foreach (var enemy in World.Enemies.Except(before))
				{
					Assert.True(CCPoint.Distance(enemy.Node.Position, World.Player.Node.Position) > 320);
					Assert.True(World.GetLightAt(enemy.LocationX, enemy.LocationY).LightValue < 70);
				}
			}

			Assert.NotEmpty(World.Enemies);
			Assert.All(World.ActiveChunks, c => Assert.InRange(c.Enemies.Count, 0, 8));
		}

		// ---- animals ----

		[Fact]
		public void AChickenLaysAnEggOnlyAtDawnAndWanders()
		{
			var host = Game.NewWorld();
			int row = Game.OnFlatLand(host, Blocks.Dirt);
			int px = World.Player.LocationX;
			// A fence keeps the chicken on the floor, out of water it could swim in, and its eggs
			// out of the player's reach; planks under the floor keep the land's water from it.
			Fill(px + 2, px + 2, row, row + 4, Blocks.Plank);
			Fill(px + 8, px + 8, row, row + 4, Blocks.Plank);
			Fill(px + 1, px + 9, row - 3, row - 2, Blocks.Plank);
			FreshPathMaps();
			var chicken = new Chicken();
			World.AddEntity(chicken, px + 5, row);
			int start = chicken.LocationX;
			Func<bool> egg = () => World.CurrentEntities.Any(e => e is Egg && e.LocationX > px + 2 && e.LocationX < px + 8);

			World.TimeHour = 12;
			host.Wait(15);
			Assert.False(egg());

			World.TimeHour = 5.05f;
			for (int i = 0; i < 50 && !egg(); i++)
			{
				host.Wait(1);
			}
			Assert.True(egg());

			for (int i = 0; i < 300 && chicken.LocationX == start; i++)
			{
				host.Wait(1);
			}
			Assert.NotEqual(start, chicken.LocationX);
		}

		// ---- the ship and fish ----

		[Fact]
		public void FishAndOneShipComeToDeepWater()
		{
			var host = Game.NewWorld();
			int row = Game.OnFlatLand(host);
			int px = World.Player.LocationX;
			// A pool four deep well away from the player.
			int x0 = px + 14, x1 = px + 26, bottom = row - 1;
			Clear(x0, x1, bottom, Math.Min(63, row + 5));
			for (int x = x0; x <= x1; x++)
			{
				World.AddTileAt(x, bottom, Blocks.Plank);
			}
			for (int y = bottom + 4; y > bottom; y--)
			{
				World.AddTileAt(x0, y, Blocks.Plank);
				World.AddTileAt(x1, y, Blocks.Plank);
				for (int x = x0 + 1; x < x1; x++)
				{
					World.AddTileAt(x, y, Blocks.Water).FilledState = 1;
				}
			}
			World.GetChunkAt(x0).UpdateCollisions();
			World.GetChunkAt(x1).UpdateCollisions();

			for (int pass = 0; pass < 5; pass++)
			{
				// The land's chickens would otherwise fill the animal cap before a fish comes.
				World.Animals.OfType<Chicken>().ToList().ForEach(World.RemoveEntity);
				host.Wait(21);
			}

			Assert.Single(World.Ships);
			Assert.Contains(World.Animals, a => a is Fish);

			// A fish by the player flees, and keeps fleeing while the player is near.
			var fish = new Fish();
			World.AddEntity(fish, px + 1, row);
			Build.Until(host, () => fish.Fleeing, 1);
			for (int i = 0; i < 3; i++)
			{
				Assert.True(fish.Fleeing);
				host.Frame();
			}
		}

		// ---- the colony ----

		[Fact]
		public void CitizensComeUpToTheDoorsAndTheyAndLumberjacksGoToADoorAtNight()
		{
			var host = Game.NewWorld();
			int row = Game.OnFlatLand(host);
			int px = World.Player.LocationX;
			Clear(px - 1, px + 7, row, row + 1);
			for (int x = px - 1; x <= px + 7; x++)
			{
				World.AddTileAt(x, row + 2, Blocks.Plank);
			}
			World.GetChunkAt(px).UpdateCollisions();
			Assert.True(new Door().Attach(World.GetTileAt(px + 6, row), Direction.Left));
			Assert.Empty(World.Citizens);

			for (int pass = 0; pass < 3; pass++)
			{
				World.SpawnEntities(21);
			}
			Assert.Single(World.Citizens);

			World.RemoveEntity(World.Citizens[0]);
			var citizen = new Citizen();
			World.AddEntity(citizen, px + 1, row);
			World.TimeHour = 22;
			// At night the citizen heads for the door's cell.
			for (int i = 0; i < 60 * 60 && (citizen.Destination == null || citizen.Destination.X != px + 6); i++)
			{
				host.Frame();
			}
			Assert.NotNull(citizen.Destination);
			Assert.Equal(px + 6, citizen.Destination.X);
			Assert.Equal(row, citizen.Destination.Y);

			// A lumberjack's own night walk heads for the door's cell too, not the roof above it.
			var lumberjack = new Lumberjack();
			World.AddEntity(lumberjack, px + 2, row);
			typeof(Lumberjack).GetMethod("GoHomeAction", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(lumberjack, null);
			Assert.Equal(px + 6, lumberjack.Destination.X);
			Assert.Equal(row, lumberjack.Destination.Y);
		}

		[Fact]
		public void ACitizenAtALumberjackFrameTakesAStoneAxeAndFellsTheNearestTreesInTurn()
		{
			var host = Game.NewWorld();
			int row = Game.OnFlatLand(host);
			int px = World.Player.LocationX;
			// No trunk of the land, under the floor or above it, may stand nearer than the test's two,
			// which are in reach from where the lumberjack takes its axe.
			Fill(px + 2, px + 10, row - 3, row - 1, Blocks.Plank);
			Clear(px + 2, px + 10, row, row + 5);
			for (int y = row; y < row + 4; y++)
			{
				World.AddTileAt(px + 7, y, Blocks.Trunk);
			}
			// A second tree in reach, felled after the first.
			World.AddTileAt(px + 3, row, Blocks.Trunk);
			World.AddTileAt(px + 3, row + 1, Blocks.Trunk);
			World.CreateBackgroundTile(World.GetChunkAt(px + 5), null, px + 5, row, true, Blocks.Plank);
			World.GetChunkAt(px).UpdateCollisions();
			FreshPathMaps();
			Assert.True(new LumberjackFrame().Attach(World.GetTileAt(px + 5, row), Direction.Center));
			World.AddEntity(new Citizen(), px + 5, row);

			// A citizen rests now and then, up to 10 s at a time.
			for (int i = 0; i < 240 && !World.CurrentEntities.Any(e => e is Lumberjack); i++)
			{
				host.Wait(1);
			}
			var lumberjack = World.CurrentEntities.OfType<Lumberjack>().Single();
			Assert.InRange(lumberjack.LocationX, px + 4, px + 6);

			World.AddEntity(new StoneAxe(), px + 6, row);
			Func<bool> holdsAxe = () => lumberjack.Inventory.Items.Any(item => item.ItemType == typeof(StoneAxe).ToString());
			// Resting comes first, then it fetches the axe.
			for (int i = 0; i < 150 && !holdsAxe(); i++)
			{
				host.Wait(1);
			}

			Assert.True(holdsAxe());
			Assert.DoesNotContain(World.CurrentEntities, e => e is StoneAxe);

			Func<int> trunks = () => new[] { px + 3, px + 7 }.SelectMany(x => Enumerable.Range(row, 4).Select(y => World.GetTileAt(x, y))).Count(t => t.TileType == Blocks.Trunk);
			// It chops once every 375 ms of the wall clock.
			host.RealTime = true;
			for (int i = 0; i < 90 && trunks() > 0; i++)
			{
				host.Wait(1);
			}
			Assert.Equal(0, trunks());
		}

		[Fact]
		public void ALumberjackThatDiesDropsWhatItHeldOnceAndLeavesTheWorld()
		{
			var host = Game.NewWorld();
			int row = Game.OnFlatLand(host);
			int px = World.Player.LocationX;
			var lumberjack = new Lumberjack();
			World.AddEntity(lumberjack, px + 6, row);
			// As the lumberjack picks up the trunks it chops.
			lumberjack.Inventory.AddItem(new Trunk(), 3);
			// An entity dies only after more than a second in the world.
			host.Wait(1.5f);

			lumberjack.HP = 0;
			lumberjack.UpdateHP();

			Assert.DoesNotContain(lumberjack, World.CurrentEntities);
			Assert.Equal(3, World.CurrentEntities.OfType<Trunk>().Sum(t => t.Count));
		}

		[Fact]
		public void TheNearestTrunkIsTheLumberjacksTree()
		{
			var host = Game.NewWorld();
			int row = Game.OnFlatLand(host);
			int px = World.Player.LocationX;
			// No trunk of the land, under the floor or above it, may stand nearer than the test's.
			Clear(px - 1, px + 9, row - 3, row + 3);
			World.AddTileAt(px + 7, row + 1, Blocks.Trunk);
			World.AddTileAt(px, row + 1, Blocks.Trunk);
			var lumberjack = new Lumberjack();
			World.AddEntity(lumberjack, px + 5, row);
			typeof(Lumberjack).GetMethod("FindTree", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(lumberjack, null);

			Assert.Equal(World.GetTileAt(px + 7, row + 1).Position, (CCPoint)typeof(LivingEntity).GetField("ActionPoint", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(lumberjack));
		}

		// ---- the tutorial ----

		[Fact]
		public void TheTutorialShowsItsStepsInOrderAndCanBeSkipped()
		{
			var host = Game.Start();
			host.Tap(MenuTests.MenuX, MenuTests.NewWorldY);
			host.Wait(2);
			var screen = host.Screen();
			Assert.Contains("label \"Welcome to MineColony!", screen);
			Assert.False(GameController.Scene.GamePlaying);

			host.Tap(490, 472);
			Assert.Contains("label \"You can move by simply", host.Screen());
			Assert.Contains("label \"Try it\"", host.Screen());

			host.Tap(490, 472);
			Assert.True(GameController.Scene.GamePlaying);
			host.Tap(640, 700);
			Game.OnFlatLand(host);
			Game.HoldLeftPad(host, 100, 0, 1);
			host.Wait(1.5f);
			Assert.Equal(TutorialStepName.Jumping, MC.Curr.Tutorial.CurrentStep);
			Assert.Contains("label \"Nice! Now try jumping", host.Screen());
			Assert.False(GameController.Scene.GamePlaying);

			// A step done out of order does not skip ahead.
			MC.Curr.Tutorial.CompleteStep(TutorialStepName.Zooming);
			host.Wait(1.5f);
			Assert.Equal(TutorialStepName.Jumping, MC.Curr.Tutorial.CurrentStep);

			host.Wait(1);
			host.Tap(810, 472);
			Assert.True(GameController.Scene.GamePlaying);
			Assert.False(MC.Curr.Options.TutorialEnabled);
			Assert.DoesNotContain("Nice! Now try jumping", host.Screen());
		}
	}
}
