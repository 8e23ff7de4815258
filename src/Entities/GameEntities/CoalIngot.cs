/*
 * A coal item that is solid and places no block. It carries an energy amount that defaults to 25
 * when not already set.
 */
using CocosSharp;
using Minecolony.ContentRuntime.Animations;
using System;

namespace Minecolony.Entities.GameEntities
{
    [Serializable]
    public class CoalIngot : PhysicsEntity
    {
        public CoalIngot()
        {

        }

        public override bool Initialize()
        {
            if (base.Initialize())
            {
                // The default applies only if either value is zero. For example, Energy 10 with
                // InitialEnergy 25 is kept, but Energy 0 resets both to 25.
                if(Energy == 0 || InitialEnergy == 0)
                {
                    InitialEnergy = 25f;
                    Energy = InitialEnergy;
                }

                Caption = "Coal";
                PlacedBlockType = Blocks.Void;
                IsSolid = true;
                LoadAnimations("Content/Animations/entitiesanimations.achx");
                Animation animation = animations.Find((item) => item.Name == "CoalIngot");
                CurrentAnimation = animation;
                this.Node.ZOrder = 9999999;

                this.Node.Scale = 0.8f;

                return true;
            }
            return false;
        }
    }
}
