/*
 * A 32×32 node that carries a Direction, Center by default. With debug display on, its constructor
 * draws a translucent grey square with a dark outline.
 */
using CocosSharp;
using Minecolony.Utils;

namespace Minecolony.Entities.Controller
{
    public class ActionButton : CCNode
    {
        /// <summary>
        /// Always the same rectangle in the button's own coordinates, whatever its position.
        /// </summary>
        public CCRect BoundingBox {
            get { return new CCRect (0, 0, 32, 32); }
        }

        public Direction Direction = Direction.Center;

        public ActionButton ()
        {
            if (MC.Curr.ShowDebugActionButtons) {
                var cr = new CCDrawNode ();
                cr.DrawRect (new CCRect (0, 0, 32, 32), new CCColor4B ((byte)(25), (byte)(25), (byte)(25), (byte)(100)), 1, new CCColor4B ((byte)0, (byte)0, (byte)0, (byte)200));
                this.AddChild (cr);
            }
        }
    }
}
