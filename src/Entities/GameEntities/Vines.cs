/*
 * Vines are a kind of ladder with 1 HP that are not solid and make no attach sound. They attach
 * only to a tile with no entities on it. A background tile takes them centered. A solid tile takes
 * them on a side other than the center, and UpdatePosition then switches to the side animation and
 * moves the sprite 22 units left or right.
 */
using Minecolony.ContentRuntime.Animations;
using System;

namespace Minecolony.Entities.GameEntities
{
    [Serializable]
    public class Vines : Ladder
    {
        /// <summary>
        /// Looked up in Initialize. UpdatePosition switches to it for left or right placement.
        /// </summary>
        Animation vinesSide;

        public Vines()
        {
            InitialHP = 1;
            HP = InitialHP;
        }

        public override bool Initialize()
        {
            if (base.Initialize())
            {
                IsAttachable = true;

                AttachingSound = "";

                Caption = "Vines";

                PlacedBlockType = Blocks.Void;

                IsSolid = false;


                LoadAnimations("Content/Animations/entitiesanimations.achx");

                Animation animation = animations.Find((item) => item.Name == "Vines");
                vinesSide = animations.Find((item) => item.Name == "VinesSide");
                CurrentAnimation = animation;

                this.Node.ZOrder = 999999999;
                this.Node.Scale = 1f;

                return true;
            }
            return false;
        }

        internal override bool Attach(Tile tile, Direction direction, bool playSound = true)
        {
            if (tile != null)
            {
                // A tile that already holds any entity refuses the vines.
                if (tile.Entities.Count == 0)
                {
                    if (tile.IsBackground == true && tile.IsAttachable)
                    {
                        // On a background tile the incoming direction is ignored, and the overload
                        // without a direction is used.
                        Direction = Entities.Direction.Center;
                        return base.Attach(tile, playSound);
                    }
                    else if (tile.IsSolid == true && tile.IsAttachable && direction != Entities.Direction.Center)
                    {
                        base.Attach(tile, direction, playSound);
                        return true;
                    }
                }
            }
            return false;
        }

        public override void UpdatePosition()
        {
            // Inventory items and entities without a sprite are not positioned.
            if (IsInventoryItem || Sprite == null)
                return;

            // The base UpdatePosition is not called. Top, Bottom and Center leave the animation
            // and SpritePositionX as they were.
            if (this.Direction == Entities.Direction.Left)
            {
                CurrentAnimation = vinesSide;
                SpritePositionX = -22;
            }
            else if (this.Direction == Entities.Direction.Right)
            {
                CurrentAnimation = vinesSide;
                SpritePositionX = 22;
            }
           

            // Only the X offset is copied to the sprite.
            this.Sprite.PositionX = SpritePositionX;
        }
    }
}
