using System;
using System.Collections.Generic;
using System.Linq;
using Minecolony.Entities;
using Minecolony.Entities.GameEntities;
using Minecolony.Entities.UI;
using Minecolony.Example;
using Minecolony.Utils;
using Xunit;

namespace Minecolony.Tests
{
	/// <summary>Taps and pad moves for digging, building, the inventory strip, crafting and the stove.</summary>
	public static class Build
	{
		// Screen pixels of the dig/place button, the crafting panel and the stove panel.
		public const float ActionX = 1104, ActionY = 96, CraftX = 620, CraftY = 480, BackX = 280, BackY = 480;
		public static readonly (float, float)[] CraftingSlots = { (244, 304), (464, 304), (684, 304) };
		public static readonly (float, float) NextResult = (1063, 303), RecipesButton = (860, 480), NextPage = (920, 480);
		public static readonly (float, float) StoveIngredient = (384, 304), StoveFuel = (494, 452), StoveProduct = (824, 304);

		public static Inventory Inventory { get { return Game.World.Inventory; } }

		public static int Count<T>()
		{
			var item = Inventory.Items.FirstOrDefault(x => x.ItemType == typeof(T).ToString());
			return item == null ? 0 : item.Count;
		}

		/// <summary>Stocks the inventory and lets the strip show it (it is rebuilt at most once a second).</summary>
		public static void Stock(Host host, params (GameEntity, int)[] items)
		{
			foreach (var (entity, count) in items)
			{
				Inventory.AddItem(entity, count);
			}
			host.Wait(1.5f);
		}

		/// <summary>
		/// Waits until the strip (rebuilt on a pool thread, which may wait behind other work) has put
		/// the item in its slot: before that it may stand on the hammer's, be off the strip while it
		/// is drawn again, or have no entity yet, which no recipe counts.
		/// </summary>
		public static InventoryItem Shown<T>(Host host)
		{
			var item = Inventory.Items.First(x => x.ItemType == typeof(T).ToString());
			Until(host, () => item.Entity != null && item.Index > 0 && item.Entity.Node.PositionX == item.Index * 100 && item.Entity.Node.Parent == Inventory.ItemsNode, 10);
			return item;
		}

		/// <summary>Taps the item's slot on the strip where it is shown.</summary>
		public static void TapItem<T>(Host host)
		{
			var item = Shown<T>(host);
			var at = Inventory.ItemsNode.PositionWorldspace;
			host.Tap(2 * (at.X + item.Entity.Node.PositionX), 720 - 2 * at.Y);
		}

		/// <summary>Taps the item unless it is already selected (a second tap would drop one), once it is shown.</summary>
		public static void Select<T>(Host host)
		{
			if (Inventory.CurrentItem == null || Inventory.CurrentItem.ItemType != typeof(T).ToString())
			{
				TapItem<T>(host);
			}
			else
			{
				Shown<T>(host);
			}
		}

		/// <summary>
		/// The screen once it shows the line, as the strip draws its items when it is rebuilt: the
		/// frames meanwhile are paced, as the pool thread takes real time.
		/// </summary>
		public static string ScreenWith(Host host, string line)
		{
			string screen = null;
			bool paced = host.RealTime;
			host.RealTime = true;
			Until(host, () => (screen = host.Screen()).Contains(line), 10);
			host.RealTime = paced;
			return screen;
		}

		/// <summary>
		/// Taps the hammer until the crafting panel is open: a tap while the strip is rebuilt (on a
		/// pool thread, after an item comes or goes) may find the hammer's sprite off its slot.
		/// </summary>
		public static void OpenCrafting(Host host)
		{
			Until(host, () =>
			{
				if (!Inventory.CraftingUI.Node.Visible)
				{
					host.Tap(80, 80);
				}
				return Inventory.CraftingUI.Node.Visible;
			}, 3);
		}

		public static void Tap(Host host, (float x, float y) at)
		{
			host.Tap(at.x, at.y);
		}

		/// <summary>Where tile (x, y) is on the screen: the player stays at the camera's centre.</summary>
		public static (float, float) ScreenOf(int x, int y)
		{
			var world = Game.World;
			var view = world.GameplayLayer.Camera.OrthographicViewSizeWorldspace;
			var player = world.Player.Node.Position;
			return (640 + (x * 32 - player.X) / view.Width * 1280, 360 - (y * 32 - player.Y) / view.Height * 720);
		}

