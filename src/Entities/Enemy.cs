/*
 * Drives a hostile creature that reuses the player's animation file. Initialize loads the walk and
 * punch animations and subscribes to LookForDestination, whose handler first tries to head for the
 * player and otherwise wanders. Each scheduled PerformActivity tick runs the base activity and
 * then picks a walk or idle animation from horizontal velocity, but only while the game is playing
 * and the node is visible. Dig switches to a punch animation facing the dig point, and CanDig
 * tests whether that point is within reach.
 */
using System;
using CocosSharp;
using Minecolony.Entities.GameEntities;
using Minecolony.Utils;

namespace Minecolony.Entities
{
    [Serializable]
    public class Enemy : LivingEntity
    {
        public bool IsDigging { get; set; }
        public GameEntity CurrentHoldingItemInHand { get; set; }



        /// <summary>
        /// Every GameEntity constructor calls Init, which calls the virtual Initialize, so the
        /// animation setup in Initialize has already run before this body sets the held item.
        /// </summary>
        public Enemy()
        {
            this.CurrentHoldingItemInHand = new CobbleStone();
        
        }

        public override bool Initialize()
        {
            if (base.Initialize())
            {
                this.Destination = null;
                // The animation list must be loaded before the Find lookups below. Find yields
                // null for a missing name, and PerformSpriteAnimation then draws nothing while
                // that animation is current.
                LoadAnimations("Content/Animations/playeranimations.achx");
                this.walkLeftAnimation = this.animations.Find(item => item.Name == "WalkLeft");
                this.walkRightAnimation = this.animations.Find(item => item.Name == "WalkRight");
                this.punchLeftAnimation = this.animations.Find(item => item.Name == "PunchLeft");
                this.punchRightAnimation = this.animations.Find(item => item.Name == "PunchRight");
                this.Node.ZOrder = 99999999;
                // Scale 3.7 also shrinks the fire emitter scale in PerformOnFire.
                Node.Scale = 3.7f;
                // The handler is attached once per successful Initialize, which base.Initialize
                // allows only while IsInitialized is false.
                this.LookForDestination += Enemy_LookForDestination;

                return true;
            }
            return false;
        }

        public override void PerformActivity(float seconds)
        {
            try
            {
                if (!GameController.Scene.GamePlaying)
                {
                    return;
                }
                if (!this.Node.Visible)
                {
                    return;
                }
                base.PerformActivity(seconds);
                this.AssignAnimation(seconds);

               
            }
            catch (Exception e)
            {
               MC.Curr.LogException(e);
               
            }

        }

        private void Enemy_LookForDestination(object sender, EventArgs e)
        {
            if (!this.SearchForPlayer())
            {
                this.WanderAround();
            }

        }

        /// <summary>
        /// Acts only when the player is inside a 600-pixel box (100 * 2 * 3) on both axes and no
        /// destination is set yet. DestinationSet becomes true before the path search and is not
        /// cleared here. For example, a player 700 pixels away gives false, and the handler falls
        /// back to WanderAround.
        /// </summary>
        private bool SearchForPlayer()
        {
            bool move = false;

            Player player = MC.Curr.World.Player;


            float diff = Math.Abs(player.Node.PositionX - this.Node.PositionX);
            float diffY = Math.Abs(player.Node.PositionY - this.Node.PositionY);

            if (diff < 100 * 2 * 3 && diffY < 100 * 2 * 3 && !this.DestinationSet)
            {
                this.DestinationSet = true;
                int locX = Location.GetLocX(player.Node.PositionX);
                int locY = Location.GetLocY(player.Node.PositionY);
             
                this.GoToPoint(locX, locY, false);
                if (this.CurrentPath == null || this.CurrentPath.Count == 0)
                {
                    // With no path found, a direct destination is only used when the player is
                    // under 10 columns away.
                    if (Math.Abs(locX - this.LocationX) < 10)
                    {
                        this.Destination = new Location(locX, locY);
                        move = true;
                    }
                    else
                    {
                        move = false;
                    }
                }
                else
                {
                    move = true;
                }

            }
            return move;
        }

        /// <summary>
        /// Speeds between -4 and 4 count as standing still. Walking loops its animation, while idle
        /// does not, so an idle animation stops on its final frame. For example, VelocityX 3 picks
        /// idle, by facing direction.
        /// </summary>
        public override void AssignAnimation(float seconds)
        {
            if (this.VelocityX > 4)
            {
                this.CurrentAnimation = this.walkRightAnimation;
                this.IsLoopingAnimation = true;
            }
            else if (this.VelocityX < -4)
            {
                this.CurrentAnimation = this.walkLeftAnimation;
                this.IsLoopingAnimation = true;
            }
            else
            {
                this.IsLoopingAnimation = false;
                if (this.CurrentFacingDir == Direction.Right)
                {
                    this.CurrentAnimation = this.idleRightAnimation;
                }
                else
                {
                    this.CurrentAnimation = this.idleLeftAnimation;
                }
            }

        }

        /// <summary>
        /// The punch loops until another animation is assigned. Setting the same punch animation
        /// again does not restart it, because the CurrentAnimation setter only resets on a change.
        /// </summary>
        internal void Dig(CCPoint digPoint)
        {
            this.IsDigging = true;
            if (digPoint.X < this.Node.PositionX)
            {
                this.CurrentAnimation = this.punchLeftAnimation;
                this.IsLoopingAnimation = true;
            }
            else
            {
                this.CurrentAnimation = this.punchRightAnimation;
                this.IsLoopingAnimation = true;

            }
        }

        /// <summary>
        /// Reach is measured from the node position in tile widths. For example, a point 1.4 tile
        /// widths away can be dug, and one 1.5 away cannot.
        /// </summary>
        internal bool CanDig(CCPoint digPoint)
        {
            return CCPoint.Distance(digPoint, this.Node.Position) / GConst.TileWidth < 1.5f;
        
        }
    }
}
