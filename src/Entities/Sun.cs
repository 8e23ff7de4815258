/*
 * Places the sun sprite on a semicircular arc driven by the world's hour of day. The sprite sits
 * inside a node that is created on first access, and Update moves that node each time it is called
 * and applies SunColor, which must be set beforehand.
 */
using System;
using CocosSharp;
using Minecolony.Utils;

namespace Minecolony.Entities
{
    public class Sun
    {
        [NonSerialized]
        CCSprite Sprite;

        [NonSerialized]
        CCNode node;
        public CCNode Node
        {
            get
            {
                if (node == null)
                {
                    node = new CCNode();
                }
                return node;
            }
        }

        public CCColor3B SunColor;

        public Sun()
        {
            var spriteFrame = GameController.SpriteSheet.Frames.Find((CCSpriteFrame item) => item.TextureFilename == "sun.png");
            this.Sprite = new CCSprite(spriteFrame);
            this.Sprite.BlendFunc = CCBlendFunc.AlphaBlend;
            // The very high z-order keeps the sun above the node's other children.
            this.Node.AddChild(this.Sprite, 999999);
        }

        public void Update()
        {
            var a = 180.0f;

            var time = MC.Curr.World.TimeHour;
            // Maps hour 6 to angle π and hour 21 to angle 0, so the sun climbs from the left,
            // peaks at 13.5 and sets on the right.
            double th = -1.0f * (time - 6.0f) / 15.0f * 3.14 + 3.14;
            // Arc of radius 180 around (300, 90): hour 6 gives x 120, y 90; hour 13.5 gives x 300,
            // y 270.
            float x = (int)(300 + a * System.Math.Cos(th));
            float y = (int)(90 + a * System.Math.Sin(th));

            this.Node.PositionX = x;
            this.Node.PositionY = y + 50;
            this.Sprite.Color = this.SunColor;
        }
    }
}