		/// <summary>Selects the item, switches to place mode and taps each tile, an action apart.</summary>
		public static void Place<T>(Host host, params (int x, int y)[] tiles)
		{
			Select<T>(host);
			if (MC.Curr.TouchScreen.CurrentAction != ActionTypes.Place)
			{
				host.Tap(ActionX, ActionY);
			}
			// Touches on the land count a second after the strip was used.
			host.Wait(1);
			foreach (var tile in tiles)
			{
				Tap(host, ScreenOf(tile.x, tile.y));
				host.Wait(0.5f);
			}
		}

		/// <summary>Holds the right pad pushed by (dx, dy) pixels until done, at most the given seconds.</summary>
		public static void Dig(Host host, float dx, float dy, Func<bool> done, float seconds)
		{
			host.Press((Game.RightPadX, Game.RightPadY));
			// The screen's handler reads the pad before the pad's own handler moves it.
			host.Move((Game.RightPadX + dx, Game.RightPadY + dy));
			host.Move((Game.RightPadX + dx, Game.RightPadY + dy));
			Until(host, done, seconds);
			host.Release();
		}

		public static void Until(Host host, Func<bool> done, float seconds)
		{
			for (int i = 0; i < seconds * 60 && !done(); i++)
			{
				host.Frame();
			}
		}

		/// <summary>A new world with the player on a floor; the host then paces frames to real time.</summary>
		public static Host Start(out int row)
		{
			var host = Game.NewWorld();
			row = Game.OnFlatLand(host);
			host.RealTime = true;
			return host;
		}

		public static void SetTile(int x, int y, Blocks block)
		{
			Game.World.AddTileAt(x, y, block);
			Game.World.GetChunkAt(x).UpdateCollisions();
		}
	}

	public class BuildTests
	{
		[Fact]
		public void DiggingTheDirtBesideThePlayerGivesADirtBlock()
		{
			var host = Build.Start(out int row);
			var world = Game.World;
			int x = world.Player.LocationX + 1;
			Build.SetTile(x, row, Blocks.Dirt);
			Build.Stock(host, (new DirtBlock(), 2));

			Build.Dig(host, 60, 0, () => world.GetTileAt(x, row).TileType != Blocks.Dirt, 5);
			host.Wait(1.5f);

			Assert.Equal(Blocks.Void, world.GetTileAt(x, row).TileType);
			Assert.Equal(3, Build.Count<DirtBlock>());
			Assert.Contains("label \"3\"", Build.ScreenWith(host, "label \"3\""));
		}

		[Fact]
		public void ChoppingATrunkFellsTheTreeAndGivesTrunks()
		{
			var host = Build.Start(out int row);
			var world = Game.World;
			int x = world.Player.LocationX + 1;
			for (int y = row; y < row + 4; y++)
			{
				Build.SetTile(x, y, Blocks.Trunk);
			}
			// A lit trunk grows a cell taller, with a leaf on top, where the cell above it is air.
			Build.SetTile(x, row + 4, Blocks.Plank);
			Build.Stock(host, (new IronAxe(), 1));
			Build.Select<IronAxe>(host);
			host.Wait(1);

			Build.Dig(host, 60, 0, () => world.GetTileAt(x, row).TileType != Blocks.Trunk, 5);
			host.Wait(1);

			for (int y = row; y < row + 4; y++)
			{
				Assert.NotEqual(Blocks.Trunk, world.GetTileAt(x, y).TileType);
			}
			Assert.Equal(4, Build.Count<Trunk>());
		}

