// Stand-in for the Android platform (not the real thing): an integer point.
namespace Android.Graphics
{
	public class Point
	{
		public Point()
		{
		}

		public Point(int x, int y)
		{
			X = x;
			Y = y;
		}

		public int X { get; set; }

		public int Y { get; set; }
	}
}
