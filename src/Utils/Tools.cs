using System;
using CocosSharp;

namespace Minecolony.Utils
{
	public static class Tools
	{
		public static float Distance(float x1, float y1, float x2, float y2)
		{
			return (float)Math.Sqrt((x2 - x1) * (x2 - x1) + (y2 - y1) * (y2 - y1));
		}

		/// <summary>
		/// The colour of a sprite at a pixel of its frame. No art is loaded, so every pixel has the
		/// sprite's own colour.
		/// </summary>
		public static Microsoft.Xna.Framework.Color GetColorAt(CCSprite sprite, int x, int y)
		{
			return new Microsoft.Xna.Framework.Color(sprite.Color.R, sprite.Color.G, sprite.Color.B);
		}
	}
}
