/*
 * An algae plant that has 1 HP, can be attached and is not solid. It shows one animation while
 * attached and another once it comes loose. Each frame, while play is running and its chunk is
 * loaded, it looks at the tile at its own location. If that tile is neither water nor sand, or is
 * water less than half full, it detaches from the tile it hangs on.
 */
using CocosSharp;
using Minecolony.ContentRuntime.Animations;
using Minecolony.Utils;
using System;

namespace Minecolony.Entities.GameEntities
{
    [Serializable]
    public class Algae : PhysicsEntity
    {
        /// <summary>
        /// Looked up by name in Initialize and restored by both Attach overloads.
        /// </summary>
        Animation algaeAnimation;
        /// <summary>
        /// Looked up by name in Initialize and shown after Detatch.
        /// </summary>
        Animation algaeDetachtedAnimation;

        public Algae()
        {
            InitialHP = 1;
            HP = InitialHP;
        }

        public override bool Initialize()
        {
            if (base.Initialize())
            {
                IsAttachable = true;

                Caption = "Algae";

                PlacedBlockType = Blocks.Void;

                IsSolid = false;

                LoadAnimations("Content/Animations/entitiesanimations.achx");

                algaeAnimation = animations.Find((item) => item.Name == "Algae");
                algaeDetachtedAnimation = animations.Find((item) => item.Name == "AlgaeDetatched");

                CurrentAnimation = algaeAnimation;

                this.Node.ZOrder = 9999999;
                this.Node.Scale = 1f;

                return true;
            }
            return false;
        }

        public override void PerformActivity(float seconds)
        {
            // No checks run while the game is paused or the world is still being filled.
            if (!GameController.Scene.GamePlaying || GameController.Scene.PopulatingWorld)
                return;

            if (CurrentChunk == null || CurrentChunk.ChunkLoaded == false)
                return;

            base.PerformActivity(seconds);

            Tile tileAt = MC.Curr.World.GetTileAt(LocationX, LocationY);

            // For example, a water tile with FilledState 0.3 makes it detach, water at 0.5 or more
            // keeps it, and a sand tile keeps it at any fill.
            if (tileAt == null || (tileAt.TileType != Blocks.Water && tileAt.TileType != Blocks.Sand) || (tileAt.TileType == Blocks.Water && tileAt.FilledState < 0.5f))
            {
                tileAt = MC.Curr.World.GetTileAt(LocationX, LocationY);
                // Detaches from the tile it is attached to, not from the tile found at its
                // location.
                Detatch(AttachedToTile);
            }
        }

        public override void Detatch(Tile tileToDetatch)
        {
            base.Detatch(tileToDetatch);
            CurrentAnimation = algaeDetachtedAnimation;
            // The base flag is cleared at the same time as the animation swap.
            singleAnimationPerformed = false;
        }

        internal override bool Attach(Tile tile, bool playSound = true)
        {
            // The attached animation is set before base.Attach runs, so it stays set even if the
            // attach fails.
            CurrentAnimation = algaeAnimation;
            return base.Attach(tile, playSound);
        }

        internal override bool Attach(Tile tile, Direction direction, bool playSound = true)
        {
            CurrentAnimation = algaeAnimation;
            return base.Attach(tile, direction, playSound);
        }
    }
}
