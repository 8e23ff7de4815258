/*
 * A placeable, solid cobblestone item. Placing it puts a CobbleStone block in the world. It uses
 * the shared entity animation sheet at 0.8 scale.
 */
using CocosSharp;
using Minecolony.ContentRuntime.Animations;
using System;

namespace Minecolony.Entities.GameEntities
{
    [Serializable]
    public class CobbleStone : PhysicsEntity
    {
        public CobbleStone()
        {

        }

        public override bool Initialize()
        {
            if (base.Initialize())
            {
                IsPlaceable = true;

                Caption = "Cobble stone";

                PlacedBlockType = Blocks.CobbleStone;

                IsSolid = true;

                LoadAnimations("Content/Animations/entitiesanimations.achx");
                // Animation chosen by name from the sheet loaded just above.
                Animation animation = animations.Find((item) => item.Name == "CobbleStone");

                this.Node.ZOrder = 9999999;
                CurrentAnimation = animation;

                this.Node.Scale = 0.8f;

                return true;
            }
            return false;
        }
    }
}
