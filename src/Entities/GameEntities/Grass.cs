/*
 * A grass tuft with 1 HP that is not solid. It can only attach to grass or dirt tiles. While play
 * is running it keeps a timer, and when more than a second has built up, an attached tuft checks
 * its tile and disposes itself if the tile is missing or is no longer grass or dirt.
 */
using CocosSharp;
using Minecolony.ContentRuntime.Animations;
using Minecolony.Utils;
using System;

namespace Minecolony.Entities.GameEntities
{
    [Serializable]
    public class Grass : PhysicsEntity
    {
        /// <summary>
        /// Seconds since the last tile check. It resets to 0 once it passes 1.
        /// </summary>
        private float checkLifeTimer;

        public Grass()
        {
            InitialHP = 1;
            HP = InitialHP;
        }

        public override bool Initialize()
        {
            if (base.Initialize())
            {
                IsAttachable = true;

                Caption = "Grass";

                PlacedBlockType = Blocks.Void;

                IsSolid = false;

                LoadAnimations("Content/Animations/entitiesanimations.achx");

                Animation animation = animations.Find((item) => item.Name == "Grass");
                CurrentAnimation = animation;

                this.Node.ZOrder = 9999999;
                this.Node.Scale = 1f;

                return true;
            }
            return false;
        }

        internal override bool Attach(Tile tile, Direction direction, bool playSound = true)
        {
            // Attaching to null or to a tile that is not grass or dirt fails, and the base is
            // never called.
            if(tile != null)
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

            // For example, frames of 0.3 s add up to 1.2 on the fourth frame, which sets off a
            // check.
            if (checkLifeTimer > 1)
            {
                checkLifeTimer = 0;

                // Detached tufts are never disposed by this check.
                if (IsAttached)
                {
                    Tile tileAt = MC.Curr.World.GetTileAt(LocationX, LocationY);
                    // && binds before ||, so this reads: no tile, or a tile that is neither grass
                    // nor dirt.
                    if (tileAt == null || tileAt.TileType != Blocks.Grass && tileAt.TileType != Blocks.Dirt)
                    {
                        Dispose();
                    }
                }
            }
        }
    }
}
