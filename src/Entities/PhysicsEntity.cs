/*
 * Moves a game entity through the tile world on each PerformActivity call. Collision detection
 * against the current chunk runs first, then ApplyPhysicsMovement folds gravity, water, lava and
 * ladder effects into velocity and advances the node position. Collision resolution reports how
 * far it moved the node, and ReactToCollision uses that offset to set IsOnGround, remove velocity
 * pointing into the surface and flip the facing direction. The water and lava checks sample the
 * entity's own tile and the tile below it, set the shared IsInWater, IsInLava and fully-in flags,
 * and return whether an upward force applies. The lava result and the nearby-collision list are
 * cached between refreshes driven by frame-skip counters.
 */
using CocosSharp;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Minecolony.Shared.Entities;
using Minecolony.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using Minecolony.Entities.GameEntities;
using Minecolony.Entities.UI;

namespace Minecolony.Entities
{
    [Serializable]
    public class PhysicsEntity : GameEntity
    {
        #region Properties

        /// <summary>
        /// Snapshot of the node position taken at the start of ApplyPhysicsMovement, before this
        /// call's integration moves the node.
        /// </summary>
        public Location PreviousLocation;

        /// <summary>
        /// Velocities and accelerations are in position units per second, integrated in
        /// ApplyPhysicsMovement; the Impact pair holds the velocity at the moment DetectCollision
        /// last saw a hit, before the velocity was projected onto the surface.
        /// </summary>
        public float VelocityX,
                     VelocityY,
                     ImpactVelocityX,
                     ImpactVelocityY,
                     AccelerationX,
                     AccelerationY;

        public Direction CurrentFacingDir
        {
            get;
            set;
        }

        public bool Collided
        {
            get;
            set;
        }


        public bool IsJumping
        {
            get;
            set;
        }

        /// <summary>
        /// Recomputed by ReactToCollision on every collision pass; true only when the last
        /// resolution pushed the node upward.
        /// </summary>
        public bool IsOnGround { get; set; }

        public bool IsClimbing { get; set; }

        /// <summary>
        /// Read by ApplyLadderLogic while IsClimbing: Top climbs, Bottom descends, Center holds
        /// still.
        /// </summary>
        public Direction ClimbingDirection;

        /// <summary>
        /// Seconds since the last splash; a new splash needs more than 0.5.
        /// </summary>
        protected float waterSplashTimer;

        /// <summary>
        /// Vertical reference used as the head height in the water and lava depth tests; 0 when
        /// there is no node.
        /// </summary>
        public virtual float HeadPositionY
        {
            get
            {
                if (Node != null)
                {
                    return Node.Position.Y;
                }

                return 0;
            }
        }

        #endregion

        #region Fields

        private int collisionsFrameskip = 9;
        /// <summary>
        /// Starts above 16 and is incremented before it is tested, so the nearby-collision list is
        /// rebuilt on the first call and then on every 17th call.
        /// </summary>
        protected int closestCollisionsFrameskip = 17;
        /// <summary>
        /// Starts at 9 so the first CheckIsInLava call (counter 10 &gt; 8) computes straight away;
        /// after that it recomputes on every 9th call.
        /// </summary>
        private int checkIsInLavaFrameskip = 9;
        private int checkIsInWaterFrameskip = 9;
        /// <summary>
        /// Cached result of GetClosestCollisions, returned unchanged between rebuilds.
        /// </summary>
        protected List<Collision> closestCollisions;
        /// <summary>
        /// Counts collisions seen by DetectCollision; a particle stops all physics once this
        /// reaches 15.
        /// </summary>
        int collisionsDetectedCounter;
        /// <summary>
        /// Seconds the player has overlapped a ladder without climbing; past 2 seconds a climb
        /// starts on its own.
        /// </summary>
        float standingOnLadderTimer = 0;

