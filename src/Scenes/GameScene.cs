using System;
using CocosSharp;

namespace Minecolony.Scenes
{
	public class GameScene : CCScene
	{
		public bool GamePlaying;
		public bool CanShowInterstital;
		public bool CanResume;
		public bool PopulatingWorld;
		public CCNode Sky1;

		public GameScene(CCGameView gameView) : base(gameView)
		{
		}

		public void Initialize()
		{
		}

		public void CenterCameraAroundPlayer()
		{
		}

		public void BackToMenu()
		{
		}
	}
}