		[Fact]
		public void CraftingPlanksThenSticksThenAStonePickaxeUsesUpTheIngredients()
		{
			var host = Build.Start(out _);
			Build.Stock(host, (new Trunk(), 1), (new CobbleStone(), 1));
			Build.OpenCrafting(host);

			Build.Select<Trunk>(host);
			Build.Tap(host, Build.CraftingSlots[0]);
			host.Tap(Build.CraftX, Build.CraftY);
			host.Wait(1.5f);
			Assert.Equal(0, Build.Count<Trunk>());
			Assert.Equal(4, Build.Count<Plank>());

			Build.Select<Plank>(host);
			Build.Tap(host, Build.CraftingSlots[0]);
			host.Tap(Build.CraftX, Build.CraftY);
			host.Wait(1.5f);
			Assert.Equal(3, Build.Count<Plank>());
			Assert.Equal(4, Build.Count<Stick>());

			// The plank stays in its slot while there are planks; a tap with a plank takes it out.
			Build.Select<Plank>(host);
			Build.Tap(host, Build.CraftingSlots[0]);
			Build.Select<Stick>(host);
			Build.Tap(host, Build.CraftingSlots[0]);
			Build.Tap(host, Build.CraftingSlots[1]);
			Build.Select<CobbleStone>(host);
			Build.Tap(host, Build.CraftingSlots[2]);
			// Two sticks and a cobblestone make an axe, a pickaxe or a shovel: the arrow shows the next.
			Build.Tap(host, Build.NextResult);
			host.Tap(Build.CraftX, Build.CraftY);
			host.Wait(1.5f);

			Assert.Equal(1, Build.Count<StonePickaxe>());
			Assert.Equal(2, Build.Count<Stick>());
			Assert.Equal(0, Build.Count<CobbleStone>());
			Assert.Equal(0, Build.Count<StoneAxe>());
			Assert.Contains("sprite entities:StonePickaxe", Build.ScreenWith(host, "sprite entities:StonePickaxe"));
		}

		[Fact]
		public void TappingCraftWithNoIngredientsChangesNothing()
		{
			var host = Build.Start(out _);
			Build.Stock(host, (new Trunk(), 2), (new Plank(), 1));
			Build.OpenCrafting(host);
			var before = string.Join(",", Build.Inventory.Items.Select(i => i.ItemType + i.Count));

			host.Tap(Build.CraftX, Build.CraftY);
			host.Wait(1.5f);

			Assert.True(Build.Inventory.CraftingUI.Node.Visible);
			Assert.Equal(before, string.Join(",", Build.Inventory.Items.Select(i => i.ItemType + i.Count)));
		}

		[Fact]
		public void PlacingADirtBlockPutsATileWhereTappedAndTakesOne()
		{
			var host = Build.Start(out int row);
			var world = Game.World;
			int x = world.Player.LocationX + 2;
			Build.Stock(host, (new DirtBlock(), 3));

			Build.Place<DirtBlock>(host, (x, row));

			Assert.Equal(Blocks.Dirt, world.GetTileAt(x, row).TileType);
			Assert.True(world.GetTileAt(x, row).IsSolid);
			Assert.Equal(2, Build.Count<DirtBlock>());
		}

		[Fact]
		public void ASecondBlockOnABuiltOneMakesABackgroundWall()
		{
			var host = Build.Start(out int row);
			var world = Game.World;
			int x = world.Player.LocationX + 2;
			Build.Stock(host, (new Plank(), 3));

			Build.Place<Plank>(host, (x, row), (x, row));

			var tile = world.GetTileAt(x, row);
			Assert.Equal(Blocks.Plank, tile.TileType);
			Assert.True(tile.IsBackground);
			Assert.False(tile.IsSolid);
		}

		[Fact]
		public void ADoorPlacedAndTappedOpensAndCloses()
		{
			var host = Build.Start(out int row);
			var world = Game.World;
			int x = world.Player.LocationX + 2;
			// A door is two tiles high under a ceiling.
			Build.SetTile(x, row + 2, Blocks.Plank);
			Build.Stock(host, (new Door(), 1));

			Build.Place<Door>(host, (x, row));
			var door = world.GetEntitiesAt(x, row).OfType<Door>().Single();
			Assert.False(door.IsSolid);
			Assert.Equal(0, Build.Count<Door>());
			// Placed right of the player, it faces left, mirrored, open or closed.
			Assert.Equal(Direction.Left, door.Direction);
			Assert.True(door.Sprite.ScaleX < 0);

			// A door turns at most once a second.
			host.Wait(1);
			Build.Tap(host, Build.ScreenOf(x, row));
			host.Wait(0.5f);
			Assert.True(door.IsSolid);
			Assert.True(door.Sprite.ScaleX < 0);

			host.Wait(1);
			Build.Tap(host, Build.ScreenOf(x, row));
			host.Wait(0.5f);
			Assert.False(door.IsSolid);
			Assert.True(door.Sprite.ScaleX < 0);
		}

