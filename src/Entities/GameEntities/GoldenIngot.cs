/*
 * A solid golden ingot item that places no block. It shares the gold light color of the coins and
 * is drawn at 0.8 scale with a high z-order.
 */
using CocosSharp;
using Minecolony.ContentRuntime.Animations;
using System;

namespace Minecolony.Entities.GameEntities
{
    [Serializable]
    public class GoldenIngot : PhysicsEntity
    {
        public GoldenIngot()
        {

        }

        public override bool Initialize()
        {
            if (base.Initialize())
            {
                Caption = "Golden ingot";
                PlacedBlockType = Blocks.Void;
                IsSolid = true;
                LoadAnimations("Content/Animations/entitiesanimations.achx");
                Animation animation = animations.Find((item) => item.Name == "GoldenIngot");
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
