/*
 * Defines a non-hostile living entity that starts holding a cobblestone, loads its walk and punch
 * animations on initialization, and can dig nearby points. PerformActivity advances the
 * pathfinding timer, then runs the base activity and the animation step. Dig turns the punch
 * toward the target, and CanDig keeps digging within one and a half tiles.
 */
using System;
using CocosSharp;
using Minecolony.ContentRuntime.Animations;
using Minecolony.Entities.GameEntities;
using Minecolony.Utils;

namespace Minecolony.Entities
{
    [Serializable]
    public class FriendlyNPC : LivingEntity
    {

        public bool IsDigging { get; set; }
        public GameEntity CurrentHoldingItemInHand { get; set; }
        public bool IsAnimal = false;
        public FriendlyNPC()
        {
            CurrentHoldingItemInHand = new CobbleStone();
        }

        public override bool Initialize()
        {

            if (base.Initialize())
            {
                // Clears any destination so the entity starts idle; this runs only when base
                // initialization succeeds.
                Destination = null;
                // Define animations

                LoadAnimations("Content/Animations/playeranimations.achx");

                walkLeftAnimation = animations.Find((item) => item.Name == "WalkLeft");
                walkRightAnimation = animations.Find((item) => item.Name == "WalkRight");
                punchLeftAnimation = animations.Find((item) => item.Name == "PunchLeft");
                punchRightAnimation = animations.Find((item) => item.Name == "PunchRight");

                // A very large Z order draws this node above nodes with lower values.
                Node.ZOrder = 99999999;
                Node.Scale = 3.7f;

                return true;
            }
            else
            {
                return false;
            }

        }

        public override void PerformActivity(float seconds)
        {
            try
            {
                timeSinceLastPathfinding += seconds;
                base.PerformActivity(seconds);
                AssignAnimation(seconds);
            }
            catch(Exception e)
            {
                // The exception is logged and swallowed, so it does not leave this method.
                MC.Curr.LogException(e);
            }
        }

        public override void AssignAnimation(float seconds)
        {
            base.AssignAnimation(seconds);
        }

        internal void Dig(CCPoint digPoint)
        {
            IsDigging = true;
            // Points left of the entity use the left punch; points at the same X or to the right
            // use the right punch.
            if(digPoint.X < Node.PositionX)
            {
                CurrentAnimation = punchLeftAnimation;
                IsLoopingAnimation = true;
            }
            else
            {
                CurrentAnimation = punchRightAnimation;
                IsLoopingAnimation = true;
            }
        }

        internal bool CanDig(CCPoint digPoint)
        {
            // Distance is measured in tiles: a point 1.4 tile widths away passes, and one exactly
            // 1.5 away fails.
            return (CCPoint.Distance(digPoint, Node.Position) / GConst.TileWidth) < 1.5f;
        }
    }
}