		[Fact]
		public void AStoveFromCobblestoneSmeltsANuggetIntoAnIngotWithCoal()
		{
			var host = Build.Start(out int row);
			var world = Game.World;
			int x = world.Player.LocationX + 2;
			Build.Stock(host, (new CobbleStone(), 3), (new IronNugget(), 1), (new CoalIngot(), 3));
			Build.OpenCrafting(host);
			Build.Select<CobbleStone>(host);
			foreach (var slot in Build.CraftingSlots)
			{
				Build.Tap(host, slot);
			}
			host.Tap(Build.CraftX, Build.CraftY);
			host.Wait(1.5f);
			host.Tap(Build.BackX, Build.BackY);
			Assert.Equal(1, Build.Count<Stove>());

			Build.Place<Stove>(host, (x, row), (x, row));
			var stove = world.GetEntitiesAt(x, row).OfType<Stove>().Single();
			Assert.True(Build.Inventory.StoveUI.Node.Visible);

			Build.Select<IronNugget>(host);
			Build.Tap(host, Build.StoveIngredient);
			Build.Select<CoalIngot>(host);
			Build.Tap(host, Build.StoveFuel);
			Build.Tap(host, Build.StoveFuel);
			Assert.Equal(0, Build.Count<IronNugget>());
			Assert.Equal(1, Build.Count<CoalIngot>());
			Assert.Equal(50, stove.Energy, 1);

			// The fire turns a nugget into an ingot in 2500 frames.
			host.RealTime = false;
			Build.Until(host, () => stove.Product != null, 50);
			host.Wait(0.5f);
			Build.Tap(host, Build.StoveProduct);
			host.Wait(1.5f);

			Assert.Equal(1, Build.Count<IronIngot>());
			Assert.Null(stove.Product);
		}

		[Fact]
		public void TheIronPickaxeBreaksStoneInThreeHits()
		{
			var host = Build.Start(out int row);
			var world = Game.World;
			int x = world.Player.LocationX + 1;
			Build.SetTile(x, row, Blocks.Stone);
			Build.Stock(host, (new IronPickaxe(), 1));
			Build.Select<IronPickaxe>(host);
			host.Wait(1);

			Build.Dig(host, 60, 0, () => world.GetTileAt(x, row).TileType != Blocks.Stone, 3);
			host.Wait(1);

			Assert.Equal(Blocks.Void, world.GetTileAt(x, row).TileType);
			Assert.Equal(1, Build.Count<CobbleStone>());
		}

		[Fact]
		public void ClosingAGoldenChestDropsEachCoinAsItsOwnEntity()
		{
			var host = Build.Start(out int row);
			var world = Game.World;
			int x = world.Player.LocationX + 2;
			Build.Stock(host, (new Chest(), 1));
			Build.Place<Chest>(host, (x, row));
			var chest = world.GetEntitiesAt(x, row).OfType<Chest>().Single();
			chest.AddGoldenCoins();
			chest.Items[0].Count = 3;

			// A chest turns at most once a second: open, then close.
			host.Wait(1);
			Build.Tap(host, Build.ScreenOf(x, row));
			Assert.Equal(ChestStates.Opened, chest.State);
			host.Wait(1.2f);
			Build.Tap(host, Build.ScreenOf(x, row));

			Assert.Equal(ChestStates.Closed, chest.State);
			Assert.False(chest.IsGoldenChest);
			var coins = world.CurrentEntities.OfType<GoldenCoins>().ToList();
			Assert.Equal(3, coins.Count);
			Assert.Equal(3, coins.Distinct().Count());
		}

		[Fact]
		public void AddingToAnOccupiedStoveSlotTakesTheItemFromTheInventory()
		{
			var host = Build.Start(out int row);
			var world = Game.World;
			int x = world.Player.LocationX + 2;
			Build.Stock(host, (new Stove(), 1), (new IronNugget(), 3));
			Build.Place<Stove>(host, (x, row), (x, row));
			var stove = world.GetEntitiesAt(x, row).OfType<Stove>().Single();

			Build.Select<IronNugget>(host);
			Build.Tap(host, Build.StoveIngredient);
			Build.Tap(host, Build.StoveIngredient);

			Assert.Equal(2, stove.Ingridients[0].Count);
			Assert.Equal(1, Build.Count<IronNugget>());
		}

