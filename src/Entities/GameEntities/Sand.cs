/*
 * A placeable, solid sand item. Placing it puts a Sand block into the world. It uses the shared
 * entity animation sheet at 0.8 scale.
 */
using CocosSharp;
using Minecolony.ContentRuntime.Animations;
using System;

namespace Minecolony.Entities.GameEntities
{
    [Serializable]
    public class Sand : PhysicsEntity
    {
        public Sand()
        {

        }

        public override bool Initialize()
        {
            if (base.Initialize())
            {
                IsPlaceable = true;

                Caption = "Sand";

                PlacedBlockType = Blocks.Sand;

                IsSolid = true;

                LoadAnimations("Content/Animations/entitiesanimations.achx");
                // Animation chosen by name from the sheet loaded just above.
                Animation animation = animations.Find((item) => item.Name == "Sand");

                this.Node.ZOrder = 9999999;
                CurrentAnimation = animation;
                this.Node.Scale = 0.8f;

                return true;
            }
            return false;
        }
    }
}
