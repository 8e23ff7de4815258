using System;
using CocosSharp;
using Minecolony.Entities;
using Minecolony.Entities.UI;
using Minecolony.Utils;

namespace Minecolony.Scenes
{
	/// <summary>
	/// The game's only scene: the main menu over Sky1, and the world with its HUD. It creates and
	/// joins the game's parts; their logic is their own.
	/// </summary>
	public class GameScene : CCScene
	{
		public bool GamePlaying;
		public bool CanShowInterstital;

		/// <summary>True while a world is being played, false at the menu.</summary>
		public bool CanResume;
		public bool PopulatingWorld;
		public CCSprite Sky1;

		CCLayer backgroundLayer, gameplayLayer, hudLayer, menuLayer;
		CCMenu menu;
		Credits credits;

		// Taps reach a screen only from the frame after it was shown, so the tap that shows a
		// screen does not also press the button under it.
		bool menuActive, creditsActive;
		bool backToMenuRequested;
		float saveTimer;

		public GameScene(CCGameView gameView) : base(gameView)
		{
		}

		World World { get { return MC.Curr.World; } }

		public void Initialize()
		{
			GameController.InitializeData();

			backgroundLayer = new CCLayer();
			gameplayLayer = new CCLayer();
			hudLayer = new CCLayer();
			menuLayer = new CCLayer();
			AddChild(backgroundLayer, 0);
			AddChild(gameplayLayer, 1);
			AddChild(hudLayer, 2);
			AddChild(menuLayer, 3);

			Sky1 = new CCSprite(GConst.ImagesPath + GConst.BackgroundImage);
			Sky1.AnchorPoint = CCPoint.AnchorLowerLeft;
			menuLayer.AddChild(Sky1, -1);

			// Made before the menu, so its buttons take a tap before the menu's do: the tap on
			// Options does not also press the button under it on the options screen.
			var options = GameController.LoadObject(GConst.OptionsFile) as Options;
			if (options != null)
			{
				options.Initialize();
			}
			else
			{
				options = new Options();
			}
			MC.Curr.Options = options;
			menuLayer.AddChild(options.Node);

			menu = new CCMenu(
				MenuButton("Play", 200, Play),
				MenuButton("New world", 146, NewWorld),
				MenuButton("Options", 92, () => { menu.Visible = false; MC.Curr.Options.Show(); }),
				MenuButton("Credits", 38, () => { menu.Visible = false; credits.Show(); }));
			menuLayer.AddChild(menu);

			options.Menu = menu;

			credits = new Credits(menuLayer);
			menuLayer.AddChild(credits);
			credits.AddEventListener(new CCEventListenerTouchAllAtOnce { OnTouchesBegan = (touches, e) => {
				if (creditsActive)
				{
					credits.Visible = false;
					menu.Visible = true;
				}
			} });

			ShowMenu();
			Schedule(Update);
		}

		CCNode MenuButton(string caption, float y, Action action)
		{
			var button = new Button(caption, 155, 48, 22);
			button.Node.Position = new CCPoint((GConst.ScreenWidth - 155) / 2, y);
			button.Click += (sender, e) => {
				if (menuActive)
				{
					action();
				}
			};
			return button.Node;
		}

		void ShowMenu()
		{
			GamePlaying = false;
			CanResume = false;
			hudLayer.Visible = false;
			gameplayLayer.Visible = false;
			Sky1.Visible = true;
			menu.Visible = true;
			MC.Curr.PlayMusic("Jahzzar_-_06_-_Going_to", 1, true);
		}

		void Play()
		{
			var world = World ?? GameController.LoadObject(GConst.SavegameFile) as World;
			if (world != null)
			{
				Continue(world);
			}
			else
			{
				NewWorld();
			}
		}

		void NewWorld()
		{
			var world = new World();
			MC.Curr.World = world;
			world.GameplayLayer = gameplayLayer;
			world.BackgroundLayer = backgroundLayer;
			world.GenerateNew();
			gameplayLayer.AddChild(world.Node, 225);
			gameplayLayer.AddChild(world.ParticleNode, 257);
			// The player comes before the land around is populated: light passes measure from it.
			var player = new Player();
			world.Player = player;
			world.AddEntity(player, 16, world.GetHeightAt(16) + 1);
			EnterChunk(world.CurrentChunk);
			world.Inventory = player.Inventory;
			world.Inventory.ShowInv = true;
			world.Inventory.Initialize();
			BuildHud(world);
			player.Spawn();
			world.PlayerInitialPositionX = player.Node.PositionX;
			world.PlayerInitialPositionY = player.Node.PositionY;
			StartPlaying();
		}

		void Continue(World world)
		{
			MC.Curr.World = world;
			world.GameplayLayer = gameplayLayer;
			world.BackgroundLayer = backgroundLayer;
			world.Reload();
			BuildHud(world);
			StartPlaying();
		}

		/// <summary>The HUD pieces that are not saved, made again for each game.</summary>
		void BuildHud(World world)
		{
			hudLayer.RemoveAllChildren();
			var inventoryNode = world.Inventory.Node;
			inventoryNode.Position = new CCPoint(40, GConst.ScreenHeight - 40);
			hudLayer.AddChild(inventoryNode, 10);

			world.PlayerUI = new PlayerUI(world.Player);
			world.PlayerUI.Node.PositionY = GConst.ScreenHeight;
			hudLayer.AddChild(world.PlayerUI.Node, 5);

			MC.Curr.TouchScreen = new TouchScreenInput(world.Player);
			hudLayer.AddChild(MC.Curr.TouchScreen, 0);

			MC.Curr.Tutorial = new Tutorial();
			hudLayer.AddChild(MC.Curr.Tutorial.Node, 20);
		}

