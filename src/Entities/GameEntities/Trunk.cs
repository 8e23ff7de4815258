/*
 * A physics trunk item that places a Trunk block. Used as a stove ingredient, it turns into a
 * CoalIngot once its energy passes 15. Initialize shows the Trunk animation at 0.8 scale.
 */
using CocosSharp;
using Minecolony.ContentRuntime.Animations;
using Minecolony.Utils;
using System;

namespace Minecolony.Entities.GameEntities
{
    [Serializable]
    public class Trunk : PhysicsEntity
    {
        public Trunk()
            : base()
        {
        }

        public override bool Initialize()
        {
            if (base.Initialize())
            {
                // The transform target is stored as a full type name. The stove creates that type
                // by reflection and compares it with its product's ItemType.
                TransformedEntityType = typeof(CoalIngot).ToString();
                // In a stove, this level takes about 1500 burning ticks at 0.01 energy per tick.
                TransformEnergyLevel = 15;
                                this.Caption = "Trunk";
                PlacedBlockType = Blocks.Trunk;

                IsSolid = true;



                LoadAnimations("Content/Animations/entitiesanimations.achx");

                Animation anim = animations.Find(item => item.Name == "Trunk");
                CurrentAnimation = anim;
                Node.ZOrder = 9999999;
                Node.Scale = 0.8f;



                return true;
            }
            return false;
        }
    }
}