        /// <summary>
        /// Cached results returned by CheckIsInLava and CheckIsInWater between refreshes.
        /// </summary>
        private bool applyLavaForce, applyWaterForce;
        /// <summary>
        /// Buoyancy scale from 0 to 1, set by CheckIsInWater and multiplied into
        /// GConst.WaterUpAcceleration.
        /// </summary>
        private float waterForce;


        #endregion

        #region Constructor

        public PhysicsEntity(string texture)
            : base(texture)
        {
            ApplyPhysics = true;
        }

        public PhysicsEntity()
        {
            ApplyPhysics = true;

        }

        #endregion

        #region Game Loop

        public override void PerformActivity(float seconds)
        {
            base.PerformActivity(seconds);

            // Physics runs only while the current chunk is loaded and the entity is not attached
            // to anything.
            if (ApplyPhysics && MC.Curr.World.CurrentChunk.ChunkLoaded && !IsAttached)
            {
                // A particle skips both collision and movement after 15 collisions, so it stays
                // frozen where it landed.
                if (this is Particle)
                {
                    if (collisionsDetectedCounter < 15)
                    {
                        DetectCollision(seconds);
                        ApplyPhysicsMovement(seconds);
                    }
                } else
                {
                    DetectCollision(seconds);
                    ApplyPhysicsMovement(seconds);
                }

                if (Node != null && Node.Visible)
                {
                    PerformWaterSplash(seconds);
                }
            }
        }

        protected virtual void PerformWaterSplash(float seconds)
        {
            if (this is Particle || this is Fish)
            {
                return;
            }

            waterSplashTimer += seconds;

            // A splash needs all of these: the entity is in water but not fully submerged, it is
            // falling faster than 80 units per second, and at least half a second has passed since
            // the last splash.
            if (!IsFullyInWater && IsInWater && waterSplashTimer > 0.5f)
            {
                if (VelocityY < -80)
                {
                    waterSplashTimer = 0;

                    var tileBelow = MC.Curr.World.GetTileAt(LocationX, LocationY + 1);

                    // No splash when solid ground is directly below, such as wading onto a shore.
                    if (tileBelow == null || tileBelow.IsBackground || !tileBelow.IsSolid)
                    {
                        // For example, VelocityY = -200 gives halfDiff = 50, so the random count
                        // passed to the emitter falls between 25 and 50; the emitter's velocity
                        // points upward at 60% of the fall speed.
                        var halfDiff = Convert.ToInt32(System.Math.Abs(VelocityY)) / 4;

                        Shared.Entities.Particles part = new Shared.Entities.Particles(Node.Position,
                                MC.Curr.World.Sky.SkyColor,
                                new CCColor3B(255, 255, 255),
                                CCRandom.GetRandomInt(halfDiff / 2, halfDiff),
                                new CCPoint(0, -VelocityY * 0.6f),
                                2, 4,
                                80, 1, true, 4f, "WaterParticle");

                        part.Node.PositionY -= 16;

                        part.Start();
                    }
                }
            }
        }

