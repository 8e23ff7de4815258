/*
 * Builds one drifting cloud: a sprite picked by a random number from the shared sprite sheet, with
 * random speed, scale and flips, held in its own node. Sky creates the clouds, calls Update on
 * them every few frames and tints their sprites. Each Update moves the node right, stretches it
 * and fades it until it passes x 700, where it is reset to x -100 at a random height.
 */
using CocosSharp;
using System;

namespace Minecolony.Entities
{
    public class Cloud
    {
        [NonSerialized]
        public CCSprite Sprite;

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
        public string SpriteFilename { get; set; }
        public float Speed { get; set; }
        public float Size { get; set; }

        public float Opacity { get; set; }

        public Cloud()
        {

            this.SpriteFilename = "cloud" + CCRandom.GetRandomInt(1, 3) + ".png";

            var mapSpriteFrame = GameController.SpriteSheet.Frames.Find(item => item.TextureFilename == this.SpriteFilename);
            this.Sprite = new CCSprite(mapSpriteFrame);
            this.Sprite.BlendFunc = CCBlendFunc.AlphaBlend;
            this.Node.AddChild(this.Sprite, 999999);

            // Speed is both the step in x per Update and the growth rate of the node's stretch, so
            // a slow cloud also stretches slowly.
            Speed = CCRandom.GetRandomFloat(0.0f, 1.0f);
            Size = CCRandom.GetRandomFloat(1.0f, 3.0f);
            this.Sprite.Scale = Size;
            if (CCRandom.GetRandomInt(0, 100) < 50)
            {
                this.Sprite.FlipX = true;
            }
            if (CCRandom.GetRandomInt(0, 100) < 50)
            {
                this.Sprite.FlipY = true;
            }

            this.Opacity = 150;
        }

        public void Update()
        {
            this.Node.PositionX += Speed;
            this.Node.ScaleX += 0.01f * Speed;
            this.Node.ScaleY += 0.002f * Speed;
            // Fades to nothing and stays there until it respawns.
            this.Opacity = Math.Max(0, this.Opacity - 0.05f);
            this.Sprite.Opacity = (byte)(this.Opacity);
            
            // Opacity drops by 0.05 per call, so from 255 it takes 5100 calls to reach 0.
            if (this.Node.PositionX > 700)
            {
                this.Opacity = 255;
                // The sprite already holds the Size scale.
                this.Node.ScaleX = 1;
                this.Node.ScaleY = 1;
                this.Node.PositionY = CCRandom.GetRandomFloat(180, 360f);
                this.Node.PositionX = -100;
            }
        }
    }
}
