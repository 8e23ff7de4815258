/*
 * Runs a skeleton enemy that attacks the player and sinks away in daylight. Each tick, while the
 * game is playing, it first checks whether to start going underground. Otherwise, within
 * GConst.EnemysActiveRange of the player, it runs the base enemy update and a once-per-second
 * melee check. Once goUnderground is set it stays set: the skeleton sinks through dirt or grass
 * and is removed from the world when it can sink no further. Death adds Bones at its cell.
 */
using CocosSharp;
using Microsoft.Xna.Framework;
using Minecolony.ContentRuntime.Animations;
using Minecolony.Utils;
using System;

namespace Minecolony.Entities.GameEntities
{
    [Serializable]
    public class Skeleton : Enemy
    {
        bool goUnderground = false;

        public Skeleton() : base()
        {
            IdleSoundFrequency = 5;
            IdleSoundProbability = 5;
            IdleSoundTimer = IdleSoundFrequency;
            deathSound = "163440__under7dude__zombie-1";
            CurrentHoldingItemInHand = new CobbleStone();
            InitialHP = CCRandom.GetRandomInt(5, 10);
            HP = InitialHP;
            Node.Scale = 3.5f;
        }
        public override bool Initialize()
        {
            if (base.Initialize())
            {
                IdleSound.Add("189281__huminaatio__zombie-breathing");
                MaxSpeed = 70;
                LoadAnimations("Content/Animations/skeletonanimations.achx");
                walkLeftAnimation = animations.Find(item => item.Name == "WalkLeft");
                walkRightAnimation = animations.Find(item => item.Name == "WalkRight");
                // Idle animations reuse the walk animations, so a standing skeleton still plays a
                // walk cycle.
                idleLeftAnimation = animations.Find(item => item.Name == "WalkLeft");
                idleRightAnimation = animations.Find(item => item.Name == "WalkRight");
                return true;
            }
            return false;
        }

        public override void PerformActivity(float seconds)
        {
            try
            {
                if (!GameController.Scene.GamePlaying)
                    return;
                if (!goUnderground)
                {
                    Tile tile = MC.Curr.World.GetTileAt(LocationX, LocationY);
                    // All four conditions must hold: a Void cell, light above 80, a row of at
                    // least 35, and an hour from 5 to 20 inclusive.
                    if (tile != null && tile.TileType == Blocks.Void && MC.Curr.World.GetLightAt(LocationX, LocationY).LightValue > 80 && LocationY >= 35 && (MC.Curr.World.TimeHour >= 5 && MC.Curr.World.TimeHour <= 20))
                    {
                        goUnderground = true;
                    }
                }
                if (!goUnderground)
                {
                    Node.ZOrder = 999999999;
                    goUnderground = false;
                    if (CCPoint.Distance(Center, MC.Curr.World.Player.Center) < GConst.EnemysActiveRange)
                    {
                        base.PerformActivity(seconds);
                        AttackPlayerIfNear(seconds);
                    }
                }
                if (goUnderground)
                {
                    Node.ZOrder = -300;
                    // Sinks 5 units per second while the cell at LocationY - 1 is dirt or grass
                    // and PositionY stays above 35 * 32 = 1120. Example: from PositionY 1200 it
                    // sinks 80 units, about 16 seconds, before removal. Any other cell there
                    // removes it at once.
                    Tile tile = MC.Curr.World.GetTileAt(locationX, LocationY - 1);
                    if (tile != null)
                        if ((tile.TileType == Blocks.Dirt || tile.TileType == Blocks.Grass) && Node.PositionY > 35 * 32)
                        {
                            Node.PositionY -= (5 * seconds);
                            return;
                        }
                    goUnderground = false;
                    MC.Curr.World.RemoveEntity(this);
                }
            }
            catch (Exception ex)
            {
                MC.Curr.LogException(ex);
            }
        }

        public override void UpdateHP(bool explodeOnDeath = true)
        {
            base.UpdateHP(explodeOnDeath);
            // Bones are added after the base HP update on any call that leaves HP at 0 or less.
            if (HP <= 0)
            {
                var bones = new Bones();
                MC.Curr.World.AddEntity(bones, locationX, LocationY);

            }
        }

        /// <summary>
        /// The timer advances only while the player is in active range. Distances are measured to
        /// points 16 units below and above the player's center. If either point is inside
        /// GConst.EnemysAttackRange, the hit lands when one distance is under 16 or CanReach
        /// succeeds. The timer resets even when nothing is hit.
        /// </summary>
        private void AttackPlayerIfNear(float seconds)
        {
            if (timeSinceLastAttack > 1)
            {
                timeSinceLastAttack = 0;
                float distLeg = CCPoint.Distance(Center, MC.Curr.World.Player.Center - new CCPoint(0, 16));
                float distHead = CCPoint.Distance(Center, MC.Curr.World.Player.Center + new CCPoint(0, 16));
                if (distLeg < GConst.EnemysAttackRange || distHead < GConst.EnemysAttackRange)
                {
                    Location playerLoc = new Location(MC.Curr.World.Player.Node.Position);
                    if (distHead < 16 || distLeg < 16  || CanReach(Node.Position, playerLoc))
                    {
                        MC.Curr.World.Player.Hit(this, null);     
                    }
                }
            }
            timeSinceLastAttack += seconds;
        }

    }
}
