using System;
using CocosSharp;

namespace Minecolony.Utils
{
	public static class VectorHelpers
	{
		/// <summary>Rotates clockwise by positive degrees: (0, d) turned by 90 points right.</summary>
		public static void RotateVector(ref CCVector2 vector, float degrees)
		{
			var radians = CCMathHelper.ToRadians(degrees);
			var cos = (float)Math.Cos(radians);
			var sin = (float)Math.Sin(radians);
			vector = new CCVector2(vector.X * cos + vector.Y * sin, -vector.X * sin + vector.Y * cos);
		}
	}
}