		[Fact]
		public void TappingTheSelectedItemAgainDropsOneOrEatsAnEgg()
		{
			var host = Build.Start(out _);
			var world = Game.World;
			world.Player.HP = 5;
			Build.Stock(host, (new DirtBlock(), 3), (new Egg(), 2));

			Build.TapItem<Egg>(host);
			Build.TapItem<Egg>(host);
			Assert.Equal(7, world.Player.HP);
			Assert.Equal(1, Build.Count<Egg>());

			Build.TapItem<DirtBlock>(host);
			Assert.True(Build.Inventory.CurrentItem.Entity is DirtBlock);
			Build.TapItem<DirtBlock>(host);
			Assert.Equal(2, Build.Count<DirtBlock>());
			Assert.Single(world.CurrentEntities.OfType<DirtBlock>());
		}

		[Fact]
		public void SwipingTheStripScrollsIt()
		{
			var host = Build.Start(out _);
			Build.Stock(host, (new DirtBlock(), 1), (new Plank(), 1), (new Stick(), 1), (new Sand(), 1), (new Leaf(), 1), (new Egg(), 1));
			// Slots right of 480 points are hidden.
			var egg = Build.Inventory.Items.Single(i => i.Entity is Egg);
			Assert.False(egg.Node.Visible);

			host.Press((600, 80));
			host.Move((500, 80));
			host.Move((400, 80));
			host.Release();
			host.Wait(1);

			Assert.True(Build.Inventory.ItemsNode.PositionX < -200);
			Assert.True(egg.Node.Visible);
		}

		[Fact]
		public void TheRecipeListPagesForwardAndBack()
		{
			var host = Build.Start(out _);
			Build.OpenCrafting(host);
			Build.Tap(host, Build.RecipesButton);
			Assert.DoesNotContain("label \"Previous page\"", host.Screen());
			// The same tap that opened the list does not also turn its page.
			host.Wait(1.2f);
			Build.Tap(host, Build.NextPage);
			Assert.Contains("label \"Previous page\"", host.Screen());
			Build.Tap(host, Build.NextPage);
			// 17 recipes: the third page holds the last one (three sticks) and has no next page.
			var screen = host.Screen();
			Assert.Equal(3, System.Text.RegularExpressions.Regex.Matches(screen, "label \"[+=]\"").Count);
			Assert.DoesNotContain("label \"Next page\"", screen);

			host.Tap(Build.CraftX, Build.CraftY);
			Assert.Contains("label \"Next page\"", host.Screen());
		}
	}

	public class WorldFixture
	{
		public readonly Host Host = Game.NewWorld();
	}

	/// <summary>The rules the jobs rest on, in one world.</summary>
	public class BuildRuleTests : IClassFixture<WorldFixture>
	{
		readonly Host host;

		public BuildRuleTests(WorldFixture fixture)
		{
			host = fixture.Host;
		}

		static T Made<T>() where T : GameEntity, new()
		{
			var entity = new T();
			entity.IsInitialized = false;
			entity.Initialize();
			return entity;
		}

		static Tile TileOf(Blocks block)
		{
			return Game.World.AddTileAt(10, 62, block);
		}

		[Fact]
		public void EachToolHasItsStrengthPerBlock()
		{
			var tile = TileOf(Blocks.Dirt);
			tile.HitWithHand();
			Assert.Equal(8 - 1, tile.HP);

			Assert.Equal(6, Made<StonePickaxe>().GetStengthAgainst(TileOf(Blocks.Stone)));
			Assert.Equal(1, Made<StonePickaxe>().GetStengthAgainst(TileOf(Blocks.Dirt)));
			Assert.Equal(12, Made<IronPickaxe>().GetStengthAgainst(TileOf(Blocks.Gold)));
			Assert.Equal(3, Made<StoneAxe>().GetStengthAgainst(TileOf(Blocks.Trunk)));
			Assert.Equal(2, Made<StoneAxe>().GetStengthAgainst(TileOf(Blocks.Stone)));
			Assert.Equal(10, Made<IronAxe>().GetStengthAgainst(TileOf(Blocks.Plank)));

			tile = TileOf(Blocks.Trunk);
			tile.HitWithTool(Made<IronAxe>());
			Assert.Equal(32 - 6, tile.HP);
		}

		static CraftingSlot Slot<T>(int count = 1) where T : GameEntity, new()
		{
			var entity = Made<T>();
			return new CraftingSlot { InventoryItem = new InventoryItem { Entity = entity, ItemType = entity.GetType().ToString(), Count = count } };
		}

