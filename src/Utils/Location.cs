using System;
using CocosSharp;

namespace Minecolony.Utils
{
	/// <summary>
	/// A tile position. A tile at x covers pixels [32x - 16, 32x + 16), so a pixel rounds to the
	/// nearest tile centre.
	/// </summary>
	[Serializable]
	public class Location
	{
		public int X;
		public int Y;

		public Location()
		{
		}

		public Location(int x, int y)
		{
			X = x;
			Y = y;
		}

		public Location(CCPoint p) : this(GetLocX(p.X), GetLocY(p.Y))
		{
		}

		public static int GetLocX(float x)
		{
			return (int)Math.Floor((x + GConst.TileWidth / 2) / GConst.TileWidth);
		}

		public static int GetLocY(float y)
		{
			return (int)Math.Floor((y + GConst.TileHeight / 2) / GConst.TileHeight);
		}

		public static CCPoint GetLoc(int x, int y)
		{
			return new CCPoint(x * GConst.TileWidth, y * GConst.TileHeight);
		}
	}
}
