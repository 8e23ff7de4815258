/*
 * A solid diamond item that gives off a blue light and plays the "stone" hit sound. When attached
 * to a tile, UpdatePosition moves its sprite 16 units toward the side given by its direction. The
 * z-order is set in Initialize, Attach and UpdatePosition, each with a different value.
 */
using CocosSharp;
using Minecolony.ContentRuntime.Animations;
using System;

namespace Minecolony.Entities.GameEntities
{
    [Serializable]
    public class Diamond : PhysicsEntity
    {
        public Diamond()
        {

        }

        public override bool Initialize()
        {
            if (base.Initialize())
            {
                Caption = "Diamond";

                PlacedBlockType = Blocks.Void;

                IsSolid = true;

                hitSound = "stone";

                LoadAnimations("Content/Animations/entitiesanimations.achx");
                Animation animation = animations.Find((item) => item.Name == "Diamond");
                CurrentAnimation = animation;

                LightEmitting = new Light(new CCColor3B(5, 186, 246), 255);

                // The starting z-order depends on whether it is already attached when initialized.
                if (IsAttached == true)
                {
                    this.Node.ZOrder = 999999;
                }
                else
                {
                    this.Node.ZOrder = 999999999;
                }


                this.Node.Scale = 1f;

                return true;
            }
            return false;
        }

        internal override bool Attach(Tile tile, Direction direction, bool playSound = true)
        {
            if (base.Attach(tile, direction, playSound))
            {
                // UpdatePosition sets z-order 999999999, and the next line replaces it with -49.
                // So -49 holds after attaching until UpdatePosition runs again.
                UpdatePosition();
                this.Node.ZOrder = -49;
                return true;
            }
            return false;
        }

        public override void UpdatePosition()
        {
            base.UpdatePosition();

            // Left and Right change only X, so Y keeps whatever the base call set. Top and Bottom
            // set both axes. Center changes neither.
            if(this.Direction == Entities.Direction.Left)
            {
                SpritePositionX = -16;
            }    
            else if (this.Direction == Entities.Direction.Right)
            {
                SpritePositionX = 16;
            }
            else if (this.Direction == Entities.Direction.Top)
            {
                SpritePositionX = 0;
                SpritePositionY = 16;
            }
            else if (this.Direction == Entities.Direction.Bottom)
            {
                SpritePositionX = 0;
                SpritePositionY = -16;
            }

            // Every call resets z-order to 999999999, whatever Attach set before.
            this.Node.ZOrder = 999999999;
        }
    }
}
