using CocosSharp;
using Minecolony.ContentRuntime.Animations;
using Minecolony.Utils;
using System;

namespace Minecolony.Entities.GameEntities
{
    /// <summary>
    /// One-HP flower. It needs a grass or dirt tile to attach and is disposed when the tile at its
    /// location changes to another type.
    /// </summary>
    [Serializable]
    public class YellowFlower : PhysicsEntity
    {
        private float checkLifeTimer;

        public YellowFlower()
        {
            InitialHP = 1;
            HP = InitialHP;
        }

        public override bool Initialize()
        {
            if (base.Initialize())
            {
                IsAttachable = true;

                Caption = "Yellow flower";

                PlacedBlockType = Blocks.Void;

                IsSolid = false;

                LoadAnimations("Content/Animations/entitiesanimations.achx");

                Animation animation = animations.Find((item) => item.Name == "YellowFlower");
                CurrentAnimation = animation;

                this.Node.ZOrder = 9999999;
                this.Node.Scale = 1.5f;

                return true;
            }
            return false;
        }

        /// <summary>
        /// Only grass and dirt are accepted. A null tile or another type fails without calling the
        /// base.
        /// </summary>
        internal override bool Attach(Tile tile, Direction direction, bool playSound = true)
        {
            if (tile != null)
            {
                if (tile.TileType == Blocks.Grass || tile.TileType == Blocks.Dirt)
                {
                    return base.Attach(tile, direction, playSound);
                }
            }
            return false;
        }

        /// <summary>
        /// Does nothing while paused. The tile is checked at most once per second, and the timer
        /// resets to 0 afterwards.
        /// </summary>
        public override void PerformActivity(float seconds)
        {
            if (!GameController.Scene.GamePlaying)
                return;

            base.PerformActivity(seconds);
            checkLifeTimer += seconds;

            if (checkLifeTimer > 1)
            {
                checkLifeTimer = 0;

                if (IsAttached)
                {
                    Tile tileAt = MC.Curr.World.GetTileAt(LocationX, LocationY);
                    // && is evaluated before ||: a missing tile, or one that is neither grass nor
                    // dirt, disposes the flower.
                    if (tileAt == null || tileAt.TileType != Blocks.Grass && tileAt.TileType != Blocks.Dirt)
                    {
                        Dispose();
                    }
                }
            }
        }
    }
}