		static List<Type> Met(params CraftingSlot[] slots)
		{
			return new AvailableRecipes().GetMetRecipes(slots.ToList()).Select(r => r.ProductType).ToList();
		}

		[Fact]
		public void ARecipeIsMetWhenEachIngredientHasItsOwnSlot()
		{
			Assert.Equal(new[] { typeof(Plank) }, Met(Slot<Trunk>(), new CraftingSlot(), new CraftingSlot()));
			Assert.Equal(new[] { typeof(StoneAxe), typeof(StonePickaxe), typeof(StoneShovel) }, Met(Slot<Stick>(2), Slot<CobbleStone>(), Slot<Stick>(2)));
			// One slot of sticks is not two sticks, whatever its count.
			Assert.DoesNotContain(typeof(StonePickaxe), Met(Slot<Stick>(5), Slot<CobbleStone>(), new CraftingSlot()));
			Assert.Equal(new[] { typeof(Torch) }, Met(Slot<CoalIngot>(), Slot<Stick>()));
			Assert.Empty(Met(Slot<DirtBlock>(), new CraftingSlot(), new CraftingSlot()));

			// Recipes asked a second time answer as the first time.
			var recipes = new AvailableRecipes();
			var slots = new List<CraftingSlot> { Slot<CoalIngot>(), Slot<Stick>() };
			recipes.GetMetRecipes(slots);
			Assert.Equal(new[] { typeof(Torch) }, recipes.GetMetRecipes(slots).Select(r => r.ProductType));
		}

		static Stove StoveWith(float energy, params GameEntity[] ingredients)
		{
			var stove = new Stove();
			Game.World.AddEntity(stove, Game.World.Player.LocationX, Game.World.Player.LocationY + 3);
			stove.Energy = energy;
			stove.FuelItem = new InventoryItem { Entity = Made<CoalIngot>(), Count = 1 };
			for (int i = 0; i < ingredients.Length; i++)
			{
				stove.Ingridients[i] = new InventoryItem { Entity = ingredients[i], ItemType = ingredients[i].GetType().ToString(), Count = 1 };
			}
			return stove;
		}

		[Fact]
		public void TheStoveBurnsFuelToTransformItsIngredients()
		{
			Assert.Equal(25, Made<CoalIngot>().Energy);
			Assert.Equal(0, Made<DirtBlock>().Energy);

			// A trunk needs 15 of the fire's energy, a nugget 25; each frame gives 0.01.
			var trunk = Made<Trunk>();
			trunk.Energy = 14.98f;
			var nugget = Made<IronNugget>();
			nugget.Energy = 24.98f;
			var stove = StoveWith(1, nugget, trunk);
			host.Wait(0.1f);
			Assert.Equal(typeof(CoalIngot).ToString(), stove.Product.ItemType);
			Assert.Equal(1, stove.Product.Count);
			// The last slot is heated first; the nugget's ingot is not a coal: the product stays
			// coal and the nugget waits, whole, until it is taken.
			Assert.Equal(1, stove.Ingridients[0].Count);
			Assert.Null(stove.Ingridients[1]);
			Assert.Equal(1 - 0.06f, stove.Energy, 2);

			// No energy: the fire is out, the fuel slot empties and nothing more is heated.
			var second = Made<IronNugget>();
			second.Energy = 20;
			stove = StoveWith(0.02f, second);
			host.Wait(0.1f);
			Assert.Null(stove.FuelItem);
			Assert.Null(stove.Product);
			Assert.InRange(second.Energy, 20.01f, 20.035f);
		}

		[Fact]
		public void TheInventoryStacksByTypeAndDropsAnEmptiedEntry()
		{
			var inventory = new Inventory(Game.World.Player);
			inventory.AddItem(new DirtBlock(), 3);
			inventory.AddItem(new DirtBlock(), 0);
			inventory.AddItem(new Sand(), 2);
			Assert.Equal(2, inventory.Items.Count);
			Assert.Equal(4, inventory.Items[0].Count);

			Assert.Equal(3, inventory.RemoveItem(new DirtBlock()));
			Assert.Equal(0, inventory.RemoveItem(new DirtBlock(), 5));
			Assert.Equal(0, inventory.RemoveItem(new Egg()));
			Assert.Equal(new[] { typeof(Sand).ToString() }, inventory.Items.Select(i => i.ItemType));
		}
	}
}
