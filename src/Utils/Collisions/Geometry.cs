using Microsoft.Xna.Framework;

namespace Minecolony.Utils.Collisions
{
    public class Geometry
    {
        /// <summary>
        /// Determines whether the line between two points crosses or lies within a Rectangle.
        /// </summary>
        /// <param name="p1">A Point.</param>
        /// <param name="p2">A Point.</param>
        /// <param name="r">A Rectangle for comparison.</param>
        /// <returns>Whether the rect and the line collide</returns>
        public static bool LineIntersectsRect(Point p1, Point p2, Rectangle r)
        {
            // A segment lying wholly inside the rectangle crosses no edge, so the last test
            // catches it by requiring both endpoints to be inside.
            return
                LineIntersectsLine(p1, p2, new Point(r.X, r.Y), new Point(r.X + r.Width, r.Y)) ||
                LineIntersectsLine(p1, p2, new Point(r.X + r.Width, r.Y), new Point(r.X + r.Width, r.Y + r.Height)) ||
                LineIntersectsLine(p1, p2, new Point(r.X + r.Width, r.Y + r.Height), new Point(r.X, r.Y + r.Height)) ||
                LineIntersectsLine(p1, p2, new Point(r.X, r.Y + r.Height), new Point(r.X, r.Y)) ||
                (r.Contains(p1) && r.Contains(p2));
        }

        /// <summary>
        /// r and s are the positions along each segment where the two lines meet, and each must
        /// fall within 0 to 1.
        /// </summary>
        private static bool LineIntersectsLine(Point l1p1, Point l1p2, Point l2p1, Point l2p2)
        {
            float q = (l1p1.Y - l2p1.Y) * (l2p2.X - l2p1.X) - (l1p1.X - l2p1.X) * (l2p2.Y - l2p1.Y);
            float d = (l1p2.X - l1p1.X) * (l2p2.Y - l2p1.Y) - (l1p2.Y - l1p1.Y) * (l2p2.X - l2p1.X);

            // Zero d means the segments are parallel or collinear, and they are reported as not
            // crossing even when they overlap.
            if (d == 0)
            {
                return false;
            }

            float r = q / d;

            q = (l1p1.Y - l2p1.Y) * (l1p2.X - l1p1.X) - (l1p1.X - l2p1.X) * (l1p2.Y - l1p1.Y);
            float s = q / d;

            // Endpoints count, so r or s equal to exactly 0 or 1 still returns true.
            if (r < 0 || r > 1 || s < 0 || s > 1)
            {
                return false;
            }

            return true;
        }
    }
}
