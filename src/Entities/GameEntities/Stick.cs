/*
 * A physics stick item. Initialize gives it a caption, marks it solid, sets no transform target
 * with a transform energy level of 5, and shows the Stick animation at 0.8 scale.
 */
using CocosSharp;
using Minecolony.ContentRuntime.Animations;
using Minecolony.Utils;
using System;

namespace Minecolony.Entities.GameEntities
{
    [Serializable]
    public class Stick : PhysicsEntity
    {
        public Stick()
            : base()
        {
        }

        public override bool Initialize()
        {
            if (base.Initialize())
            {
                Caption = "Stick";

                PlacedBlockType = Blocks.Void;

                IsSolid = true;
                // With no transform type, Stove.UpdateStoveState skips a stick used as an
                // ingredient, so the level of 5 is not reached there.
                TransformedEntityType = null;
                TransformEnergyLevel = 5;


                LoadAnimations("Content/Animations/entitiesanimations.achx");

                Animation anim = animations.Find(item => item.Name == "Stick");
                CurrentAnimation = anim;
                Node.ZOrder = 9999999;
                Node.Scale = 0.8f;



                return true;
            }
            return false;
        }
    }
}