		void StartPlaying()
		{
			Sky1.Visible = false;
			menu.Visible = false;
			hudLayer.Visible = true;
			gameplayLayer.Visible = true;
			// World.PlayMusic starts the day or night track once nothing plays.
			MC.Curr.StopMusic();
			saveTimer = 0;
			CenterCameraAroundPlayer();
			GamePlaying = true;
			CanResume = true;
			CanShowInterstital = GConst.ShowAds;
		}

		/// <summary>Links the chunk to its neighbours, making those missing, and populates them once.</summary>
		void EnterChunk(Chunk chunk)
		{
			var world = World;
			if (chunk.LeftChunk == null)
			{
				chunk.LeftChunk = world.GetChunkAtChunkX(chunk.X - 1)
					?? world.GenerateNewChunk(chunk.X - 1, world.GetChunkAtChunkX(chunk.X - 2), chunk, false);
				Link(world.GetChunkAtChunkX(chunk.X - 2), chunk.LeftChunk);
			}
			if (chunk.RightChunk == null)
			{
				chunk.RightChunk = world.GetChunkAtChunkX(chunk.X + 1)
					?? world.GenerateNewChunk(chunk.X + 1, chunk, world.GetChunkAtChunkX(chunk.X + 2), false);
				Link(chunk.RightChunk, world.GetChunkAtChunkX(chunk.X + 2));
			}
			Link(chunk.LeftChunk, chunk);
			Link(chunk, chunk.RightChunk);
			world.SetChunkByX(chunk.X);

			PopulatingWorld = true;
			world.FillFluids();
			world.AddUndergroundStuff();
			world.AddTreasures();
			world.GrowTrees();
			PopulatingWorld = false;
		}

		static void Link(Chunk left, Chunk right)
		{
			if (left != null && right != null)
			{
				left.RightChunk = right;
				right.LeftChunk = left;
			}
		}

		/// <summary>
		/// The gameplay camera stays where the player started; the world's nodes move so that the
		/// player stays there. The camera shows 600 points across at zoom 512.
		/// </summary>
		public void CenterCameraAroundPlayer()
		{
			var world = World;
			if (world == null || world.Player == null || MC.Curr.TouchScreen == null)
			{
				return;
			}
			var center = new CCPoint(world.PlayerInitialPositionX, world.PlayerInitialPositionY);
			var offset = center - world.Player.Node.Position;
			world.Node.Position = offset;
			world.ParticleNode.Position = offset;
			world.PlayerNode.Position = offset;

			var width = GConst.ScreenWidth * MC.Curr.TouchScreen.CurrentZoom / GConst.MaxZoom;
			var height = width * GameView.ViewSize.Height / GameView.ViewSize.Width;
			gameplayLayer.Camera = new CCCamera(new CCSize(width, height), center);
		}

		/// <summary>Posted to the game's loop: the next frame saves and shows the menu.</summary>
		public void BackToMenu()
		{
			backToMenuRequested = true;
		}

		void LeaveToMenu()
		{
			backToMenuRequested = false;
			// As the options screen's own Back button, which saves the options.
			MC.Curr.Options.BackButton_Click(null, EventArgs.Empty);
			credits.Visible = false;
			var world = World;
			if (world != null && world.Player != null)
			{
				world.Save();
				// The HUD is made again on Play; its listeners go with it.
				hudLayer.RemoveAllChildren();
				world.Inventory.Node.RemoveAllChildren();
				world.Inventory.Node.RemoveAllListeners();
				world.Player.Node.RemoveAllListeners();
				// Reload adds these again.
				gameplayLayer.RemoveChild(world.Node, false);
				gameplayLayer.RemoveChild(world.ParticleNode, false);
				gameplayLayer.RemoveChild(world.PlayerNode, false);
			}
			ShowMenu();
		}

		void Update(float seconds)
		{
			menuActive = menu.Visible;
			creditsActive = credits.Visible;
			if (backToMenuRequested)
			{
				LeaveToMenu();
				return;
			}
			if (!GamePlaying)
			{
				return;
			}

			var world = World;
			var player = world.Player;
			var touchScreen = MC.Curr.TouchScreen;

			player.ApplyInput(touchScreen.WasJumpPressed);
			touchScreen.WasJumpPressed = false;

			if (touchScreen.WasActionPressed && touchScreen.ActionPoint != CCPoint.Zero && player.CanDoAction())
			{
				var item = world.Inventory.CurrentItem;
				var result = world.DoAction(player, touchScreen.CurrentAction, touchScreen.ActionPoint, item);
				player.Punch(touchScreen.ActionPoint);
				player.LastTimeAction = DateTime.Now;
				// DoAction places the item but leaves it in the inventory.
				if (result.ItemPlaced && item != null)
				{
					world.Inventory.RemoveItem(item.Entity);
				}
			}

			world.ShowTiles(gameplayLayer.Camera);
			CenterCameraAroundPlayer();

			var chunk = world.GetChunkAt(player.LocationX);
			if (chunk != null && chunk != world.CurrentChunk)
			{
				EnterChunk(chunk);
			}

			if (player.HP <= 0)
			{
				player.Spawn();
				world.PlayerUI.UpdatePlayerHP();
			}

			saveTimer += seconds;
			if (saveTimer > GConst.SavegameFrequency)
			{
				saveTimer = 0;
				world.Save();
			}
		}
	}
}
