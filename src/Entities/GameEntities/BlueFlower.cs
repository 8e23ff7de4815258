/*
 * A blue flower that has 1 HP and is not solid. It can only be attached to grass or dirt tiles.
 * About once a second of play time, an attached flower checks the tile at its location and
 * disposes itself if that tile is gone or is neither grass nor dirt.
 */
using CocosSharp;
using Minecolony.ContentRuntime.Animations;
using Minecolony.Utils;
using System;

namespace Minecolony.Entities.GameEntities
{
    [Serializable]
    public class BlueFlower : PhysicsEntity
    {
        /// <summary>
        /// Adds up frame seconds and goes back to 0 each time it passes 1, so the tile check is
        /// spaced out.
        /// </summary>
        private float checkLifeTimer;

        public BlueFlower()
        {
            InitialHP = 1;
            HP = InitialHP;
        }

        public override bool Initialize()
        {
            if (base.Initialize())
            {
                IsAttachable = true;

                Caption = "Blue flower";

                PlacedBlockType = Blocks.Void;

                IsSolid = false;

                LoadAnimations("Content/Animations/entitiesanimations.achx");

                Animation animation = animations.Find((item) => item.Name == "BlueFlower");
                CurrentAnimation = animation;

                this.Node.ZOrder = 9999999;
                this.Node.Scale = 1.5f;

                return true;
            }
            return false;
        }

        internal override bool Attach(Tile tile, Direction direction, bool playSound = true)
        {
            // A null tile or any other tile type returns false without calling the base attach.
            if (tile != null)
            {
                if (tile.TileType == Blocks.Grass || tile.TileType == Blocks.Dirt)
                {
                    return base.Attach(tile, direction, playSound);
                }
            }
            return false;
        }

        public override void PerformActivity(float seconds)
        {
            if (!GameController.Scene.GamePlaying)
                return;

            base.PerformActivity(seconds);
            checkLifeTimer += seconds;

            // For example, with 0.4 s frames the total reaches 1.2 on the third frame, so the
            // check runs then.
            if (checkLifeTimer > 1)
            {
                checkLifeTimer = 0;

                if (IsAttached)
                {
                    Tile tileAt = MC.Curr.World.GetTileAt(LocationX, LocationY);
                    // Because && binds tighter than ||, this disposes when the tile is null or
                    // when it is neither grass nor dirt.
                    if (tileAt == null || tileAt.TileType != Blocks.Grass && tileAt.TileType != Blocks.Dirt)
                    {
                        Dispose();
                    }
                }
            }
        }
    }
}