        /// <summary>
        /// Returns collisions in a square of tiles around the entity. The passed chunk is replaced
        /// by the chunk at the entity's X position when it is null or differs from it. When no such
        /// chunk exists, it returns a new empty list that is not cached.
        /// </summary>
        public virtual List<Collision> GetClosestCollisions(Chunk Chunk)
        {
            closestCollisionsFrameskip++;
            if (closestCollisions == null || closestCollisionsFrameskip > 16)
            {
                if (closestCollisions == null)
                {
                    closestCollisions = new List<Collision>();
                }

                Chunk chunk = MC.Curr.World.GetChunkAt(LocationX);
                // A recursive call with the correct chunk increments the frame-skip counter a
                // second time.
                if (Chunk == null || (chunk != null && chunk.X != Chunk.X))
                {
                    if (chunk != null)
                    {
                        return GetClosestCollisions(chunk);
                    }

                    return new List<Collision>();
                }

                int startX, x;

                x = Chunk.GetLocalX(LocationX);

                // The window reaches 3 tiles each way, which is 7×7 = 49 cells, or 1 tile each way
                // (3×3 = 9 cells) for particles. Chunk X is converted to local coordinates, while
                // Y stays as the world row.
                int extra = 3;
                if (this is Particle)
                {
                    extra = 1;
                }

                startX = x - extra;

                int endX = x + extra,
                    startY = LocationY - extra,
                    endY = LocationY + extra;

                // A fresh list replaces the old one, so collisions that no longer exist drop out.
                closestCollisions = new List<Collision>();
                for (int cx = startX; cx <= endX; cx++)
                {
                    for (int cy = startY; cy <= endY; cy++)
                    {
                        Collision c = Chunk.GetCollisionAt(cx, cy, Chunk);

                        if (c != null)
                        {
                            closestCollisions.Add(c);
                        }
                    }
                }

                // The counter is reset only when the rebuild was due to the count, so a rebuild
                // forced by a null list does not restart the interval.
                if (closestCollisionsFrameskip > 16)
                {
                    closestCollisionsFrameskip = 0;
                }
            }

            return closestCollisions;
        }

        /// <summary>
        /// Measures the collision response as the difference between the node position before and
        /// after PerformCollisionAgainst. The offset stays zero when nothing is hit.
        /// </summary>
        private void DetectCollision(float seconds)
        {
            if (ApplyPhysics && MC.Curr.World != null)
            {
                CCPoint prevPosition = Node.Position;

                CCPoint reposition = CCPoint.Zero;

                if (MC.Curr.World.CurrentChunk.Collisions.PerformCollisionAgainst(this))
                {
                    collisionsDetectedCounter++;

                    ImpactVelocityX = VelocityX;
                    ImpactVelocityY = VelocityY;
                    reposition = Node.Position - prevPosition;
                }

                // Called even when nothing was hit, so a zero offset clears IsOnGround.
                ReactToCollision(reposition);
            }
        }

        /// <summary>
        /// Order matters: gravity is chosen first, water and then lava may override AccelerationY,
        /// and ladder logic overrides both. Damping comes next, then constant-acceleration
        /// integration and a clamp on vertical speed.
        /// </summary>
        protected void ApplyPhysicsMovement(float seconds)
        {
            PreviousLocation = new Location(Node.Position);

            if (!IsOnGround)
            {
                // A negative FallingAcceleration replaces gravity. Without it, a climbing entity
                // gets no gravity here, because ladder logic sets its vertical motion.
                if (FallingAcceleration < 0)
                {
                    AccelerationY = FallingAcceleration;
                }
                else if (!IsClimbing)
                {
                    AccelerationY = GConst.GravityAcceleration;
                }
            }

            ApplyWaterPhysics();
            ApplyLavaPhysics();

            if (this is LivingEntity && !(this is Particle))
            {
                ApplyLadderLogic(seconds);
            }

            // Particles moving upward skip all damping. Everything else on the ground keeps 90% of
            // its horizontal speed per call, so 10 calls leave about 35% (0.9^10 ≈ 0.349).
            if (this is Particle && VelocityY > 0)
            {

            } else { 

                if (IsOnGround)
                {
                    VelocityX *= 0.9f;
                }

            // Each call in water halves horizontal speed and keeps 85% of vertical speed; lava
            // slows horizontal motion harder, to 40%.
            if (IsInWater)
            {
                VelocityX *= 0.5f;
                VelocityY *= 0.85f;
            }

            if (IsInLava)
            {
                VelocityX *= 0.4f;
                VelocityY *= 0.85f;
            }
        }

            // Position advances by v·t + a·t²/2 and velocity by a·t. For example, v = 100, a =
            // -200 and t = 0.1 move the node 10 - 1 = 9 units and leave v = 80.
            float halfSecondsSquared = seconds * seconds / 2;
            Node.PositionX += VelocityX * seconds + AccelerationX * halfSecondsSquared;
            Node.PositionY += VelocityY * seconds + AccelerationY * halfSecondsSquared;

            VelocityX += AccelerationX * seconds;
            VelocityY += AccelerationY * seconds;

            // Downward speed is bounded by GConst.MaxFallingSpeed (a lower bound through
            // Math.Max), and upward speed is capped at 300.
            if (VelocityY < 0)
            {
                VelocityY = Math.Max(VelocityY, GConst.MaxFallingSpeed);
            }
            else
            {
                VelocityY = Math.Min(VelocityY, 300);
            }
        }

