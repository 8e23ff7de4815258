/*
 * Drives an ordinary colonist through its day. Each PerformActivity tick runs the base update,
 * calls ResolveState when CanDoAction allows, and logs any exception instead of rethrowing it.
 * Destination choice is event-driven. Initialize subscribes Citizen_LookForDestination, which
 * sends the citizen to the nearest attached door at night, and by day to the nearest free job item
 * or else wandering. DestinationSet is the shared flag that blocks a new choice. GoHomeAction and
 * SeekJobs set it, and CancelJob clears it along with the DoingAction and ActionPoint pair that
 * StartJob fills.
 */
using CocosSharp;
using Microsoft.Xna.Framework;
using Minecolony.ContentRuntime.Animations;
using Minecolony.Utils;
using System;



namespace Minecolony.Entities.GameEntities
{
     [Serializable]
    public class Citizen : FriendlyNPC
    {
        float timeSinceIdleAnimationChange;

        public Citizen() : base()
        {
            ApplyFallDamage = false;
            deathSound = "ouch";
            CurrentHoldingItemInHand = new CobbleStone();
            InitialHP = CCRandom.GetRandomInt(5, 7);
            HP = InitialHP;
        }

        /// <summary>
        /// Nothing is loaded or subscribed unless base.Initialize succeeds. Both idle directions
        /// share the single Idle animation, and a name that Find does not match leaves that field
        /// null.
        /// </summary>
        public override bool Initialize()
        {
            if (base.Initialize())
            {
                MaxSpeed = 70;
                LoadAnimations("Content/Animations/citizenanimations.achx");
               
                walkLeftAnimation = animations.Find(item => item.Name == "WalkLeft");
                walkRightAnimation = animations.Find(item => item.Name == "WalkRight");
                idleLeftAnimation = animations.Find(item => item.Name == "Idle");
                idleRightAnimation = animations.Find(item => item.Name == "Idle");
                swimLeftAnimation = animations.Find(item => item.Name == "SwimLeft");
                swimRightAnimation = animations.Find(item => item.Name == "SwimRight");

                // A subclass that calls this Initialize, such as Lumberjack, keeps this handler
                // and adds its own after it. Both then run on each LookForDestination, this one
                // first.
                LookForDestination += Citizen_LookForDestination;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Acts only while no destination is set. Night is an hour above 20 or below 5. By day, the
        /// job search needs no JobItem and an hour strictly between 5 and 20, so at hours 5 and 20
        /// nothing is chosen.
        /// </summary>
        void Citizen_LookForDestination(object sender, EventArgs e)
        {
            if (!DestinationSet)
            {
                if (MC.Curr.World.TimeHour > 20 || (MC.Curr.World.TimeHour >= 0 && MC.Curr.World.TimeHour < 5))
                {
                    //go home
                    DestinationSet = GoHomeAction();
                }
                else
                {
                    if (JobItem == null && MC.Curr.World.TimeHour > 5 && MC.Curr.World.TimeHour < 20)
                    {
                        // A false result covers both "no free job item" and "the nearby item is
                        // not a LumberjackFrame", so in either case WanderAround runs.
                        DestinationSet = SeekJobs();

                        if (!DestinationSet)
                        {
                            WanderAround();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Overrides call this first, so LastTimeAction is stamped before any subclass work runs.
        /// </summary>
        public virtual void ResolveState()
        {
                LastTimeAction = DateTime.Now;
        }

        public override void PerformActivity(float seconds)
        {
            try
            {
                base.PerformActivity(seconds);
                if (CanDoAction())
                {
                    ResolveState();
                }

                timeSinceIdleAnimationChange += seconds;
            }
            catch (Exception ex)
            {
                MC.Curr.LogException(ex);
            }
        }

        /// <summary>
        /// Finds the attached Door nearest to Node.Position, with 99999 as the starting bound. The
        /// target is moved one column left, or failing that one column right, onto a background
        /// tile that is not natural. If neither side qualifies, the target stays on the door's own
        /// column. Returns false when no attached door exists.
        /// </summary>
        private bool GoHomeAction()
        {
            float ShortestDistance = 99999;
            Door door = null;
            foreach (var item in MC.Curr.World.CurrentEntities)
            {
                if (item is Door && item.IsAttached)
                {
                    float dist = CCPoint.Distance(Node.Position, item.Node.Position);
                    if (dist < ShortestDistance)
                    {
                        ShortestDistance = dist;
                        door = (Door)item;
                    }
                }
            }
            if (door!= null)
            {
                
                DestinationSet = true;
                int X = Location.GetLocX(door.Node.PositionX);
                int Y = Location.GetLocY(door.Node.PositionY);

                Tile left = MC.Curr.World.GetTileAt(X - 1, Y);
                if (left != null && left.IsBackground && !left.IsNatural)
                {
                    X--;
                }
                else
                {
                    Tile right = MC.Curr.World.GetTileAt(X + 1, Y);
                    if (right != null && right.IsBackground && !right.IsNatural)
                    {
                        X++;
                    }
                }
                GoToPoint(X, Y);
                return true;
            }
            return false;
        }

        /// <summary>
        /// ChopTree in Lumberjack treats the zeroed ActionPoint as "no job".
        /// </summary>
        internal void CancelJob()
        {
            DestinationSet = false;
            DoingAction = false;
            ActionPoint = CCPoint.Zero;
        }

        /// <summary>
        /// Targets the nearest job item that is not occupied. Within 32 units, a LumberjackFrame
        /// converts this citizen. The cell is saved before RemoveEntity, and a new Lumberjack
        /// occupies the frame and is added at that cell with the frame as its JobItem. Any other
        /// job item that close returns false. A farther item is walked to instead.
        /// </summary>
        private bool SeekJobs()
        {
            float ShortestDistance = 99999;
            GameEntity gameEntity = null;
            foreach (var item in MC.Curr.World.CurrentEntities)
            {
                if (item.IsJobItem && !item.IsOccupied)
                {
                    float dist = CCPoint.Distance(Node.Position, item.Node.Position);
                    if (dist < ShortestDistance)
                    {
                        ShortestDistance = dist;
                        gameEntity = item;
                    }
                }
            }
            if (gameEntity != null)
            {
                if (ShortestDistance < 32)
                {
                    if (gameEntity is LumberjackFrame)
                    {
                        int x = LocationX, y = LocationY;
                        MC.Curr.World.RemoveEntity(this);
                        var lumberjack = new Lumberjack();

                        gameEntity.Occupy(lumberjack);


                        MC.Curr.World.AddEntity(lumberjack, x, y, false, true);
                        lumberjack.JobItem = gameEntity;
                        return true;
                    }
                }
                else
                {
                    DestinationSet = true;
                    int X = Location.GetLocX(gameEntity.Node.PositionX);
                    int Y = Location.GetLocY(gameEntity.Node.PositionY);

                    // Example: if (X, Y) is solid foreground, the goal becomes (X, Y+1). If it is
                    // background or Void and (X, Y-1) is solid foreground, the goal returns to (X,
                    // Y). Otherwise the goal stays at (X, Y-1).
                    Tile tile = MC.Curr.World.GetTileAt(X, Y);
                    if (tile != null)
                    {
                        if (!tile.IsBackground && tile.IsSolid)
                        {
                            Y += 1;
                        }
                        else if(tile.IsBackground || tile.TileType == Blocks.Void)
                        {
                            Y -= 1; //check if floor
                            tile = MC.Curr.World.GetTileAt(X, Y);
                            if (tile != null)
                            {
                                if (!tile.IsBackground && tile.IsSolid)
                                {
                                    Y += 1;
                                }
                            }
                        }
                    }
                    GoToPoint(X, Y);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Sets the pair that CancelJob clears.
        /// </summary>
        internal void StartJob(CCPoint position)
        {
            DoingAction = true;
            ActionPoint = position;
        }

        public override void AssignAnimation(float seconds)
        {
            base.AssignAnimation(seconds);
        }

    }
}
