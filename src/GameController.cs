using System;
using System.IO;
using CocosSharp;
using Microsoft.Xna.Framework;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using Minecolony.Scenes;
using Minecolony.Utils;

namespace Minecolony
{
	public static class GameController
	{
		#region Data
		public static GameScene Scene { get; set; }

		public static CCSpriteSheet SpriteSheet { get; set; }
		public static CCSprite Sprite { get; set; }

		public static void InitializeData()
		{
			SpriteSheet = new CCSpriteSheet("Data/sheet.plist", "Images/sheet");
			Sprite = new CCSprite("Images/sheet.png");
			Sprite.BlendFunc = CCBlendFunc.NonPremultiplied;
			Sprite.IsAntialiased = false;
			Sprite.AnchorPoint = CCPoint.AnchorMiddle;
			// Uses the 100 x 100 pixel region at x = 1024, y = 0 of the sheet.
			Sprite.TextureRectInPixels = new CCRect(1024f, 0f, 100f, 100f);
		}

		#endregion 

		public static CCGameView GameView { get; private set; }

		public static void Initialize (CCGameView gameView)
		{
			GameView = gameView;

			// With FixedHeight the height always maps to 360 design units and the visible width
			// follows the screen's aspect. Example: 1920 x 1080 gives scale 3 and 640 units of
			// width.
			int width = GConst.ScreenWidth;
			int height = GConst.ScreenHeight;

			//Here we are going to set up our DesignResoltion. This is the base resolution that we have designed our game to fit.
			//By setting this up, then setting our resolution, cocos2d will automatically stretch our image to fit all device scaling up as needed.
			//If you wish to scale using only integers, set your DesignResolution to the DeviceResolution that you wish to use on the platform that uses the
			//smallest perspective. Ex. If our iPhone will use a size of 480 x 320, make sure your DesignResolution is 480 x 320, then just use the policy
			//of FixedWidth or FixedHeight.
			GameView.DesignResolution = new CCSizeI(width, height);

			//FixedWidth means that no matter the size, our game's width will be fit exactly to the display's width without any stretching on the x-axis.
			//FixedHeight is the exact same thing with the height of the game fit exactly to the display's height.
			//NoBorder will stretch our game (the same as FixedWidth/Height) to take up the entire screen.
			//ShowAll will stretch our game to fit into the screen so that the entire game is shown. This will result in the edges of the screen may have
			//no game visible.
			//ExactFit will stretch (or scale if using integers to scale at optimal resolutions) to fit exactly our image and height to the phone's, exactly.
			//This is being shown with FixedHeight just for illustration reasons.
			//As stated previously, if you want to scale using only integers, create an exact DesignResolution for the smallest device that you will support.
			//In iOS this would be the iPhone4 (3.5inch) which has a 480x320 resolution. So, consider our gameSize of 480x320 the base DesignResolution 
			//(so, the DesignResolution here would be 480x320). Then, for the Resolution, we would use the same size as the DesignResolution to scale at 1x. 
			//We would use a Resolution of 640x480 to scale at 2x. We would use 960x640 to scale at 3x (technically an iPhone 5), and 1920x1440 to scale 
			//at 4x (iPad 3 / 4). This will result in iPhones using linear scaling at 2x, then jumping to 3x, then 4x. However, iPads (since they are rendered at
			//1024x768 in iOS (768x1024 in portrait)) will be using linear scaling thanks to our selected DesignResolution that uses integers and is half
			//the size of the iPad's resolution. If our iPad Resolution was 2048x1536 and our Resolution was 1920x1440, this would result in bilinear scaling
			//for the iPad, which is non-optimal in this scenario. 
			GameView.ResolutionPolicy = CCViewResolutionPolicy.FixedHeight;

			//Half Texel is a nice little setting that allows iOS to better read the pixels from an uncompressed texture and will lead to more crisp looking
			//sprites in the scene.
			CCSprite.DefaultHalfTexelOffset = true;

			// The scene is built from GameView, so it must come after the assignments above.
			Scene = new GameScene(GameView);
		}

		public static void Run()
		{
			GameView.Director.RunWithScene(Scene);
		}

		/// <summary>
		/// A null obj is ignored. The formatter is set up here, but writing happens later on a pool
		/// thread. The method returns before the file is written, and changes made to obj in the
		/// meantime may end up in the file.
		/// </summary>
		public static void SaveObject(object obj, string filename)
		{
			if(obj == null)
			{
				return;
			}

			string storagePath = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			string filePath = Path.Combine(storagePath, filename);

			System.Runtime.Serialization.IFormatter formatter = CreateFormatter();

			ThreadPool.QueueUserWorkItem(o =>
				{
					try
					{
						// Holding the lock keeps the backup copy and the write of one save from
						// interleaving with another save.
						lock(MC.LockObj)
						{
							if(File.Exists(filePath))
							{
								// Copied before the write, so the .bak file holds the previous
								// save if this write fails partway.
								File.Copy(filePath, filePath + ".bak", true);
							}

							// Create empties an existing file, so a shorter save leaves no old bytes.
							using(Stream stream = File.Create(filePath))
							{
								formatter.Serialize(stream, obj);
							}
						}
					}
					catch(Exception ex)
					{
						// The failure is only logged; the caller is never told the save did not
						// happen.
						MC.Curr.LogException(ex);
					}
				});
		}

		/// <summary>The formatter of saves and loads alike, so a bare CCNode written as nothing reads back.</summary>
		static System.Runtime.Serialization.IFormatter CreateFormatter()
		{
			System.Runtime.Serialization.SurrogateSelector surrogateSelector = new System.Runtime.Serialization.SurrogateSelector();
			// SurrogateSelector matches exact types, so this applies only to objects whose runtime
			// type is CCNode itself.
			surrogateSelector.AddSurrogate(typeof(CCNode),
				new System.Runtime.Serialization.StreamingContext(System.Runtime.Serialization.StreamingContextStates.All),
				new CCNodeSurrogate());

			System.Runtime.Serialization.IFormatter formatter = new BinaryFormatter();
			formatter.SurrogateSelector = surrogateSelector;
			return formatter;
		}

		public static object LoadObject(string filename)
		{
			string storagePath = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			string filePath = Path.Combine(storagePath, filename);

			if(File.Exists(filePath))
			{
				try
				{
					using(Stream stream = File.OpenRead(filePath))
					{
						return CreateFormatter().Deserialize(stream);
					}
					
				}
				catch(Exception ex)
				{
					MC.Curr.LogException(ex);

					// There is no recovery when the file is in use or when the name has no "world"
					// in it. The backup overwrites the main file before it is read, and an
					// exception from that read reaches the caller.
					if(!ex.Message.Contains("Sharing violation") && filePath.Contains("world") && File.Exists(filePath + ".bak"))
					{
						File.Copy(filePath + ".bak", filePath, true);

						using(Stream st = File.OpenRead(filePath))
						{
							return CreateFormatter().Deserialize(st);
						}
					}
				}
			}
			// Also reached when the file is missing or the read failed without recovery.
			return null;
		}
	}
}