        /// <summary>
        /// While climbing, gravity is zeroed and ClimbingDirection sets the vertical speed. Top
        /// climbs at 40 while the ladder continues 5 units higher. At the top of the ladder,
        /// pushing the left pad up by more than 50 gives a 250 boost to get off the ladder. A
        /// non-climbing player overlapping a ladder hovers in place and starts climbing after 2
        /// seconds or when the pad is pulled below -20.
        /// </summary>
        private void ApplyLadderLogic(float seconds)
        {

            if (IsClimbing)
            {
                bool onLadder = IsOnLadder(Node.Position);

                AccelerationY = 0;

                // Holds the entity in place on the ladder unless it is jumping; the direction
                // branches below may then set a new speed.
                if (!IsJumping & onLadder)
                {
                    VelocityY = 0;
                }


                if (ClimbingDirection == Direction.Top)
                {
                    var onLadderAbove = IsOnLadder(Node.Position + new CCPoint(0, 5));

                    if (onLadderAbove)
                    {
                        VelocityY = 40;
                    }

                    if (MC.Curr.TouchScreen.DPadLeft.VerticalRatio > 50 && !onLadderAbove)
                    {
                        VelocityY = 250;
                    }
                }
                else if (ClimbingDirection == Direction.Bottom)
                {
                    VelocityY = -40;
                }
                else if (ClimbingDirection == Direction.Center)
                {
                    VelocityY = 0;
                }
            }

            if (this is Player && !IsClimbing && IsOnLadder(Node.Position))
            {
                standingOnLadderTimer += seconds;

                VelocityY = 0;
                AccelerationY = 0;

                if (standingOnLadderTimer > 2 || MC.Curr.TouchScreen.DPadLeft.VerticalRatio < -20)
                {
                    standingOnLadderTimer = 0;

                    // Looks for a ladder in the entity's own tile first, then in the tile above it
                    // (LocationY - 1), and climbs from whichever tile held it.
                    var yLad = LocationY;

                    var entity = (Ladder)MC.Curr.World.GetFirstEntityAt(LocationX, LocationY, typeof(Ladder));

                    if (entity == null)
                    {
                        entity = (Ladder)MC.Curr.World.GetFirstEntityAt(LocationX, LocationY - 1, typeof(Ladder));
                        yLad--;
                    }

                    if (entity != null)
                    {
                        ((LivingEntity)this).Climb(new Location(LocationX, yLad));
                    }
                }
            }
        }

