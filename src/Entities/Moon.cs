/*
 * Shows the moon sprite in its own node. Each Update places it on a circle of radius 180 around
 * (300, 90), raised by 50, with the angle taken from the world's hour.
 */
using CocosSharp;
using Minecolony.Utils;
using System;

namespace Minecolony.Entities
{
    public class Moon
    {
        [NonSerialized]
        private CCSprite Sprite;

        [NonSerialized]
        private CCNode node;
        public CCNode Node
        {
            get
            {
                if (node == null)
                {
                    this.node = new CCNode();
                }
                return this.node;
            }
        }

        public Moon()
        {
            var mapSpriteFrame = GameController.SpriteSheet.Frames.Find(item => item.TextureFilename == "moon.png");
            this.Sprite = new CCSprite(mapSpriteFrame);
            this.Sprite.BlendFunc = CCBlendFunc.AlphaBlend;
            this.Node.AddChild(this.Sprite, 999999);
        }


        public void Update()
        {
            float a = 180;
            double angle = 0;

            // From hour 20 the angle runs from 3.14 at 20 (left, x 120) to 1.57 at 24 (top, x
            // 300). Before 20 the next formula applies instead, giving 1.57 at 0 and 0 at 4
            // (right, x 480).
            angle = (-1 * (MC.Curr.World.TimeHour - 20) / (8)) * 3.14 + 3.14;
            if (MC.Curr.World.TimeHour >= 0 && MC.Curr.World.TimeHour < 20)
            {
                angle = ((1f - (MC.Curr.World.TimeHour / (8f))) * 3.14) - 1.57;
            }

            int x = (int)(300 + (double)a * Math.Cos(angle));
            int y = (int)(90 + (double)a * Math.Sin(angle));

            this.Node.PositionX = x;
            this.Node.PositionY = y + 50;
        }
    }
}
