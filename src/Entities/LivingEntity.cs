/*
 * Gives creatures and the player their per-frame behaviour on top of the physics base: steering
 * toward a target point, following tile paths, jumping, fall damage, footstep sounds, item pickup,
 * the held item and the choice of animation. PerformActivity drives each frame by running the base
 * physics, then PerformMoving and UpdateEquippedItem; on every ninth call it also runs
 * PerformPathfinding, TakeNearbyEntities and PerformUnderwaterBreathing. GoToPoint sets
 * Destination and runs FindPath, either inline or on a thread-pool worker, and FindPath stores a
 * new CurrentPath and resets CurrentPathNode. PerformPathfinding turns the current path node into
 * DesiredLocation in pixels, and PerformMoving sets VelocityX toward that point. When the path is
 * used up and the entity is neither idle nor fleeing, the LookForDestination event asks
 * subscribers to choose a new target.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using CocosSharp;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;
using System.Reflection;
using Minecolony.Entities.GameEntities;
using Minecolony.Entities.UI;
using Minecolony.Utils;
using Minecolony.Utils.Collisions;
using Minecolony.Utils.Pathfinder;
using Minecolony.ContentRuntime.Animations;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;
using Microsoft.Xna.Framework;
#endregion

namespace Minecolony.Entities
{


    /// <summary>
    /// Under the runtime's [Serializable] serialization, the fields marked NonSerialized are left
    /// out, so after a round trip they hold defaults until code such as Initialize builds them
    /// again.
    /// </summary>
    [Serializable]
    public class LivingEntity : PhysicsEntity
    {
        /// <summary>
        /// Initialize creates an inventory only when none is present, so an inventory restored with
        /// the entity is kept.
        /// </summary>
        public Inventory Inventory { get; set; }

        [NonSerialized]
        protected CCPoint ActionPoint = new CCPoint();
        protected Animation punchLeftAnimation;
        protected Animation punchRightAnimation;
        /// <summary>
        /// Speed used by PerformMoving to steer and to clamp VelocityX; a fish also uses it as its
        /// vertical swimming speed.
        /// </summary>
        public float MaxSpeed;
        /// <summary>
        /// Target point in pixels, filled from path nodes by PerformPathfinding; DesiredLocationSet
        /// treats a zero on either axis as no target.
        /// </summary>
        public CCPoint DesiredLocation;        
        public bool IsPunching { get; set; }
        /// <summary>
        /// Set by Hit and cleared either by the countdown in PerformActivity or by the landing
        /// check in PerformMoving; while it is set, PerformMoving does not steer.
        /// </summary>
        public bool IsHit { get; set; }
        /// <summary>
        /// Seconds left of the hit state; Hit sets it to 0.5 and PerformActivity subtracts each
        /// frame's seconds.
        /// </summary>
        protected float hitAnimationTime;      
        /// <summary>
        /// Gates the landing damage in PerformMoving; the constructor turns it on, so a subclass
        /// has to clear it to be spared fall damage.
        /// </summary>
        protected bool ApplyFallDamage;
        /// <summary>
        /// Calls Node.AddChild, so it relies on the base constructor having already created Node;
        /// the debug draw node is made only when one of the two debug flags is on.
        /// </summary>
        public LivingEntity()
        {
            ApplyFallDamage = true;
            DesiredLocation = new CCPoint(0, 0);

            if( MC.Curr.ShowDebugCollisions || MC.Curr.ShowDebugInfo)
            {
                drawDebug = new CCDrawNode();
                Node.AddChild(drawDebug,11000000);
            }
        }
        
	    /// <summary>
	    /// Left/right pairs chosen by AssignAnimation from CurrentFacingDir; if both idle
	    /// animations are null, AssignAnimation leaves the current animation as it is.
	    /// </summary>
	    protected Animation idleLeftAnimation;
        protected Animation idleRightAnimation;
        protected Animation walkLeftAnimation;
        protected Animation walkRightAnimation;

        /// <summary>
        /// AssignAnimation checks only swimLeftAnimation before using either one, so a subclass
        /// sets both or neither.
        /// </summary>
        protected Animation swimLeftAnimation;
        protected Animation swimRightAnimation;

        /// <summary>
        /// WanderAround accepts a fluid target tile only when this is true.
        /// </summary>
        public bool CanSwim;

        /// <summary>
        /// Target tile of the current journey; null means none. FindPath reads it and
        /// ResetPathfinding clears it.
        /// </summary>
        public Location Destination { get; set; }

        /// <summary>
        /// Grows only while IsIdle is set and ends the idle spell once it passes maxIdleTime (10 s,
        /// or 1 s for an Enemy).
        /// </summary>
        private float timeSinceIdle = 0;

        /// <summary>
        /// Seconds spent heading for the current path node; reaching the node zeroes it, and more
        /// than 2 s drops the whole path.
        /// </summary>
        private float timeTravelling = 0;
 
        /// <summary>
        /// While true, PerformPathfinding does nothing at all, so no path is followed and no new
        /// destination is requested.
        /// </summary>
        protected bool DoingAction = false;

        /// <summary>
        /// True after FindPath returned a non-empty path; while it is set, PerformPathfinding does
        /// not raise LookForDestination.
        /// </summary>
        protected bool DestinationSet = false;
        [NonSerialized]
        public List<Microsoft.Xna.Framework.Point> CurrentPath;
        /// <summary>
        /// Index of the node being walked to; it can drop to -1, which makes PerformPathfinding
        /// reset the journey.
        /// </summary>
        public int CurrentPathNode;
        [NonSerialized]
        public bool PathfindingInProgress = false;
        
        /// <summary>
        /// Counts steps backward along the path; more than 10 resets the journey, and each new path
        /// from FindPath zeroes it.
        /// </summary>
        protected int failsTravelCount;
        
        /// <summary>
        /// Set while the entity is airborne and moving or accelerating downward, or right after a
        /// jump; on landing it triggers the fall-damage check.
        /// </summary>
        public bool IsFalling { get; set; }
        /// <summary>
        /// Zero means PerformJump uses GConst.JumpVelocity instead.
        /// </summary>
        public int JumpVelocity { get; set; }
        public bool IsIdle;

        /// <summary>
        /// Child node that holds the held item's node; Initialize creates it and
        /// UpdateEquippedItemPosition moves it to the hand.
        /// </summary>
        [NonSerialized]
        public CCNode equippedNode;
        /// <summary>
        /// Entity currently shown in the hand; UpdateEquippedItem compares its type name with the
        /// inventory's current item to decide whether to rebuild it.
        /// </summary>
        [NonSerialized]
        public GameEntity EquipedItem;  
        /// <summary>
        /// Grows each frame in PerformActivity; a footstep plays once it passes footstepsFreq, and
        /// a change of surface sets it to 10 so the next call plays at once.
        /// </summary>
        private float footstepsTimer;
        private Blocks lastFootstepBlockType;
        /// <summary>
        /// When the base initialization fails, nothing is built and false is returned. Otherwise it
        /// ensures an inventory, raises the entity's ZOrder and adds equippedNode as a child with z
        /// 999.
        /// </summary>
        public override bool Initialize()
        {
            var baseInit = base.Initialize();
            bool returnVal = false;
            if(baseInit)
            {
                if(Inventory == null)
                {
                    Inventory = new Inventory(this);
                }
                Node.ZOrder = 999999999;
                equippedNode = new CCNode();
                equippedNode.AnchorPoint = new CCPoint(0, 0);
                Node.AddChild(equippedNode, 999);
                returnVal = true;
            }
            return returnVal;
        }

        /// <summary>
        /// Both coordinates must be non-zero. For example, a node in tile column 0 gives
        /// DesiredLocation.X = 0, which counts as no target.
        /// </summary>
        public bool DesiredLocationSet()
        {
            return DesiredLocation.X != 0 && DesiredLocation.Y != 0;
        }

        /// <summary>
        /// Drops the inventory before the base class processes the HP value, so items are spawned
        /// while the entity still has its location.
        /// </summary>
        public override void UpdateHP(bool explodeOnDeath = true)
        {
            if (HP <= 0)
            {
                DropAllItems();
            }
            base.UpdateHP(explodeOnDeath);
        }

        /// <summary>
        /// Returns without changing anything when the node is hidden or when no chunk is loaded at
        /// destX. Because FindPath refuses to search again within its one-second gate, a second
        /// call soon after the first updates Destination but keeps the old path.
        /// </summary>
        public void GoToPoint(int destX, int destY = -1, bool async = true)
        {
            if (!Node.Visible)
            {
                return;
            }

            Chunk chunk = MC.Curr.World.GetChunkAt(destX);

            if ( chunk != null)
            {
                if (destY == -1)
                {
                    // Leaving destY at -1 targets the tile just above the column's surface height.
                    destY = chunk.GetHeightAt(chunk.GetLocalX(destX)) + 1;
                }

                Destination = new Location(destX, destY );

                if (async)
                {
                    // The search runs on a pool thread. Exceptions reaching this lambda go to
                    // ShowException instead of escaping the worker thread.
                    ThreadPool.QueueUserWorkItem(o => {
						try
	                    {
	                        FindPath();
						}
						catch(Exception ex)
						{
							MC.Curr.ShowException(ex);
						}
                    });
                }
                else
                {
                    FindPath();
                }
            }
        }
        
        protected float timeSinceLastAttack = 100;

        /// <summary>
        /// Starting at 100 lets the first FindPath pass its one-second gate. ResetPathfinding sets
        /// it to 0 and PerformPathfinding sets it to 6 once a path is used up.
        /// </summary>
        protected float timeSinceLastPathfinding = 100;

        /// <summary>
        /// Seconds between footsteps; PlayFootstepsSound sets it on each call, depending on water.
        /// </summary>
        private float footstepsFreq = 0.4f;

        /// <summary>
        /// Starting above 1 makes the first UpdateEquippedItem call build the held item at once.
        /// </summary>
        private float timeSinceLastItemUpdate = 100;
        /// <summary>
        /// Wall-clock time of the last action, compared in CanDoAction; game pauses do not hold it
        /// back.
        /// </summary>
        public DateTime LastTimeAction = DateTime.Now;

        /// <summary>
        /// Puts the entity back into the no-journey state. Setting timeSinceLastPathfinding to 0
        /// makes FindPath's gate refuse an immediate new search.
        /// </summary>
        protected void ResetPathfinding()
        {
            failsTravelCount = 0;
            Destination = null;
            CurrentPath = null;
            timeSinceLastPathfinding = 0;
			CurrentPathNode = 0;
        }

        void FixLocation(ref Microsoft.Xna.Framework.Point location, int mapWidth)
        {
            // Columns from mapWidth on become mapWidth - 1, the last column of the map.
            if (location.X >= mapWidth)
            {
                location.X = mapWidth - 1;
            }
            else if (location.X < 0)
            {
                location.X = 0;
            }

            // Rows are clamped the same way to 0..ChunkHeight - 1; for example (-3, ChunkHeight +
            // 2) becomes (0, ChunkHeight - 1).
            if (location.Y > GConst.ChunkHeight - 1)
            {
                location.Y = GConst.ChunkHeight - 1;
            }
            else if (location.Y < 0)
            {
                location.Y = 0;
            }
        }

        public void FindPath()
        {
            try
            {
                // The flag is raised before the early returns below, and the finally block lowers
                // it on every exit, including the gate, a null destination and exceptions.
                PathfindingInProgress = true;
                if (timeSinceLastPathfinding < 1)
                {
                    return;
                }
                else
                {
                    timeSinceLastPathfinding = 0;
                }
                // Read once: the game thread may reset the destination while this search runs.
                var destination = Destination;
                if (destination == null)
                {
                    return;
                }
                int distance = Math.Abs(destination.X - LocationX);
                // With no map for this area, the method ends without touching the path, and the
                // finally block still clears the flag.
                var localMap = MC.Curr.World.GetPathfindingmap(LocationX);
                if (localMap != null)
                {
                    var mapStartWorldX = localMap.MapStartWorldX;

                    // Map-local columns are world columns minus MapStartWorldX. For example, with
                    // MapStartWorldX 64, an entity at column 70 maps to 6 and a destination at
                    // column 200 maps to 136, which FixLocation clamps to 95.
                    var myLoc = new Microsoft.Xna.Framework.Point(LocationX - mapStartWorldX, LocationY);
                    var aGoal = new Microsoft.Xna.Framework.Point(destination.X - mapStartWorldX, destination.Y);

                    // The local pathfinding map spans three chunks (96 columns), and FixLocation
                    // clamps both ends of the search to it.
                    var mapWidth = 3 * GConst.ChunkWidth;

                    FixLocation(ref myLoc, mapWidth);
                    FixLocation(ref aGoal, mapWidth);

                    var pF = new PathFinder(new SearchParameters(myLoc, aGoal, localMap.Map, mapStartWorldX));
                    var path = pF.FindPath();
                    // A fresh path restarts at its first node, set before the path is swapped in.
                    CurrentPathNode = 0;
                    CurrentPath = path;
                    if(CurrentPath.Count > 0)
                    {
                        DestinationSet = true;
                    }
                    else
                    {
                        DestinationSet = false;
                    }

                    // The failure count starts again with the fresh path.
                    failsTravelCount = 0;
                }
            }
            catch(Exception ex)
            {
                MC.Curr.LogException(ex);
            }
            finally
            {
                PathfindingInProgress = false;
            }

        }
        /// <summary>
        /// Makes up to ten random picks within about ten columns of the entity. A pick is accepted
        /// only within 64 columns of the player and only where the tile above the surface exists
        /// and is not fluid, unless CanSwim. If all ten picks fail, nothing changes.
        /// </summary>
        protected virtual void WanderAround()
        {
            int randomLocation = LocationX;
            for (int i = 0; i < 10; i++)
            {
                randomLocation = LocationX + CCRandom.GetRandomInt(-10, 10);
                int height = MC.Curr.World.GetHeightAt(randomLocation) + 1;
                if (randomLocation <= MC.Curr.World.Player.LocationX + 64 && randomLocation >= MC.Curr.World.Player.LocationX - 64)
                {
                    var newDestTile = MC.Curr.World.GetTileAt(randomLocation, height);
                    if (newDestTile != null)
                    {
                        if (CanSwim || !newDestTile.IsFluid)
                        {
                            // GoToPoint is given no row, so it computes the same surface-plus-one
                            // row that was just checked.
                            GoToPoint(randomLocation);
                            return;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Fish make no sound. The player always hears its own steps, and other entities are heard
        /// only within CanHearEnemyRange. The force flag lets a hard landing play a step regardless
        /// of the timer.
        /// </summary>
        private void PlayFootstepsSound(float seconds, bool force = false)
        {
            if (this is Fish)
            {
                return;
            }
            if (this is Player || PlayerCanHearMe())
            {
                var distanceToWorldPlayer = CCPoint.Distance(Center, MC.Curr.World.Player.Center);
                // Volume falls off linearly with distance. For example, 100 px gives 0.6 - 0.25 =
                // 0.35, and 240 px or more gives 0.
                var volume = 0.6f - (distanceToWorldPlayer / 400);
                if (volume < 0)
                {
                    volume = 0;
                }
				if(IsInWater)
				{
					// In water the sounds come every 2 seconds, on land every 0.4.
					footstepsFreq = 2f;
				}
				else
				{
					footstepsFreq = 0.4f;
				}
                // The tile under the entity, in whichever chunk it stands; none outside the
                // loaded land.
                var currBlock = MC.Curr.World.GetTileAt(LocationX, LocationY - 1);
                // A change of surface, or a missing or air tile below, pushes the timer past both
                // intervals so a sound can play on this call. With no tile below, this happens on
                // every call, but only the water sounds can play then.
                if(lastFootstepBlockType == Blocks.Air || currBlock == null || currBlock.TileType != lastFootstepBlockType)
                {
                    footstepsTimer = 10f;
                }
                lastFootstepBlockType = currBlock == null ? Blocks.Air : currBlock.TileType;
                if (footstepsTimer > footstepsFreq || force)
                {
                    footstepsTimer = 0;
                    if (IsFullyInWater)
                    {
                        MC.Curr.PlaySound("underwater", volume);
                    }
                    else if (IsInWater)
                    {
                        MC.Curr.PlaySound("42958__freqman__pool-sound-2", volume);
                    } 
                    else if (currBlock != null && currBlock.IsSolid)
                        {
                            if (currBlock.TileType == Blocks.Dirt || currBlock.TileType == Blocks.Sand)
                            {
                                MC.Curr.PlaySound("footsteps", volume);
                            }
                            else if (currBlock.TileType == Blocks.Grass)
                            {

                                MC.Curr.PlaySound("footsteps-grass", volume);
                            }
                            else if (currBlock.TileType == Blocks.Stone || currBlock.TileType == Blocks.CobbleStone)
                            {

                                MC.Curr.PlaySound("footsteps-stone", volume);
                            }
                            else
                            {
                                MC.Curr.PlaySound("footsteps", volume);
                            }
                        }
                    
                }
            }
        }

        private bool PlayerCanHearMe()
        {
            // The test is strict: exactly at CanHearEnemyRange the entity is not heard.
            if(CCPoint.Distance(Center, MC.Curr.World.Player.Center) < GConst.CanHearEnemyRange)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Counts PerformActivity calls; it is incremented before the test against 8, so the
        /// heavier work runs on every ninth call.
        /// </summary>
        int activityFrameskip = 0;
        /// <summary>
        /// Seconds accumulated over the calls counted in activityFrameskip, handed to
        /// PerformPathfinding as one step.
        /// </summary>
        float activityFrameskipSeconds;
        /// <summary>
        /// Does nothing while the game is not playing or the node is gone. Exceptions are logged,
        /// so a failure in one entity's frame does not propagate further.
        /// </summary>
        public override void PerformActivity(float seconds)
        {
            if (!GameController.Scene.GamePlaying)
            { return; }
            if (Node == null) { return; }

            try
            {
                activityFrameskip++;
                activityFrameskipSeconds += seconds;

                base.PerformActivity(seconds);

                // An attached entity skips steering but still runs the base physics step and
                // updates its held item.
                if (!IsAttached)
                {
                    PerformMoving(seconds);
                }
                UpdateEquippedItem(seconds);

                if (activityFrameskip > 8)
                {
                    // The timers there count the time of the skipped frames too.
                    PerformPathfinding(activityFrameskipSeconds);
                    activityFrameskip = 0;
                    activityFrameskipSeconds = 0;

                    TakeNearbyEntities();
                    PerformUnderwaterBreathing(seconds);

                }

                if (IsHit)
                {
                    hitAnimationTime -= seconds;
                    if (hitAnimationTime < 0)
                    {
                        IsHit = false;
                    }
                }
                // Climbing is recomputed from the ladder every frame. When the left pad's vertical
                // ratio is between -30 and 30 and a solid foreground tile lies under the entity
                // within 47 px vertically, climbing is cancelled so the entity stands on that
                // tile. The pad is read for every entity, not only the player.
                IsClimbing = IsOnLadder(Node.Position);
                if (IsClimbing && MC.Curr.TouchScreen.DPadLeft.VerticalRatio < 30 && MC.Curr.TouchScreen.DPadLeft.VerticalRatio > -30)
                {
                    Tile blockUnder = MC.Curr.World.GetTileAt(LocationX, LocationY - 1);
                    if (blockUnder != null && blockUnder.Node != null)
                    {
                        if (Math.Abs(Node.PositionY - blockUnder.Node.PositionY) <= 47)
                        {
                            if (blockUnder.IsSolid && !blockUnder.IsBackground)
                            { IsClimbing = false; }
                        };
                    };
                }

                footstepsTimer += seconds;
                // Reads as (on ground and moving faster than 1 horizontally) or in water, so
                // swimming plays sounds even when standing still.
                if (IsOnGround && Math.Abs(VelocityX) > 1 || IsInWater)
                {
                    PlayFootstepsSound(seconds);
                }


            }
            catch (Exception ex)
            {
                MC.Curr.LogException(ex);
            }

        }

		/// <summary>
		/// While set, PerformPathfinding does not request a new destination.
		/// </summary>
		public bool Fleeing { get; set; }

        /// <summary>
        /// Reaching within 48 px of a node moves on to the next node. Being over 96 px from the
        /// node, or taking over 2 s, steps back one node and counts a failure. The journey resets
        /// when the index drops below 0, after 2 s, or after more than 10 failures. For example, a
        /// node 120 px away at index 0 steps back to -1, which resets the journey.
        /// </summary>
        private void PerformPathfinding(float seconds)
        {
            if (!DoingAction)
            {
                // Follows the current path only while the node index is inside it; otherwise the
                // branch below decides whether to idle or ask for a new destination. Both are read
                // once, as a search on the pool may swap in a new path meanwhile.
                var path = CurrentPath;
                var pathNode = CurrentPathNode;
                if (Destination != null && path != null && path.Count > 0 && pathNode >= 0 && pathNode < path.Count)
                {
                    IsIdle = false;
                    var stepDest = path[pathNode];                    

                    // Jumps toward a higher node when a solid foreground tile is in the way, or
                    // when the entity moved less than 2 px toward its target in the last second.
                    if (stepDest.Y > LocationY && IsOnGround)
                    {
                        var diffX = stepDest.X - LocationX;
                        var nextTile = MC.Curr.World.GetTileAt(LocationX + diffX, LocationY);
                        if ((nextTile != null && nextTile.IsSolid && !nextTile.IsBackground) || DistanceTravelledLastSecond < 2)
                        {
                            PerformJump();
                        }
                    }

                    // The facing direction is left unchanged when the node is exactly level with
                    // the node position.
                    float distX = stepDest.X * GConst.TileWidth - Node.Position.X;
                    if (distX < 0)
                    {
                        CurrentFacingDir = Direction.Left;
                    }
                    else if (distX > 0)
                    {
                        CurrentFacingDir = Direction.Right;
                    }
                    // Tile to pixels: node (10, 5) becomes (10 * TileWidth, 5 * TileHeight), which
                    // PerformMoving then steers toward.
                    DesiredLocation.X = (float)stepDest.X * GConst.TileWidth;
                    DesiredLocation.Y = (float)stepDest.Y * GConst.TileHeight;

                    var nodeDestinationPoint = new CCPoint((float)stepDest.X * GConst.TileWidth, (float)stepDest.Y * GConst.TileHeight);
                    var distance = CCPoint.Distance(Node.Position, nodeDestinationPoint);
                    if (distance <= 48)
                    {
                        timeTravelling = 0;
                        CurrentPathNode++;
                    }
                    if (distance > 96 || timeTravelling > 2)
                    {
                        CurrentPathNode--;
                        failsTravelCount++;
                    }
                    if (CurrentPathNode < 0 || timeTravelling > 2 || failsTravelCount > 10)
                    {

                        ResetPathfinding();
                    }

                    timeTravelling += seconds;
                }
                else if ((CurrentPath == null && timeSinceLastPathfinding > 1) || 
                    		(CurrentPath != null && CurrentPath.Count == 0 && timeSinceLastPathfinding > 2) || 
                    		(CurrentPath != null && CurrentPath.Count > 0 && CurrentPathNode >= CurrentPath.Count - 1))
                {
                    int chanceOfIdle = 25;
                    if (this is Enemy || IsOnFire)
                    {
                        chanceOfIdle = 0;
                    }
                    if (!IsInWater && !IsIdle && (CCRandom.GetRandomInt(0, 100) < chanceOfIdle))
                    {
                        timeSinceIdle = 0;
                        IsIdle = true;
                    }

                    // Only a non-idle, non-fleeing entity with no live path raises
                    // LookForDestination; the subscribers choose the next destination.
                    if (!IsIdle && !DestinationSet && !Fleeing)
                    {
                        OnFindPath(EventArgs.Empty);
                    }
                }
                // Skipped while a search is running so that a path being built is not thrown away.
                // Setting 6 clears both thresholds above and FindPath's one-second gate.
                if (!PathfindingInProgress)
                {
                    if ((CurrentPath != null && CurrentPathNode >= CurrentPath.Count) || CurrentPath == null)
                    {
                        CurrentPath = null;
                        DestinationSet = false;
                        timeSinceLastPathfinding = 6;
                    }
                }

                if (IsIdle)
                {
                    timeSinceIdle += seconds;
                    // Fire ends an idle spell at once.
                    if (IsOnFire)
                    {
                        IsIdle = false;
                    }
                }
                // Idle spells last at most 10 s, or 1 s for an Enemy, counted by timeSinceIdle.
                float maxIdleTime = 10;
                if (this is Enemy)
                {
                    maxIdleTime = 1;
                }
                if (timeSinceIdle > maxIdleTime)
                {
                    timeSinceIdle = 0;
                    IsIdle = false;
                }

            }
        }

        /// <summary>
        /// The field: target keeps subscribers out of serialization along with the other
        /// non-serialized state.
        /// </summary>
        [field: NonSerialized]
        public event FindPathHandler LookForDestination;
 
        /// <summary>
        /// Raises LookForDestination with this entity as sender; with no subscribers, nothing
        /// happens.
        /// </summary>
        protected virtual void OnFindPath(EventArgs e)
        {
            if (LookForDestination != null)
                LookForDestination(this, e);
        }

        /// <summary>
        /// Fish are skipped. The timer grows on every call and is reset only when smoke is emitted,
        /// so an entity entering lava after more than a second elsewhere emits smoke at once. It
        /// then emits at most once per second while fully in lava.
        /// </summary>
        private void PerformUnderwaterBreathing(float seconds)
        {
            if (this is Fish)
            {
                return;
            }
            underWaterBreathingTimer += seconds;
            if (IsFullyInLava && underWaterBreathingTimer > 1)
            {
                underWaterBreathingTimer = 0;
                var source = CCPoint.Zero;
                // The smoke starts 26 px ahead in the facing direction; for any other facing
                // direction, the source stays at CCPoint.Zero.
                if (CurrentFacingDir == Direction.Left)
                {
                    source = Node.Position + new CCPoint(-26, 0);
                }
                if (CurrentFacingDir == Direction.Right)
                {
                    source = Node.Position + new CCPoint(26, 0);
                }
                var smoke = new CCParticleSmoke(source, CCEmitterMode.Gravity);
                {
                    smoke.Duration = 1f;
                    smoke.StartSize = 0.1f;
                    smoke.EndSize = 0.5f;
                    smoke.Speed = 40;
                    smoke.StartRadius = 0.1f;
                    smoke.EndRadius = 1f;
                    smoke.EndRadius = 16;
                    smoke.Life = 0.1f;
                    smoke.EndColor = new CCColor4F(50, 47, 226, 255);
                    smoke.StartColor = new CCColor4F(50, 47, 226, 255);
                    smoke.TotalParticles = 10;
                    // The emitter removes itself when done, so nothing here has to keep or release
                    // it.
                    smoke.AutoRemoveOnFinish = true;
                }
                GameplayLayer.AddChild(smoke, 0);
            }
        }


        /// <summary>
        /// Only the player and non-animal friendly NPCs pick things up. A loose, takeable,
        /// non-living item within 32 px on both axes goes into the inventory; a physics item within
        /// 57.6 px gets its velocity pushed toward the entity by twice the offset. For example, an
        /// item 40 px to the right gets VelocityX reduced by 80.
        /// </summary>
        private void TakeNearbyEntities()
        {
            if (this is Player || (this is FriendlyNPC && (this as FriendlyNPC).IsAnimal == false))
            {
                var nearItems = new List<GameEntity>();
                foreach (GameEntity item in MC.Curr.World.CurrentEntities)
                {
                    if (!(item is LivingEntity) && item.IsTakeable && !item.IsAttached)
                    {
                        var diffX = Math.Abs(item.Node.PositionX - Node.PositionX);
                        var diffY = Math.Abs(item.Node.PositionY - Node.PositionY);

                        if (diffX < 32 && diffY < 32)
                        {
                            if (this is Player)
                            {
                                MC.Curr.PlaySound("mypop", 1f);
                            }
                            // Collected items are removed after the loop, so CurrentEntities is
                            // not changed while it is being enumerated.
                            nearItems.Add(item);
                            Inventory.AddItem(item, item.Count, -1);
                        }
                        else if (item is PhysicsEntity && diffX < 57.6f && diffY < 57.6f)
                        {
                            var pull = Node.Position - item.Node.Position;
                            var physicsItem = (PhysicsEntity)item;
                            physicsItem.VelocityX += pull.X * 2;
                            physicsItem.VelocityY += pull.Y * 2;
                        }
                    }
                }
                // The current chunk's lightmap is rebuilt once, and only if a removed item emitted
                // light.
                var updateLightmap = false;
                for (int i = 0; i < nearItems.Count; i++)
                {
                    if (nearItems[i].LightEmitting.LightValue > 0)
                    {
                        updateLightmap = true;
                    }
                    MC.Curr.World.RemoveEntity(nearItems[i]);
                }

                if (updateLightmap)
                {
                    MC.Curr.World.CurrentChunk.UpdateLightmap(true);
                }
            }
        }

        /// <summary>
        /// When not already on a ladder, looks for one at the entity's tile and then at the tile
        /// below. If the ladder's Direction matches the first item of GetDirectionRelativeTo, the
        /// entity is snapped beside or onto it, one row higher when the second item is Top, and
        /// stopped.
        /// </summary>
        public void Climb(Location actionPoint)
        {
            if (!IsClimbing && !IsOnLadder(Node.Position))
            {
                var ladder = MC.Curr.World.GetFirstEntityAt(LocationX, LocationY, typeof(Ladder)) as Ladder;
                if (ladder == null)
                {
                    ladder = MC.Curr.World.GetFirstEntityAt(LocationX, LocationY - 1, typeof(Ladder)) as Ladder;
                }
                if (ladder != null)
                {
                    var relativeLocation = GetDirectionRelativeTo(ladder.LocationX, ladder.LocationY);
                    if (ladder != null && ladder.Direction == relativeLocation.Item1)
                    {
                        int newLocationY = ladder.LocationY;
                        if (relativeLocation.Item2 == Direction.Top)
                        {
                            newLocationY++;
                        }
                        if (ladder.Direction == Direction.Center)
                        {
                            SetLoc(ladder.LocationX, newLocationY);
                        }
                        if (ladder.Direction == Direction.Left)
                        {
                            SetLoc(ladder.LocationX - 1, newLocationY);
                        }
                        if (ladder.Direction == Direction.Right)
                        {
                            SetLoc(ladder.LocationX + 1, newLocationY);
                        }
                        Stop();
                    }
                }
            }
            // ClimbingDirection comes from actionPoint.Y + 1 compared with LocationY. With
            // LocationY 10: Y 10 gives Top, 9 gives Center and 8 gives Bottom.
            if (IsOnLadder(Node.Position))
            {
                if (actionPoint.Y + 1 > LocationY)
                {
                    ClimbingDirection = Direction.Top;
                    IsClimbing = true;
                }
                else if (actionPoint.Y + 1 == LocationY)
                {
                    ClimbingDirection = Direction.Center;
                    IsClimbing = true;
                }
                else
                {
                    ClimbingDirection = Direction.Bottom;
                    IsClimbing = true;
                }
            }
        }

        /// <summary>
        /// Caps the result at InitialHP; for example, HP 8 plus 5 with InitialHP 10 gives 10.
        /// UpdateHP then runs, so a result at or below zero drops the items.
        /// </summary>
        internal void RestoreHP(int usageRestoresHP)
        {
            var newHP = HP + usageRestoresHP;
            if (newHP > InitialHP)
            {
                newHP = InitialHP;
            }
            HP = newHP;
            UpdateHP();
        }

        /// <summary>
        /// Measures the one-second window over which DistanceTravelledLastSecond is judged.
        /// </summary>
        float distanceTravelledSecondCounter;
        /// <summary>
        /// Handles landing and fall damage, tracks progress toward DesiredLocation, jumps over
        /// obstacles, and sets VelocityX either from the left pad for a D-pad player or toward the
        /// target for everyone else. An entity that makes no progress for a second drops its
        /// target.
        /// </summary>
        private void PerformMoving(float seconds)
        {
            if (IsOnGround)
            {
                // Hit sets 0.5 s and an upward push. Once the entity lands after part of that time
                // has passed, the knockback is damped to a tenth and the hit state ends.
                if (IsHit && hitAnimationTime < .5)
                {
                    IsLoopingAnimation = false;
                    VelocityX *= 0.1f;
                    AccelerationX = 0;
                    IsHit = false;
                }

                IsJumping = false;
                if (ApplyFallDamage)
                {
                    if (IsFalling)
                    {
                        // Thresholds add up: below -170 a forced step sound; below -390 one hit
                        // with its sound; below -500 a second, silent hit; at -600 or lower a
                        // third. For example, an impact of -550 gives the sound and two hits.
                        if (ImpactVelocityY < -170)
                        {
                            PlayFootstepsSound(seconds, true);
                        }
                        if (ImpactVelocityY < -390)
                        {
                            Hit(null, null, true);
                        }
                        if (ImpactVelocityY < -500)
                        {
                            Hit(null, null, false);
                        }
                        if (ImpactVelocityY <= -600)
                        {
                            Hit(null, null, false);
                        }
                    }
                }
                IsFalling = false;
            }
            else if (AccelerationY < 0 || VelocityY < 0)
            {
                IsFalling = true;
            }
			// Only the D-pad-controlled player moves without a target; every other entity returns
			// here until DesiredLocationSet is true.
			var isPlayer = MC.Curr.Options.ControllerType == ControllerType.DPad && this is Player;
			if (!DesiredLocationSet() && !isPlayer)
			{
				return;
			}

            // DistanceTravelledLastSecond adds only horizontal movement toward the target. For
            // example, target X 300, position 200 and previous position 190 add 10. Moving away
            // from the target zeroes it and reverses AccelerationX.
            var diffX = DesiredLocation.X - Node.Position.X;
            var diffY = DesiredLocation.Y - Node.Position.Y;
			if (DesiredLocation.X < Node.Position.X && Node.Position.X < PreviousPosition.X)
			{
				DistanceTravelledLastSecond += PreviousPosition.X - Node.Position.X;
			}
			if (DesiredLocation.X > Node.Position.X && Node.Position.X > PreviousPosition.X)
			{
				DistanceTravelledLastSecond += Node.Position.X - PreviousPosition.X;
			}
			if ((DesiredLocation.X < Node.Position.X && PreviousPosition.X < Node.Position.X) ||
				(DesiredLocation.X > Node.Position.X && PreviousPosition.X > Node.Position.X))
			{
				DistanceTravelledLastSecond = 0;
				AccelerationX = -AccelerationX;
			}

			// A horizontal difference of exactly 0 counts as left.
			int wayDir = diffX > 0 ? 1 : -1;
			var nextChunk = MC.Curr.World.GetChunkAt(LocationX + wayDir);
			// A column whose chunk is not loaded is neither solid nor standable.
			var isSolid = nextChunk != null && nextChunk.IsSolid(nextChunk.GetLocalX(LocationX + wayDir), LocationY + 1);
			// Over 32 px from the target, a non-player entity that has moved under 5 px this
			// second jumps if it is on the ground or climbing. Any entity also jumps when the next
			// column is standable at head height and it has just collided; the player does so only
			// with the stick held past 30 and not fully in water.
			if (Math.Abs(diffX) > 32)
            {
                var canStandInNextLoc = nextChunk != null && nextChunk.CanStandIn(LocationX + wayDir, LocationY + 1);
                if (DesiredLocationSet() || isPlayer)
                {
                    var desiredLocation = new Location(DesiredLocation);
                    if (isPlayer)
                    {
                        desiredLocation.X = MC.Curr.World.Player.LocationX + wayDir;
                        desiredLocation.Y = MC.Curr.World.Player.LocationY + 1;
                    }
					if(!(this is Player) && DistanceTravelledLastSecond < 5)
					{

						if(IsOnGround || IsClimbing)
						{
							PerformJump();
						}
                    }
                    if (canStandInNextLoc && Math.Abs(diffX) > 16 && Collided)
                    {
                        if (this is Player)
                        {
                            if (Math.Abs(MC.Curr.TouchScreen.DPadLeft.HorizontalRatio) > 30 && !IsFullyInWater)
                            {
                                PerformJump();
                            }
                        }
                        else
                        {
                            PerformJump();
                        }
                    }
                }
                }
            

			// Once per second, a target with 5 px of progress or less is dropped, so an entity
			// stuck against a wall stops trying to reach it.
			distanceTravelledSecondCounter += seconds;
			if(distanceTravelledSecondCounter >= 1)
			{
                if(DistanceTravelledLastSecond <= 5)
                {
                    ResetDesiredLocation();
                }
				DistanceTravelledLastSecond = 0;
				distanceTravelledSecondCounter = 0;
			}
			// Saved after the progress checks, so the next call compares against this frame's
			// position.
			PreviousPosition = Node.Position;
			// Dead zone around the target; enemies and friendly NPCs use their own constant.
			var maxDistance = GConst.MinPlayerDesiredLocation;
			if (this is Enemy || this is FriendlyNPC)
			{
				maxDistance = GConst.MinEnemyDesiredLocation;
			}
            // For non-players, the difference here is always beyond maxDistance, so the branch
            // that sets VelocityX to 0 below is reached only by the player.
            if (isPlayer || (DesiredLocationSet() && Math.Abs(diffX) > maxDistance))
            {
                // No steering while hit, so the knockback velocity set in Hit is kept.
                if (!IsHit)
                {
                    Direction wantedDirection = CurrentFacingDir;
                    if (diffX < -maxDistance)
                    {
                        wantedDirection = Direction.Left;
                    }
                    else if (diffX > maxDistance)
                    {
                        wantedDirection = Direction.Right;
                    }
                    else
                    {
                        VelocityX = 0;
                    }
                    // Horizontal ratio: between -20 and 20 the player stops, between 20 and 50 the
                    // speed is proportional, and past 50 it is full speed. For example, -35 gives
                    // -0.35 * MaxSpeed and faces the player left.
                    if (isPlayer)
                    {
                        if (MC.Curr.TouchScreen.DPadLeft.HorizontalRatio < -20)
                        {
                            if (MC.Curr.TouchScreen.DPadLeft.HorizontalRatio < -50)
                            {
                                VelocityX = -MaxSpeed;
                            }
                            else
                            {
                                VelocityX = MaxSpeed * MC.Curr.TouchScreen.DPadLeft.HorizontalRatio / 100;
                            }

                            CurrentFacingDir = Direction.Left;
                        }
                        else if (MC.Curr.TouchScreen.DPadLeft.HorizontalRatio > 20)
                        {
                            if (MC.Curr.TouchScreen.DPadLeft.HorizontalRatio > 50)
                            {
                                VelocityX = MaxSpeed;
                            }
                            else
                            {
                                VelocityX = MaxSpeed * MC.Curr.TouchScreen.DPadLeft.HorizontalRatio / 100;
                            }
                            CurrentFacingDir = Direction.Right;
                        }
                        else
                        {
                            VelocityX = 0;
                        }
                        // Pushing up past 30 climbs when on a ladder; otherwise it flags a jump
                        // press and completes the Jumping tutorial step.
                        if (MC.Curr.TouchScreen.DPadLeft.VerticalRatio > 30)
                        {
                            if (MC.Curr.World.Player.IsOnLadder(Node.Position))
                            {
                                MC.Curr.World.Player.Climb(new Location(LocationX, locationY));
                            }
                            else
                            {
                                MC.Curr.Tutorial.CompleteStep(TutorialStepName.Jumping);
                                MC.Curr.TouchScreen.WasJumpPressed = true;
                            }
                        }
                        else if (MC.Curr.TouchScreen.DPadLeft.VerticalRatio < -50)
                        {
                            if (VelocityX != 0)
                            {
                                VelocityX *= -(MC.Curr.TouchScreen.DPadLeft.VerticalRatio / 100);
                            }
                        }
                        // The vertical ratio past ±20 sets the climbing direction, and anything in
                        // between sets Center.
                        if (MC.Curr.TouchScreen.DPadLeft.VerticalRatio < -20)
                        {
                            ClimbingDirection = Direction.Bottom;
                        }
                        else if (MC.Curr.TouchScreen.DPadLeft.VerticalRatio > 20)
                        {
                            ClimbingDirection = Direction.Top;
                        }
                        else
                        {
                            ClimbingDirection = Direction.Center;
                        }
                    }
                    else if (wantedDirection == CurrentFacingDir || IsOnGround || IsFloating)
                    {
                        if (wantedDirection == Direction.Left)
                        {
                            VelocityX = -MaxSpeed;
                            CurrentFacingDir = Direction.Left;
                        }
                        else if (wantedDirection == Direction.Right)
                        {
                            VelocityX = MaxSpeed;
                            CurrentFacingDir = Direction.Right;
                        }
                        else
                        {
                            VelocityX = 0;
                        }
                    }
                    // The clamp applies only to speeds already above MaxSpeed, and fire raises the
                    // cap. For example, with MaxSpeed 100 and the entity burning, 130 becomes 150,
                    // while exactly 100 stays 100.
                    var mult = 1f;
                    if (IsOnFire)
                    {
                        mult = 1.5f;
                    }
                    if (VelocityX > MaxSpeed)
                    {
                        VelocityX = MaxSpeed * mult;
                    }
                    if (VelocityX < -MaxSpeed)
                    {
                        VelocityX = -MaxSpeed * mult;
                    }
                    // A blocked way ahead drops the target and stops all horizontal motion.
                    if (CurrentFacingDir != Direction.Center && CanMove(CurrentFacingDir, true) == false)
                    {
                        ResetDesiredLocation();
                        VelocityX = 0;
                        AccelerationX = 0;
                        IsLoopingAnimation = false;
                    }

                    if (!isPlayer)
                    {
                        // Counts as arrived once the entity has passed the target while still
                        // moving in its facing direction faster than 0.1.
                        var destReached = (Node.Position.X > DesiredLocation.X && CurrentFacingDir == Direction.Right && VelocityX > 0.1)
                                       || (Node.Position.X < DesiredLocation.X && CurrentFacingDir == Direction.Left && VelocityX < -0.1);

                        if (destReached)
                        {
                            VelocityX = 0;
                            ResetDesiredLocation();
                        }
                    }
                }
            }
            // A fish stops horizontally when the tile at LocationY + 1 is not water; that is one
            // row above, since LocationY - 1 is read as the tile underfoot elsewhere in this
            // class. It swims vertically toward the target outside a ±5 px band, and out of water
            // it loses horizontal speed.
            if (this is Fish)
            {
                if (IsInWater)
                {
                    var tileBelow = MC.Curr.World.GetTileAt(LocationX, LocationY + 1);
                    if (tileBelow == null || tileBelow.TileType != Blocks.Water)
                    {
                        VelocityX = 0;
                    }

                    if (diffY > 5)
                    {
                        VelocityY = MaxSpeed;
                    }
                    else if (diffY < -5)
                    {
                        VelocityY = -MaxSpeed;
                    }

                }
                else
                {
                    VelocityX = 0;
                }
            }
            // Collided is cleared on each call, so it reflects only what was set since the
            // previous call.
            if (Collided)
            {
                IsLoopingAnimation = false;
            }
            Collided = false;

        }

        /// <summary>
        /// A side is passable when rows y and y+1 of the next column are empty, or rows y+1 and y+2
        /// are, which allows a one-tile step up. For example, a lone block at (x+1, y) still lets
        /// the entity move right. Any direction without a left or right part returns false.
        /// </summary>
        public bool CanMove(Direction direction, bool skipBackgroundTiles = false)
        {
            var x = LocationX;
            var y = LocationY;
            switch (direction)
            {
                case Direction.Left:
                case Direction.BottomLeft:
                case Direction.TopLeft:
                    return ((!MC.Curr.World.IsThereSomeTile(x - 1, y, skipBackgroundTiles)
                        && !MC.Curr.World.IsThereSomeTile(x - 1, y + 1, skipBackgroundTiles)) ||
                        (!MC.Curr.World.IsThereSomeTile(x - 1, y + 1, skipBackgroundTiles) && !MC.Curr.World.IsThereSomeTile(x - 1, y + 2, skipBackgroundTiles)));

                case Direction.Right:
                case Direction.BottomRight:
                case Direction.TopRight:
                    return ((!MC.Curr.World.IsThereSomeTile(x + 1, y, skipBackgroundTiles)
                        && !MC.Curr.World.IsThereSomeTile(x + 1, y + 1, skipBackgroundTiles)) ||
                        (!MC.Curr.World.IsThereSomeTile(x + 1, y + 1, skipBackgroundTiles) && !MC.Curr.World.IsThereSomeTile(x + 1, y + 2, skipBackgroundTiles)));

            }
            return false;
        }

        private float underWaterBreathingTimer = 0;
        [NonSerialized]
        private CCDrawNode drawDebug;

        /// <summary>
        /// Pixels of progress toward DesiredLocation in the current one-second window;
        /// PerformPathfinding jumps when it is under 2.
        /// </summary>
        protected float DistanceTravelledLastSecond;

        private CCPoint PreviousPosition;

        /// <summary>
        /// Zero marks the target as unset for DesiredLocationSet.
        /// </summary>
        public void ResetDesiredLocation()
        {
            DesiredLocation = new CCPoint(0, 0);
        }

        /// <summary>
        /// Only horizontal motion is stopped; vertical velocity, such as a fall, continues.
        /// </summary>
        public void Stop()
        {
            VelocityX = 0;
            AccelerationX = 0;
        }

        public void ApplyInput(bool jumpPressed)
        {
            if (jumpPressed && IsOnGround)
            {
                PerformJump();
            }
        }

        /// <summary>
        /// Fish never jump. Raising IsFalling along with the jump makes the next landing run the
        /// fall-damage check in PerformMoving.
        /// </summary>
        public virtual void PerformJump()
        {
            if (this is Fish)
            {
                return;
            }
            if (JumpVelocity == 0)
            {
                VelocityY = GConst.JumpVelocity;
            }
            else
            {
                VelocityY = JumpVelocity;
            }
            IsJumping = true;
            IsFalling = true;
        }

        protected float timeSinceLastCheckLineOfSight = 0;

        /// <summary>
        /// Casts a ray from the node position plus from to the target tile's pixel position. The
        /// ray is tested only against solid foreground tiles in the one-tile ring around the entity
        /// plus the tile at its location, with the target tile excluded. Any hit, or any exception,
        /// returns false, so walls further away do not block.
        /// </summary>
        internal bool CanReach(CCPoint from, Location loc)
        {
            bool returnVal = true;
            try
            {
                var targetTile = MC.Curr.World.GetTile(loc.X, loc.Y);
                var raytraceFrom = new Microsoft.Xna.Framework.Point((int)(Node.Position.X + from.X), (int)(Node.Position.Y + from.Y));
                var raytraceTo = new Microsoft.Xna.Framework.Point(loc.X * GConst.TileWidth, loc.Y * GConst.TileHeight);
                if (MC.Curr.ShowDebugInfo)
                {
                    // The debug line is drawn in the node's own space, which is why both ends are
                    // offset by PositionWorldspace.
                    var rayStart = new CCPoint(raytraceFrom.X, raytraceFrom.Y) - Node.PositionWorldspace;
                    var rayEnd = new CCPoint(raytraceTo.X, raytraceTo.Y) - Node.PositionWorldspace;
                    if (drawDebug == null)
                    {
                        drawDebug = new CCDrawNode();
                        Node.AddChild(drawDebug, 0);
                    }
                    drawDebug.Clear();
                    drawDebug.DrawLine(rayStart, rayEnd, 1, new CCColor4B(255, 0, 0, 255));
                }
                var surroundingTiles = MC.Curr.World.GetSurroundingTilesDiagonal(LocationX, LocationY, 1);
                surroundingTiles.Remove(targetTile);

                var tileUnderfoot = MC.Curr.World.GetTileAt(LocationX, LocationY);
                if(tileUnderfoot != null)
                {
                    surroundingTiles.Add(tileUnderfoot);
                }

                int interstingHits = 0;
                foreach (Tile t in surroundingTiles)
                {
                    if(t.IsSolid && !t.IsBackground)
                    {
                        // Each tile is treated as a 32 by 32 square centred on its node position.
                        var rect = new Microsoft.Xna.Framework.Rectangle((int)t.Node.Position.X - 16, (int)t.Node.Position.Y - 16, 32, 32);
                        if (Geometry.LineIntersectsRect(raytraceFrom, raytraceTo, rect))
                        {
                            interstingHits += 1;
                            if(MC.Curr.ShowDebugInfo)
                            {
                                t.Sprite.Color = new CCColor3B(255, 0, 0);
                            }
                        }
                        if (interstingHits > 0)
                        {
                            return false;
                        }
                    }
                }

              

            }
            catch (Exception ex)
            {
                MC.Curr.LogException(ex);
                returnVal = false;
            }
            return returnVal;

        }

        /// <summary>
        /// Casts a ray from the node position plus from, twice the length of vector. Among
        /// destroyable tiles within two tiles that are foreground or man-made background, it
        /// returns the nearest hit tile more than 32 px away that CanReach confirms. For example,
        /// hits at 40 and 70 px give the 40 px tile, and a hit at 20 px is skipped. It returns null
        /// when nothing qualifies or an exception occurs.
        /// </summary>
        internal Tile GetRaytracedTile(CCPoint from, CCVector2 vector)
        {
            try
            {
                var raytraceFrom = new Microsoft.Xna.Framework.Point((int)(Node.Position.X + from.X), (int)(Node.Position.Y + from.Y));
                var raytraceTo = new Microsoft.Xna.Framework.Point((int)(Node.Position.X + from.X + vector.X * 2), (int)(Node.Position.Y + from.Y + vector.Y * 2));
                var surroundingTiles = MC.Curr.World.GetSurroundingTilesDiagonal(LocationX, LocationY, 2);
                Tile returnTile = null;
                float distance = 99999f;
                foreach (Tile t in surroundingTiles)
                {
                    if (t.Node != null && t.IsDestroyable && (!t.IsBackground || (t.IsBackground && !t.IsNatural)))
                    {
                        var rect = new Microsoft.Xna.Framework.Rectangle((int)t.Node.Position.X - 16, (int)t.Node.Position.Y - 16, 32, 32);
                        if (Geometry.LineIntersectsRect(raytraceFrom, raytraceTo, rect))
                        {
                            var dist = CCPoint.Distance(Node.Position, t.Node.Position);
                            var location = new Location(t.Node.Position);
                            if (dist < distance && dist > 32 && CanReach(new CCPoint(0,0), location))
                            {
                                returnTile = t;
                                distance = dist;
                            }
                        }
                    }
                }

                return returnTile;
            }
            catch (Exception ex)
            {
                MC.Curr.LogException(ex);
            }
            return null;
        }

        /// <summary>
        /// After the base handling, the entity enters the hit state for 0.5 s. With an attacker, it
        /// is knocked 150 away from the attacker horizontally and 150 upward; fall damage passes no
        /// attacker and so gets no push.
        /// </summary>
        internal override void Hit(LivingEntity enemy, GameEntity weapon, bool playHitSound = true)
        {
            base.Hit(enemy, weapon, playHitSound);
            IsHit = true;
            hitAnimationTime = 0.5f;
            // Passing 0 seconds switches the animation without counting down the punch timer.
            AssignAnimation(0);
            if (enemy != null)
            {
                if (enemy.Node.Position.X - Node.Position.X > 0)
                {
                    VelocityX = -150;

                }
                else
                {
                    VelocityX = 150;
                }
                VelocityY = 150;
            }
        }

        protected float punchAnimationTimer;
        /// <summary>
        /// Plays the punch for 0.2 s of the time handed to AssignAnimation and faces toward the dig
        /// point; a point at exactly the same X faces right.
        /// </summary>
        internal void Punch(CCPoint digPoint)
        {
            punchAnimationTimer = 0.2f;
            IsPunching = true;
            if (digPoint.X < Node.PositionX)
            {
                CurrentFacingDir = Direction.Left;
            }
            else
            {
                CurrentFacingDir = Direction.Right;
            }
            AssignAnimation(0);
        }
        protected float idleTime;
        /// <summary>
        /// Priority is swimming (when a swim animation exists), then punching, then walking when
        /// |VelocityX| exceeds 4, then idle. The punch timer runs down only by the seconds passed
        /// here. The idle branch leaves IsLoopingAnimation as it was.
        /// </summary>
        public virtual void AssignAnimation(float seconds)
        {
            if (IsInWater || IsInLava)
            {
                if (swimLeftAnimation != null)
                {
                    IsLoopingAnimation = true;
                    if (CurrentFacingDir == Direction.Left)
                    {
                        CurrentAnimation = swimLeftAnimation;
                    }
                    else
                    {
                        CurrentAnimation = swimRightAnimation;
                    }
                    return;
                }
            }
            if (IsPunching)
            {
                if (CurrentFacingDir == Direction.Left)
                {
                    CurrentAnimation = punchLeftAnimation;
                }
                else
                {
                    CurrentAnimation = punchRightAnimation;
                }
                punchAnimationTimer -= seconds;
                if (punchAnimationTimer < 0)
                {
                    IsPunching = false;
                }
                idleTime = 0;
                return;
            }
            if (VelocityX > 4)
            {
                CurrentAnimation = walkRightAnimation;
                
                IsLoopingAnimation = true;
            }
            else if (VelocityX < -4)
            {
                CurrentAnimation = walkLeftAnimation;
                IsLoopingAnimation = true;
            }
            else if ((idleRightAnimation != null || idleLeftAnimation != null))
            {
                if (CurrentFacingDir == Direction.Right)
                {
                    CurrentAnimation = idleRightAnimation;
                }
                else
                {
                    CurrentAnimation = idleLeftAnimation;
                }
            }
        }

        /// <summary>
        /// Enemies skip this. The held item is hidden while climbing or in water. Once per second,
        /// the item is rebuilt when the inventory's current item has a different type name:
        /// ItemType serves as the full type name both for the comparison with GetType().ToString()
        /// and for creating the instance from the executing assembly.
        /// </summary>
        private void UpdateEquippedItem(float seconds)
        {
            if(this is Enemy)
            {
                return;
            }
            if(IsClimbing || IsInWater || IsFullyInWater)
            {
                equippedNode.Visible = false;
            }
            else
            {
                equippedNode.Visible = true;
            }
            if (timeSinceLastItemUpdate > 1f)
            {
                timeSinceLastItemUpdate = 0f;
                if (Inventory.CurrentItem != null)
                {
                    if ((EquipedItem != null && EquipedItem.GetType().ToString() != Inventory.CurrentItem.ItemType) || EquipedItem == null)
                    {
                        equippedNode.Visible = true;
                        var assemblyName = Assembly.GetExecutingAssembly().GetName().Name;
                        var item = (GameEntity)Activator.CreateInstance(assemblyName, Inventory.CurrentItem.ItemType).Unwrap();
                        // Clearing IsInitialized before Initialize makes the new instance run its
                        // full setup.
                        item.IsInitialized = false;
                        item.Initialize();
                        item.IsAttached = true;
                        // Sprites larger than 32 px on either side are shown at 0.25 scale,
                        // smaller ones at 0.3.
                        if (item.Sprite.ContentSize.Width > 32 || item.Sprite.ContentSize.Height > 32)
                        {
                            equippedNode.Scale = 0.25f;
                        }
                        else
                        {
                            equippedNode.Scale = 0.3f;
                        }
                        equippedNode.RemoveAllChildren(false);
                        equippedNode.AddChild(item.Node, 999999999);
                        EquipedItem = item;
                    }
                }
                else if (Inventory.CurrentItem == null)
                {
                    EquipedItem = null;
                    // Only the player and citizens clear the hand node when nothing is selected;
                    // other entities keep whatever node it already holds.
                    if (this is Player || this is Citizen)
                    {
                        equippedNode.RemoveAllChildren(false);
                    }

                }
            }
            timeSinceLastItemUpdate += seconds;
            UpdateEquippedItemPosition();
        }

        /// <summary>
        /// Places equippedNode at the frame's hand position, measured from the sprite centre. For
        /// example, with frame width 64 and hand X 40, facing right gives 8 and facing left gives
        /// 64 - 40 - 32 = -8. Outside idle animations, the item sprite is mirrored by flipping the
        /// sign of its ScaleX.
        /// </summary>
        private void UpdateEquippedItemPosition()
        {
            if (EquipedItem != null)
            {
                var frame = CurrentAnimation.CurrentFrame;
                if (frame == null)
                {
                    return;
                }

                int frameNum = frame.FrameNumber;
                float posWithinFrameX = frame.HandPositionX;
                float posWithinFrameY = frame.HandPositionY;
                float spriteSizeX = frame.SourceRectangle.Size.Width * 0.5f;
                float spriteSizeY = frame.SourceRectangle.Size.Height * 0.5f;
                float itemSizeX = EquipedItem.Sprite.ContentSize.Width * 0.5f * EquipedItem.Node.ScaleX / Node.ScaleX;
                float itemSizeY = EquipedItem.Sprite.ContentSize.Height * 0.5f * EquipedItem.Node.ScaleY / Node.ScaleY;
                float calculatedPosX = posWithinFrameX - spriteSizeX;
                float calculatedPosY = posWithinFrameY - spriteSizeY;
                EquipedItem.ApplyLight(CurrentLight);
                if (CurrentAnimation != idleLeftAnimation && CurrentAnimation != idleRightAnimation)
                {
                    if (CurrentFacingDir == Direction.Left)
                    {
                        calculatedPosX = (frame.SourceRectangle.Size.Width - posWithinFrameX - spriteSizeX);
                        if (EquipedItem.Sprite.ScaleX > 0)
                        {
                            EquipedItem.Sprite.ScaleX = EquipedItem.Sprite.ScaleX * -1;
                        }
                    }
                    else
                    {
                        if (EquipedItem.Sprite.ScaleX < 0)
                        {
                            EquipedItem.Sprite.ScaleX = EquipedItem.Sprite.ScaleX * -1;
                        }
                    }
                }

                if(EquipedItem.Sprite.ContentSize.Width > 32 || EquipedItem.Sprite.ContentSize.Height > 32)
                {
                    // Large item sprites are moved 10 px further along X.
                    calculatedPosX += 10;
                }

                equippedNode.Position = new CCPoint(calculatedPosX, calculatedPosY);
            }
        }

        /// <summary>
        /// True once more than 375 ms of wall-clock time have passed since LastTimeAction; the
        /// method does not update LastTimeAction itself.
        /// </summary>
        internal bool CanDoAction()
        {
            var timeDiff = DateTime.Now - LastTimeAction;
            if (timeDiff.TotalMilliseconds > 375)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Runs under MC.LockObj. For each inventory item it creates an entity of that item's type;
        /// every one except a CraftingTool is spawned at the entity's tile with the item's count
        /// and a random horizontal offset of up to 16 px. Crafting tools stay in the inventory.
        /// </summary>
        public void DropAllItems()
        {
            lock(MC.LockObj)
            {
                foreach(var item in Inventory.Items)
                {
                    var assemblyName = Assembly.GetExecutingAssembly().GetName().Name;
                    var newEntity = (GameEntity)Activator.CreateInstance(assemblyName, item.ItemType).Unwrap();
                    // An item not yet shown on a strip (an NPC's never is) has no entity of its
                    // own: the new one stands for it when the items are removed below.
                    item.Entity = item.Entity ?? newEntity;
                    if(!(newEntity is CraftingTool))
                    {
                        newEntity.Count = item.Count;
                        MC.Curr.World.AddEntity(newEntity, LocationX, LocationY, false, true);
                        newEntity.Node.PositionX += CCRandom.GetRandomFloat(-16f, 16f);
                    }
                }
                // Removal runs backward so that removing an item does not shift the indices still
                // to be visited.
                for(int i = Inventory.Items.Count - 1; i >= 0; i--)
                {
                    if (!(Inventory.Items[i].Entity is CraftingTool))
                    {
                        Inventory.RemoveItem(Inventory.Items[i].Entity, Inventory.Items[i].Count);
                    }
                }
            }
        }
    }
}