        /// <summary>
        /// CheckIsInWater runs first and refreshes IsInWater, so the test below uses the current
        /// state. Fish always get newIsInWater = false and so no buoyancy, even though their
        /// IsInWater flag is still set.
        /// </summary>
        private void ApplyWaterPhysics()
        {
            if (IsAttached)
            {
                return;
            }

            bool newIsInWater = CheckIsInWater();
            if (this is Fish)
            {
                newIsInWater = false;
            }

            if (IsInWater)
            {
                if (newIsInWater)
                {
                    if (newIsInWater)
                    {
                        // The upward push scales with waterForce: 0 means none and 1 means the
                        // full WaterUpAcceleration.
                        AccelerationY = waterForce * GConst.WaterUpAcceleration;
                    }

                    if (this is Player)
                    {
                        // The player can dive by pulling the left pad below -50, and hovers with
                        // zero acceleration when the pad sits within ±10 while fully submerged.
                        if (MC.Curr.TouchScreen.DPadLeft.VerticalRatio < -50)
                        {
                            AccelerationY = -GConst.WaterAcceleration;
                        }

                        if (MC.Curr.TouchScreen.DPadLeft.VerticalRatio > -10 && MC.Curr.TouchScreen.DPadLeft.VerticalRatio < 10 && IsFullyInWater)
                        {
                            AccelerationY = 0;
                        }
                    }

                    // Above GConst.WaterMaxVelocity in either direction, acceleration is dropped
                    // so the speed does not grow further.
                    if (Math.Abs(VelocityY) > GConst.WaterMaxVelocity)
                    {
                        AccelerationY = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors the water logic. Buoyancy applies only when IsFloating and the lava check both
        /// hold. For the player, a centred pad zeroes acceleration even when not fully submerged.
        /// </summary>
        private void ApplyLavaPhysics()
        {
            if (IsAttached)
            {
                return;
            }

            bool newIsInLava = CheckIsInLava();
            if (this is Fish)
            {
                newIsInLava = false;
            }

            if (IsInLava)
            {
                if (IsFloating & newIsInLava)
                {
                    AccelerationY = GConst.LavaAcceleration;
                }

                if (this is Player)
                {
                    if (MC.Curr.TouchScreen.DPadLeft.VerticalRatio < -50)
                    {
                        AccelerationY = -GConst.LavaAcceleration;
                    }

                    if (MC.Curr.TouchScreen.DPadLeft.VerticalRatio > -10 && MC.Curr.TouchScreen.DPadLeft.VerticalRatio < 10)
                    {
                        AccelerationY = 0;
                    }
                }

                if (Math.Abs(VelocityY) > GConst.LavaMaxVelocity)
                {
                    AccelerationY = 0;
                }
            }
        }

        /// <summary>
        /// Scans the three tiles from x - 1 to x + 1 on row y and returns the first ladder entity
        /// found, or null.
        /// </summary>
        protected GameEntities.Ladder ReturnLadder(int x, int y)
        {
            for (int cx = x - 1; cx <= x + 1; cx++)
            {
                Tile tile = MC.Curr.World.GetTileAt(cx, y);
                if (tile != null)
                {
                    GameEntities.Ladder lad = tile.Entities.FirstOrDefault(e => e is Ladder) as GameEntities.Ladder;

                    if (lad != null)
                    {
                        return lad;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Rows are searched around the entity's current tile, but distances are measured from the
        /// given position to each ladder node. It is on the ladder within 16 horizontally and 48
        /// vertically, or within 32 on both axes. For example, dx = 20 and dy = 30 passes the
        /// second rule, while dx = 20 and dy = 40 fails both.
        /// </summary>
        public bool IsOnLadder(CCPoint position)
        {
            for (int cy = LocationY + 1; cy >= LocationY - 1; cy--)
            {

                GameEntities.Ladder lad = ReturnLadder(LocationX, cy);

                if (lad != null)
                {
                    float diffX = System.Math.Abs(position.X - lad.Node.Position.X);
                    float diffY = System.Math.Abs(position.Y - lad.Node.Position.Y);

                    if (diffY <= 48)
                    {
                        if (diffY <= 48 && diffX <= 16)
                        {
                            return true;
                        }

                        if (diffY <= 32 && diffX <= 32)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        public bool CheckIsInLava()
        {
            checkIsInLavaFrameskip++;
            if (checkIsInLavaFrameskip > 8 )
            {
                checkIsInLavaFrameskip = 0;

                bool newApplyLavaForce = false;

                float headY = HeadPositionY;
                bool isInLava1 = false;
                bool isInLava2 = false;

                Tile t1 = MC.Curr.World.GetTileAt(LocationX, LocationY);

                // The entity's own tile counts when it is more than a third full of lava.
                if (t1 != null && t1.TileType == Blocks.Lava && t1.FilledState > 0.33f)
                {
                    isInLava2 = true;
                }

                Tile t2 = MC.Curr.World.GetTileAt(LocationX, LocationY + 1);

                if (t2 != null && t2.TileType == Blocks.Lava)
                {
                    if (t2.FilledState == 1)
                    {
                        isInLava1 = true;
                    }
                    else
                    {

                        // The lava surface sits (1 - FilledState) tile heights from the tile
                        // position; with FilledState 0.25 that is 0.75 tile heights. The tile
                        // counts when the head is past the surface or within half the fill depth
                        // of it.
                        float diffPos = headY - (t2.PositionY - (GConst.TileHeight * (1 - t2.FilledState)));
                        if (diffPos < 0 || Math.Abs(diffPos) < GConst.TileHeight * t2.FilledState * 0.5)
                        {
                            isInLava1 = true;
                        }
                    }

                }

                if (isInLava1 && isInLava2)
                {
                    IsFullyInLava = true;
                }
                else
                {
                    IsFullyInLava = false;
                }

                // Either tile is enough to set IsInLava and IsOnFire. This method never clears
                // IsOnFire; CheckIsInWater does.
                if (isInLava1 | isInLava2)
                {
                    IsInLava = true;
                    IsOnFire = true;
                }
                else
                {
                    IsInLava = false;
                }

                if (IsInLava)
                {
                    IsFloating = true;

                    if (IsFloating)
                    {
                        float diffPos = 0;

                        if (t1 != null)
                        {
                            diffPos = headY - (t1.PositionY - (GConst.TileHeight * (1 - t1.FilledState)));
                            // The upward force applies when the head is within 90% of the fill
                            // depth of the own tile's surface, or otherwise near the surface of
                            // the tile below.
                            if (diffPos < 0 || Math.Abs(diffPos) < GConst.TileHeight * t1.FilledState * 0.9f)
                            {
                                newApplyLavaForce = true;
                            }
                        }

                        if (!newApplyLavaForce)
                        {
                            if (t2 != null && t2.TileType == Blocks.Lava)
                            {
                                diffPos = headY - (t2.PositionY + (GConst.TileHeight * (1 - t2.FilledState)));
                                if (diffPos < 0 || Math.Abs(diffPos) < GConst.TileHeight * t2.FilledState)
                                {
                                    newApplyLavaForce = true;
                                }
                            }
                        }
                    }
                }

                applyLavaForce = newApplyLavaForce;
            }

            return applyLavaForce;
        }

        /// <summary>
        /// Same two-tile test as CheckIsInLava, but for water. It also clears IsOnFire and works
        /// out waterForce from how deep the head sits.
        /// </summary>
        public bool CheckIsInWater()
        {
            checkIsInWaterFrameskip ++;
            if (checkIsInWaterFrameskip > 0)
            {
                checkIsInWaterFrameskip = 0;

                applyWaterForce = false;

                float headY = HeadPositionY;
                bool isInWater1 = false;
                bool isInWater2 = false;

                Tile t1 = MC.Curr.World.GetTileAt(LocationX, LocationY);

                if (t1 != null && t1.TileType == Blocks.Water && t1.FilledState > 0.33f)
                {
                    // The own tile counts when it is more than a third full of water.
                    isInWater1 = true;
                }

                Tile t2 = MC.Curr.World.GetTileAt(LocationX, LocationY + 1);

                if (t2 != null && t2.TileType == Blocks.Water)
                {
                    if (t2.FilledState == 1)
                    {
                        isInWater2 = true;
                    }
                    else
                    {

                        float diffPos = headY - (t2.PositionY - (GConst.TileHeight * (1 - t2.FilledState)));
                        if (diffPos < 0 || Math.Abs(diffPos) < GConst.TileHeight * t2.FilledState * 0.5)
                        {
                            isInWater2 = true;
                        }
                    }

                }

                if (isInWater1 && isInWater2)
                {
                    IsFullyInWater = true;
                }
                else
                {
                    IsFullyInWater = false;
                }

                if (isInWater1 | isInWater2)
                {
                    IsInWater = true;
                    IsOnFire = false;
                }
                else
                {
                    IsInWater = false;
                }

                if (IsInWater)
                {
                    IsFloating = true;

                    if (IsFloating)
                    {
                        float diffPos = 0;

                        if (t1 != null)
                        {
                            diffPos = headY - (t1.PositionY - (GConst.TileHeight * (1 - t1.FilledState)));
                            if (diffPos < 0 || Math.Abs(diffPos) < GConst.TileHeight * t1.FilledState * 0.9f)
                            {
                                applyWaterForce = true;
                            }
                        }

                        if (!applyWaterForce)
                        {
                            if (t2 != null && t2.TileType == Blocks.Water)
                            {
                                diffPos = headY - (t2.PositionY + (GConst.TileHeight * (1 - t2.FilledState)));
                                if (diffPos < 0 || Math.Abs(diffPos) < GConst.TileHeight * t2.FilledState)
                                {
                                    applyWaterForce = true;
                                }
                            }
                        }

                        // Fully submerged gives a force of 1. Otherwise the last diffPos sets it:
                        // a head d above the reference gives 1 - d/TileHeight, and below it gives
                        // d/TileHeight. Values under 0.3 drop to 0. For example, d = 0.4 tile
                        // heights gives 0.6, and d = 0.8 gives 0.2, which becomes 0.
                        if (IsFullyInWater)
                        {
                            waterForce = 1;
                        }
                        else
                        {
                            if (diffPos >= 0)
                            {
                                waterForce = 1 - Math.Abs(diffPos) / GConst.TileHeight;
                            }
                            else
                            {
                                waterForce = Math.Abs(diffPos) / GConst.TileHeight;
                            }

                            if (waterForce > 1)
                            {
                                waterForce = 1;
                            }
                            else if (waterForce < 0.3)
                            {
                                waterForce = 0;
                            }
                        }
                    }
                }
            }

            return applyWaterForce;
        }

        /// <summary>
        /// Treats the repositioning direction as the surface normal. When velocity points into the
        /// surface (dot &lt; 0), the normal part is removed so only sliding remains. For example,
        /// normal (0,1) and velocity (50,-100) give dot = -100, leaving (50,0).
        /// </summary>
        protected void ProjectVelocityOnSurface(CCPoint reposition)
        {
            if (reposition.X != 0 || reposition.Y != 0)
            {
                CCPoint surface = reposition;
                surface.Normalize();

                CCPoint velocity = new CCPoint(VelocityX, VelocityY);

                float velocityDot = CCPoint.Dot(velocity, surface);

                if (velocityDot < 0)
                {
                    velocity -= surface * velocityDot;

                    VelocityX = velocity.X;
                    VelocityY = velocity.Y;
                }
            }
        }

        /// <summary>
        /// Adjust the velocity and facing direction of this object after a collision with the given amount. 
        /// </summary>
        /// <param name="reposition">The value by which this object was repositioned.</param>
        public void ReactToCollision(CCPoint reposition)
        {
            // Only an upward push counts as standing on something; side hits and no hit both clear
            // the flag.
            IsOnGround = reposition.Y > 0;

            ProjectVelocityOnSurface(reposition);

            // The tolerance ignores tiny float offsets, so the facing direction turns only when a
            // real horizontal push moves the entity away from the side it faced.
            if (Math.Abs(reposition.X) > 0.0001f)
            {
                if (reposition.X > 0 && directionFacing == Direction.Left)
                {
                    directionFacing = Direction.Right;
                }
                else if (reposition.X < 0 && directionFacing == Direction.Right)
                {
                    directionFacing = Direction.Left;
                }
            }
        }
        #endregion
    }
}
