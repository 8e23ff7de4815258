/*
 * The player-controlled LivingEntity. Initialize loads animations from a content file and sets
 * draw order, scale, speed and hit sound. Spawn resets health and searches columns near x = 16 for
 * a high enough surface to stand on. On each PerformActivity the shared physics runs, and then one
 * animation is chosen from the state flags in a fixed priority order. Taking a hit refreshes the
 * HP display.
 */
using CocosSharp;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Minecolony.ContentRuntime.Animations;
using Minecolony.Entities.GameEntities;
using Minecolony.Entities.UI;
using Minecolony.Shared.Entities;
using Minecolony.Utils;
using System;
using System.Threading.Tasks;

namespace Minecolony.Entities
{
    [Serializable]
    public class Player : LivingEntity
    {
        #region Fields

        #region Animations

        Animation jumpLeftAnimation,
                  jumpRightAnimation,
                  hitLeftAnimation,
                  hitRightAnimation,
                  climbAnimation;

        #endregion

        #endregion

        #region Initialization Methods

        public Player()
        {


        }

        public override bool Initialize()
        {
            if (base.Initialize())
            {
                ToRemove = false;

                LoadAnimations("Content/Animations/playeranimations.achx");

                // Both idle fields get the same "Idle" animation, and any name missing from the
                // file leaves its field null, because List.Find returns the default value.
                idleLeftAnimation = animations.Find(item => item.Name == "Idle");
                idleRightAnimation = animations.Find(item => item.Name == "Idle");
                walkLeftAnimation = animations.Find(item => item.Name == "WalkLeft");
                walkRightAnimation = animations.Find(item => item.Name == "WalkRight");
                punchLeftAnimation = animations.Find(item => item.Name == "PunchLeft");
                punchRightAnimation = animations.Find(item => item.Name == "PunchRight");

                jumpLeftAnimation = animations.Find(item => item.Name == "JumpLeft");
                jumpRightAnimation = animations.Find(item => item.Name == "JumpRight");

                hitLeftAnimation = animations.Find(item => item.Name == "HitLeft");
                hitRightAnimation = animations.Find(item => item.Name == "HitRight");

                climbAnimation = animations.Find(item => item.Name == "Climb");

                swimLeftAnimation = animations.Find(item => item.Name == "SwimLeft");
                swimRightAnimation = animations.Find(item => item.Name == "SwimRight");

                // A very large ZOrder keeps the player drawn above sibling nodes.
                Node.ZOrder = 999999999;
                Node.Scale = 3.7f;

                MaxSpeed = GConst.MaxHorizontalSpeed;

                hitSound = "ouch";

                return true;
            }

            return false;
        }

        #endregion

        #region Hit Methods

        /// <summary>
        /// Any exception from the HP display refresh is swallowed, so the hit itself still
        /// completes.
        /// </summary>
        internal override void Hit(LivingEntity enemy, GameEntity weapon, bool playHitSound = true)
        {
            base.Hit(enemy, weapon, playHitSound);

            try
            {
                MC.Curr.World.PlayerUI.UpdatePlayerHP();
            }
            catch
            {

            }
        }

        #endregion

        #region Spawn Method

        /// <summary>
        /// Loops until a column qualifies. The candidate x cycles through 0 to 31 (16 + incr, with
        /// incr running from -16 to 15), and the spot one above the surface must be at row 35 or
        /// higher. For example, incr = -16 gives x = 0; if GetHeightAt(0) is 40, the player spawns
        /// at (0, 41). Only the chunk at x = 16 is checked for being loaded.
        /// </summary>
        public void Spawn()
        {
            IsPunching = false;
            IsHit = false;

            AssignAnimation(0);

            InitialHP = GConst.InitialPlayerHP;
            HP = InitialHP;

            Stop();
            VelocityY = 0;

            Chunk chunk = null;

            bool spawned = false;

            int incr = -16;

            while (!spawned)
            {
                chunk = MC.Curr.World.GetChunkAt(16);
                if (chunk != null && chunk.ChunkLoaded)
                {
                    // Wraps after x = 31 so the search starts again at x = 0.
                    if (incr >= 16)
                    {
                        incr = -16;
                    }

                    int x = 16 + incr;

                    int y = MC.Curr.World.GetHeightAt(x) + 1;

                    if (y >= 35)
                    {
                        SetLoc(x, y);

                        if (MC.Curr.World != null && MC.Curr.World.PlayerUI != null)
                        {
                            MC.Curr.World.PlayerUI.UpdatePlayerHP();
                        }

                        spawned = true;
                        break;
                    }
                }
                // A missing chunk is tried again at the next pass.
                if (chunk != null && !chunk.ChunkLoaded)
                {
                    chunk.Reload(false);
                }

                incr++;

                Task.Delay(100);
            }
        }

        #endregion

        #region Update Methods

        public override void PerformActivity(float seconds)
        {
            base.PerformActivity(seconds);

            AssignAnimation(seconds);
        }

