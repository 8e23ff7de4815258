/*
 * A red flower with 1 HP that is not solid. It attaches only to grass or dirt. During play, an
 * attached flower rechecks the tile under it about once a second and disposes itself when that
 * tile is missing or has turned into some other type.
 */
using CocosSharp;
using Minecolony.ContentRuntime.Animations;
using Minecolony.Utils;
using System;

namespace Minecolony.Entities.GameEntities
{
    [Serializable]
    public class RedFlower : PhysicsEntity
    {
        /// <summary>
        /// Collects frame time between tile checks and goes back to zero after each check.
        /// </summary>
        private float checkLifeTimer;

        public RedFlower()
        {
            InitialHP = 1;
            HP = InitialHP;
        }

        public override bool Initialize()
        {
            if (base.Initialize())
            {
                IsAttachable = true;

                Caption = "Red flower";

                PlacedBlockType = Blocks.Void;

                IsSolid = false;

                LoadAnimations("Content/Animations/entitiesanimations.achx");

                Animation animation = animations.Find((item) => item.Name == "RedFlower");
                CurrentAnimation = animation;

                this.Node.ZOrder = 9999999;
                this.Node.Scale = 1.5f;

                return true;
            }
            return false;
        }

        internal override bool Attach(Tile tile, Direction direction, bool playSound = true)
        {
            // Returns false without calling the base for a null tile or any tile type other than
            // grass or dirt.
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

            // For example, 0.5 s frames give 0.5 and then 1.0, which is not over 1, so the check
            // runs on the third frame at 1.5.
            if (checkLifeTimer > 1)
            {
                checkLifeTimer = 0;

                if (IsAttached)
                {
                    Tile tileAt = MC.Curr.World.GetTileAt(LocationX, LocationY);
                    // With && evaluated first, this is true for a null tile or for a tile that is
                    // neither grass nor dirt.
                    if( tileAt == null || tileAt.TileType != Blocks.Grass && tileAt.TileType != Blocks.Dirt)
                    {
                        Dispose();
                    }
                }
            }
        }
    }
}
