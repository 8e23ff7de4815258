/*
 * Moves a wandering creature along tile paths. Each frame, PerformActivity picks an animation and
 * steers toward the next path node; when no usable path remains, it may go idle or choose a random
 * surface spot near the player and run FindPath on the thread pool. FindPath converts world tiles
 * into the local frame of a pathfinding map, clamps them and publishes CurrentPath and
 * CurrentPathNode, which the update loop then reads. Initialize must succeed before updates, since
 * it loads the animations and sets up Node. Dig and CanDig handle punching at a point.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using CocosSharp;
using Minecolony.ContentRuntime.Animations;
using Minecolony.Entities.GameEntities;
using Minecolony.Utils;
using Minecolony.Utils.Pathfinder;

namespace Minecolony.Entities
{
    [Serializable]
	public class Animal : LivingEntity
	{
        protected Animation punchLeftAnimation;
        protected Animation punchRightAnimation;
        protected float timeSinceLastAttack = 100f;

        [NonSerialized]
        public List<Point> CurrentPath;
        /// <summary>
        /// Starts at 100 so the first update with no path is already past the two-second wait and
        /// picks a destination at once.
        /// </summary>
        private float timeSinceLastPathfinding = 100f;
        public int CurrentPathNode = 0;
        public bool IsIdle = false;
        public Inventory Inventory { get; set; }

	    public bool IsDigging { get; set; }

	    /// <summary>
	    /// Seconds spent idle; idling ends once this passes 10.
	    /// </summary>
	    private float timeSinceIdle;
	    /// <summary>
	    /// Seconds since the last node was reached; reset to zero on each arrival.
	    /// </summary>
	    private float timeTravelling;
	    /// <summary>
	    /// Counts step-backs to an earlier node; more than 20 abandons the path.
	    /// </summary>
	    private int failsTravelCount = 0;

	    public Location Destination { get; set; }

	    public GameEntity CurrentHoldingItemInHand { get; set; }

#region Constructors
	    public Animal(){
            
            // Every new animal starts out holding a CobbleStone.
            this.CurrentHoldingItemInHand = new CobbleStone();

        }
#endregion

#region Initialize
		/// <summary>
		/// Returns false and skips all animation and node setup when the base initialization fails.
		/// </summary>
		public override bool Initialize()
		{
			if (base.Initialize())
			{
			    this.Destination = null;
                LoadAnimations("Content/Animations/playeranimations.achx");
			    this.walkLeftAnimation = animations.Find(item => item.Name == "WalkLeft");
			    this.walkRightAnimation = animations.Find(item => item.Name == "WalkRight");
			    this.punchLeftAnimation = animations.Find(item => item.Name == "PunchLeft");
			    this.punchRightAnimation = animations.Find(item => item.Name == "PunchRight");
                this.Node.ZOrder = 100;
			    this.Node.Scale = 3.7f;
				return true;
			}
			return false;
		}

#endregion

#region Activity

        public override void PerformActivity(float seconds)
        {
            try
            {
                base.PerformActivity(seconds);
                AssignAnimation(seconds);

                // Follow the path only while the node index is inside the list; an index past the
                // end falls through to the branch that picks a new destination. Both are read once,
                // as a search on the pool may swap in a new path meanwhile.
                var path = this.CurrentPath;
                var pathNode = this.CurrentPathNode;
                if (this.Destination != null && path != null && path.Count > 0 && pathNode >= 0 && pathNode < path.Count)
                {
                    this.IsIdle = false;
                    var currentNode = path[pathNode];

                    if(MC.Curr.ShowDebugPathfinding){
                        var cnk = MC.Curr.World.GetChunkAt(this.Location.X);
                        cnk.ClearDebugDraw();
                        for(int i = pathNode; i < path.Count; i++){
                            cnk.DrawDebugTile(path[i]);
                        }
                    }
                    // Jumps only when the next node is a higher row than the current one and the
                    // animal is on the ground.
                    if(currentNode.Y > this.LocationY && this.IsOnGround){
                        this.PerformJump();
                    }
                    // Tiles are 32 pixels wide and the target is the tile's horizontal centre:
                    // node (3,5) gives (112,160).
                    this.DesiredLocation.X = currentNode.X*32f + 16;
                    this.DesiredLocation.Y = currentNode.Y*32f;

                    var nodePos = new CCPoint(currentNode.X*32f + 16, currentNode.Y*32);
                    var realDistance = CCPoint.Distance(this.Node.Position, nodePos);


                    // Within 48 pixels, one and a half tiles, the node counts as reached and the
                    // next one becomes the target.
                    if (realDistance <= 48)
                    {
                        this.timeTravelling = 0;
                        this.CurrentPathNode += 1;
                    }
                    // If the node is more than three tiles away, or over two seconds pass without
                    // reaching it, the animal falls back one node. Arriving resets the timer, so a
                    // node reached this frame never also triggers a fall-back.
                    if(realDistance > 32*3 || this.timeTravelling > 2){
                        this.CurrentPathNode -= 1;
                        this.failsTravelCount += 1;
                    }
                    // Drops the destination and path, and zeroes the pathfinding timer so another
                    // destination is chosen only after two more seconds.
                    if(this.CurrentPathNode < 0 || this.timeTravelling > 3 || this.failsTravelCount > 20){
                        this.failsTravelCount = 0;
                        this.Destination = null;
                        this.CurrentPath = null;
                        this.timeSinceLastPathfinding = 0;
                        this.CurrentPathNode = 0;
                    }
                    this.timeTravelling += seconds;
                } else if ((this.CurrentPath == null && this.timeSinceLastPathfinding > 2)||(this.CurrentPath != null && this.CurrentPath.Count == 0 && this.timeSinceLastPathfinding > 5) || (this.CurrentPath != null && this.CurrentPath.Count > 0 && this.CurrentPathNode >= (this.CurrentPath.Count-1)))
                {
                    // Each time this branch runs while the animal is not idle, there is a 25
                    // percent chance it goes idle instead of choosing a destination.
                    if (!this.IsIdle && CCRandom.GetRandomInt(0, 100) < 25)
                    {
                        this.timeSinceIdle = 0;
                        this.IsIdle = true;
                    }
                    if (!this.IsIdle)
                    {
                        this.timeSinceLastPathfinding = 0;
                        // Picks an x within 64 tiles of the player, one tile above the ground.
                        // FindPath ignores destinations 31 or more tiles from the animal, so such
                        // a pick leaves no path, and another is tried two seconds later.
                        var randx = MC.Curr.World.Player.Location.X + CCRandom.GetRandomInt(-64, 64);
                        var chnk = MC.Curr.World.GetChunkAt(randx);
                        if (chnk != null)
                        {
                            var y = chnk.GetHeightAt(chnk.GetLocalX(randx)) + 1;
                            this.Destination = new Location(randx, y);
                            // The search runs on a pool thread and the update does not wait for
                            // it; the path shows up in a later frame.
                            ThreadPool.QueueUserWorkItem((object o) => this.FindPath());
                        }
                    }
                }
                if (this.IsIdle)
                {
                    this.timeSinceIdle += seconds;
                }
                if (this.timeSinceIdle > 10)
                {
                    this.timeSinceIdle = 0;
                    this.IsIdle = false;
                }

                this.timeSinceLastPathfinding += seconds;
            }
            catch (Exception ex)
            {
                // Errors are reported through ShowException and not rethrown, so the game loop
                // keeps running.
                MC.Curr.ShowException(ex);
            }
        }

        /// <summary>
        /// Clamps a map point to columns 0..mapWidth-1 and rows 0..63: with width 96, X=100 becomes
        /// 95 and Y=-2 becomes 0.
        /// </summary>
        private void FixLocation(ref Point location, int mapWidth)
        {
            if (location.X >= mapWidth)
            {
                location.X = mapWidth - 1;
            }
            else if (location.X < 0)
            {
                location.X = 0;
            }
            if (location.Y > 63)
            {
                location.Y = 63;
            }
            else if (location.Y < 0)
            {
                location.Y = 0;
            }
        }

        private void FindPath()
        {
            try
            {
                // Read once: the update loop may clear the destination while this search runs.
                var destination = this.Destination;
                //if there is not enough map, don't start pathfinding
                if(destination == null || Math.Abs(destination.X - this.Location.X) >= 31){
                    return;
                }
                // The map is fetched around the animal's own column, so both endpoints are read in
                // its local frame.
                var pathmap = MC.Curr.World.GetPathfindingmap(this.Location.X);
                if (pathmap != null)
                {
                    // World x becomes map-local by subtracting the map's start: a start of 40 and
                    // a location of 55 give column 15.
                    int mapx = pathmap.MapStartWorldX;
                    Point pos = new Point(this.Location.X - mapx, this.Location.Y);
                    Point dest = new Point(destination.X - mapx, destination.Y);

                    // Endpoints are clamped to a 96-column width, so a destination off the map is
                    // moved onto its nearest edge column.
                    int genWidth = 96;

                    this.FixLocation(ref pos, genWidth);
                    this.FixLocation(ref dest, genWidth);

                    var pf = new PathFinder(new SearchParameters(pos, dest, pathmap.Map, mapx));

                    var path = pf.FindPath();
                    // A fresh path clears earlier step-back failures.
                    this.failsTravelCount = 0;
                    // Starts at index 1, taken to be the tile the animal already occupies; set
                    // before the path is swapped in.
                    this.CurrentPathNode = 1;
                    this.CurrentPath = path;
                }
            }
            catch (Exception ex)
            {
                MC.Curr.ShowException(ex);
            }
        }

        /// <summary>
        /// Walk animations take priority when horizontal speed passes 4 either way; when idle, the
        /// idle animation follows the facing direction. Otherwise the current animation, such as a
        /// punch set by Dig, is left unchanged.
        /// </summary>
        public override void AssignAnimation(float seconds)
        {
            if (VelocityX > 4)
            {
                CurrentAnimation = walkRightAnimation;
                IsLoopingAnimation = true;
                return;
            }

            if (VelocityX < -4)
            {
                CurrentAnimation = walkLeftAnimation;
                IsLoopingAnimation = true;
                return;
            }
            if (this.IsIdle)
            {
                if (CurrentFacingDir == Direction.Right)
                {
                    CurrentAnimation = idleRightAnimation;
                }
                else
                {
                    CurrentAnimation = idleLeftAnimation;
                }
                return;
            }
        }

        #endregion
        /// <summary>
        /// Picks the punch side by comparing the dig point's x with the node's x; points exactly
        /// level use the right punch.
        /// </summary>
        internal void Dig(CCPoint digPoint)
        {
            this.IsDigging = true;
            if (digPoint.X < Node.PositionX)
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

        /// <summary>
        /// Converts the point to a Location and allows digging only when it is less than 1.5 away
        /// in Location units.
        /// </summary>
        internal bool CanDig(CCPoint digPoint)
        {
            Location loc = new Location(digPoint);
            var distance = this.Location.GetDistance(loc);
            return distance < 1.5f;
        }
    }
}