        /// <summary>
        /// Mirrors a direction through the centre; Center and any value not listed map to Center.
        /// </summary>
        Direction GetOppositeDirection(Direction dir)
        {
            switch (dir)
            {
                case Direction.BottomLeft:
                    return Direction.TopRight;
                case Direction.Bottom:
                    return Direction.Top;
                case Direction.BottomRight:
                    return Direction.TopLeft;
                case Direction.Left:
                    return Direction.Right;
                case Direction.Center:
                    return Direction.Center;
                case Direction.Right:
                    return Direction.Left;
                case Direction.TopLeft:
                    return Direction.BottomRight;
                case Direction.Top:
                    return Direction.Bottom;
                case Direction.TopRight:
                    return Direction.BottomLeft;
            }
            return Direction.Center;
        }

        /// <summary>
        /// Refreshes the animation right away with zero elapsed time, so the jump pose shows
        /// without advancing any timer.
        /// </summary>
        public override void PerformJump()
        {
            base.PerformJump();
            AssignAnimation(0);
        }

        #endregion

        #region Assign Animation Method

        /// <summary>
        /// Priority runs hit, climbing, swimming, airborne, punching, walking right, walking left,
        /// then idle. With DPad control the speed threshold drops to 0, and because | binds tighter
        /// than &amp;&amp;, isDPad also skips the distance check. So with a DPad any positive
        /// VelocityX walks right, while touch needs a speed above 5 and more than 5 units moved in
        /// the last second.
        /// </summary>
        public override void AssignAnimation(float seconds)
        {
            if (!GameController.Scene.GamePlaying)
            {
                return;
            }

            bool isDPad = MC.Curr.Options.ControllerType == ControllerType.DPad;

            float minVelocityX = 5;
            if (isDPad)
            {
                minVelocityX = 0;
            }

            if (IsHit)
            {
                if (CurrentFacingDir == Direction.Left)
                {
                    CurrentAnimation = hitLeftAnimation;
                }
                else
                {
                    CurrentAnimation = hitRightAnimation;
                }
                idleTime = 0;
            }
            else if (IsClimbing)
            {
                CurrentAnimation = climbAnimation;
                // The climb animation loops only while moving vertically; holding still on the
                // ladder freezes it.
                if (Math.Abs(VelocityY) > 0)
                {
                    IsLoopingAnimation = true;
                }
                else
                {
                    IsLoopingAnimation = false;
                }
                idleTime = 0;
            }
            else if (IsInWater | IsInLava)
            {
                IsLoopingAnimation = true;
                if (CurrentFacingDir == Direction.Left)
                {
                    CurrentAnimation = swimLeftAnimation;
                } else
                {
                    CurrentAnimation = swimRightAnimation;
                }
            }
            else if (!IsOnGround && (AccelerationY < 0 || VelocityY < 0))
            {
                if (CurrentFacingDir == Direction.Left)
                {
                    CurrentAnimation = jumpLeftAnimation;
                }
                else
                {
                    CurrentAnimation = jumpRightAnimation;
                }

                IsLoopingAnimation = true;
                idleTime = 0;

                if (MC.Curr.Tutorial != null)
                {
                    MC.Curr.Tutorial.CompleteStep(TutorialStepName.Moving);
                }
            }
            else if (IsPunching)
            {
                if (CurrentFacingDir == Direction.Left)
                {
                    CurrentAnimation = punchLeftAnimation;
                }
                else
                {
                    CurrentAnimation = punchRightAnimation;
                }
                // The punch animation lasts until punchAnimationTimer runs out, counted down with
                // elapsed seconds, and then punching ends.
                punchAnimationTimer -= seconds;
                if (punchAnimationTimer < 0)
                {
                    IsPunching = false;
                }
                idleTime = 0;
            }
            else if (VelocityX > minVelocityX && DistanceTravelledLastSecond > 5 | isDPad)
            {
                CurrentFacingDir = Direction.Right;
                CurrentAnimation = walkRightAnimation;
                IsLoopingAnimation = true;
                idleTime = 0;

                if (MC.Curr.Tutorial != null)
                {
                    MC.Curr.Tutorial.CompleteStep(TutorialStepName.Moving);
                }
            }
            else if (VelocityX < -minVelocityX && DistanceTravelledLastSecond > 5 | isDPad)
            {
                CurrentFacingDir = Direction.Left;
                CurrentAnimation = walkLeftAnimation;
                IsLoopingAnimation = true;
                idleTime = 0;
            }
            else
            {
                // idleTime grows only in this branch and most other branches reset it. For the
                // first second after stopping, a still walk frame faces the last direction; after
                // that the looping idle animation plays.
                if (idleTime > 1)
                {
                    IsLoopingAnimation = true;
                    CurrentAnimation = idleLeftAnimation;
                }
                else
                {
                    idleTime += seconds;
                    IsLoopingAnimation = false;
                    if (CurrentFacingDir == Direction.Right)
                    {
                        CurrentAnimation = walkRightAnimation;
                    }
                    else
                    {
                        CurrentAnimation = walkLeftAnimation;
                    }
                }
            }
        }

        #endregion

        #region Saving Methods

        internal void Save()
        {
            var locX = LocationX;
            var locY = LocationY;
        }

        #endregion

        #region UnEquip Method

        /// <summary>
        /// Clears the equipped item and hides its node; equippedNode must already exist.
        /// </summary>
        internal void UnEquip()
        {
            EquipedItem = null;
            equippedNode.Visible = false;

        }

        #endregion
    }
}
