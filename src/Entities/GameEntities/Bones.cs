/*
 * Bones: a placeable, non-solid item that places no block (Void). It is drawn from the shared
 * entity animation sheet at three times normal scale, with a high z-order.
 */
using CocosSharp;
using Minecolony.ContentRuntime.Animations;
using System;

namespace Minecolony.Entities.GameEntities
{
    [Serializable]
    public class Bones : PhysicsEntity
    {
        public Bones()
        {

        }

        public override bool Initialize()
        {
            if (base.Initialize())
            {
                IsPlaceable = true;

                Caption = "Bones";

                PlacedBlockType = Blocks.Void;

                IsSolid = false;

                LoadAnimations("Content/Animations/entitiesanimations.achx");
                // Picks the animation whose name matches from the sheet loaded just above.
                Animation animation = animations.Find((item) => item.Name == "Bones");
                this.Node.ZOrder = 9999999;
                CurrentAnimation = animation;
                this.Node.Scale = 3f;

                return true;
            }
            return false;
        }
    }
}
