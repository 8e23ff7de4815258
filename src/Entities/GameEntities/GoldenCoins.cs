/*
 * A solid golden coins item that places no block. It gives off a gold-colored light and is drawn
 * at 0.8 scale with a high z-order.
 */
using CocosSharp;
using Minecolony.ContentRuntime.Animations;
using System;

namespace Minecolony.Entities.GameEntities
{
    [Serializable]
    public class GoldenCoins : PhysicsEntity
    {
        public GoldenCoins()
        {

        }

        public override bool Initialize()
        {
            if (base.Initialize())
            {
                Caption = "Golden coins";
                PlacedBlockType = Blocks.Void;
                IsSolid = true;
                LoadAnimations("Content/Animations/entitiesanimations.achx");
                Animation animation = animations.Find((item) => item.Name == "GoldenCoins");
                CurrentAnimation = animation;
                // The light is set up once in Initialize, using an RGB color and a value of 255.
                LightEmitting = new Light(new CCColor3B(255, 216, 0), 255);
                this.Node.ZOrder = 9999999;

                this.Node.Scale = 0.8f;

                return true;
            }
            return false;
        }
    }
}
