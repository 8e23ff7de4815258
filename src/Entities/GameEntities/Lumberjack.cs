/*
 * Runs a citizen holding the lumberjack job through a cycle kept in State. FindAxe equips or
 * fetches a StoneAxe, FindTree picks the nearest trunk tile, and ChopTree digs it until the dig
 * stops, then returns to FindAxe. PerformActivity accumulates changeStateTimer, which lets
 * Lumberjack_LookForDestination decide at most once per second of elapsed time, going home at
 * night and otherwise calling ResolveState. ResolveState also runs through Citizen.PerformActivity
 * whenever CanDoAction allows, and it does nothing while DestinationSet is true.
 */
using CocosSharp;
using Microsoft.Xna.Framework;
using Minecolony.ContentRuntime.Animations;
using Minecolony.Entities.GameEntities.Tools;
using Minecolony.Utils;
using System;



namespace Minecolony.Entities.GameEntities
{
    [Serializable]
    public class Lumberjack : Citizen
    {
        float timeSinceIdleAnimationChange;
        [NonSerialized]
        LumberjackState State;
        /// <summary>
        /// Seconds since the handler last acted; reset to 0 each time it does.
        /// </summary>
        float changeStateTimer;
        public Lumberjack() : base()
        {
            State = LumberjackState.FindAxe;
            ApplyFallDamage = false;
            deathSound = "ouch";
            CurrentHoldingItemInHand = new CobbleStone();
            InitialHP = CCRandom.GetRandomInt(5, 7);
            HP = InitialHP;
        }

        /// <summary>
        /// base.Initialize has already subscribed Citizen_LookForDestination, so that handler runs
        /// before this one and may set DestinationSet first.
        /// </summary>
        public override bool Initialize()
        {
            if (base.Initialize())
            {
                MaxSpeed = 70;
                LoadAnimations("Content/Animations/lumberjackanimations.achx");
                walkLeftAnimation = animations.Find(item => item.Name == "WalkLeft");
                walkRightAnimation = animations.Find(item => item.Name == "WalkRight");
                idleLeftAnimation = animations.Find(item => item.Name == "Idle");
                idleRightAnimation = animations.Find(item => item.Name == "Idle");
                punchLeftAnimation = animations.Find(item => item.Name == "PunchLeft");
                punchRightAnimation = animations.Find(item => item.Name == "PunchRight");
                swimLeftAnimation = animations.Find(item => item.Name == "SwimLeft");
                swimRightAnimation = animations.Find(item => item.Name == "SwimRight");

                LookForDestination += Lumberjack_LookForDestination;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Example: if PerformActivity adds 0.4 s per tick, the timer passes 1 only at 1.2 s, so
        /// only a handler call after that point acts. Hours 5 and 20 count as day here and reach
        /// ResolveState.
        /// </summary>
        void Lumberjack_LookForDestination(object sender, EventArgs e)
        {
            if (changeStateTimer > 1 && !DestinationSet)
            {
                changeStateTimer = 0;
                if (MC.Curr.World.TimeHour > 20 || (MC.Curr.World.TimeHour >= 0 && MC.Curr.World.TimeHour < 5))
                {
                    DestinationSet = GoHomeAction();
                }
                else
                {
                    ResolveState();
                }
            }
        }

        /// <summary>
        /// Runs at most one step for the current State per call.
        /// </summary>
        public override void ResolveState()
        {
            base.ResolveState();
            if (DestinationSet)
                return;
            if (State == LumberjackState.FindAxe)
            {
                FindAxe();
            }
            else if (State == LumberjackState.FindTree)
            {
                FindTree();
            }
            else if (State == LumberjackState.ChopTree)
            {
                ChopTree();
            }
        }

        /// <summary>
        /// Digs at ActionPoint with the selected item every step; a zero point or a dig that hits
        /// no tile it can break counts as a felled or lost tree.
        /// </summary>
        private void ChopTree()
        {

            var result = MC.Curr.World.DoAction(this, ActionTypes.Dig, ActionPoint, Inventory.CurrentItem);
            Punch(ActionPoint);
            // CancelJob zeroes ActionPoint, so FindTree must call StartJob again before the next
            // chop.
            if (ActionPoint == CCPoint.Zero || result.AffectedTile == null || result.StopAction)
            {
                State = LumberjackState.FindAxe;
                CancelJob();
            }

        }

        /// <summary>
        /// An axe already in the inventory moves straight to FindTree. Otherwise the nearest
        /// StoneAxe entity is chosen. Within 64 units it is removed from the world, added to the
        /// inventory and equipped. Farther away, the lumberjack walks to one row above it and State
        /// stays FindAxe. With no StoneAxe anywhere, IsIdle is set.
        /// </summary>
        private void FindAxe()
        {
            var res = EquipAxe();
            if (res)
            {
                State = LumberjackState.FindTree;
                return;
            }
            float ShortestDistance = 99999;
            GameEntity result = null;
            foreach (var item in MC.Curr.World.CurrentEntities)
            {
                if (item is StoneAxe)
                {
                    float dist = CCPoint.Distance(Node.Position, item.Node.Position);
                    if (dist < ShortestDistance)
                    {
                        ShortestDistance = dist;
                        result = item;
                    }
                }
            }
            if (result != null)
            {
                if (ShortestDistance < 64)
                {
                    if (result is StoneAxe)
                    {
                        MC.Curr.World.RemoveEntity(result);
                        Inventory.AddItem(result, 1);
                        EquipAxe();
                        State = LumberjackState.FindTree;
                        return;
                    }
                }
                else
                {
                    DestinationSet = true;
                    timeSinceLastPathfinding = 6;
                    int X = Location.GetLocX(result.Node.PositionX);
                    int Y = Location.GetLocY(result.Node.PositionY);
                    GoToPoint(X, Y + 1);
                    return;
                }
            }
            else
            {
                IsIdle = true;
                return;
            }
        }

        /// <summary>
        /// Scans columns LocationX-32 to LocationX+31 and rows 35 to GConst.ChunkHeight-1 for the
        /// nearest Trunk tile. Example: at LocationX 100 it scans columns 68 to 131. A trunk within
        /// 80 units starts the job at the tile's position. A farther one sends the lumberjack to
        /// its column with a Y of -1. If none is found, State stays FindTree.
        /// </summary>
        private void FindTree()
        {
            float ShortestDistance = 99999;
            Tile result = null;
            int Range = 32;
            for (int i = LocationX - Range; i < LocationX + Range; i++)
            {
                for (int j = 35; j < GConst.ChunkHeight; j++)
                {
                    var tile = MC.Curr.World.GetTileAt(i, j);
                    if (tile != null)
                    {
                        float dist = CCPoint.Distance(Node.Position, tile.Position);
                        if (tile.TileType == Blocks.Trunk && dist < ShortestDistance)
                        {
                            ShortestDistance = dist;
                            result = tile;
                        }
                    }
                }
            }
            if (result != null)
            {
                if (ShortestDistance < 80)
                {
                    State = LumberjackState.ChopTree;
                    StartJob(result.Position);
                    return;
                }
                else
                {
                    DestinationSet = true;
                    timeSinceLastPathfinding = 6;
                    int X = Location.GetLocX(result.Position.X);
                    GoToPoint(X, -1);
                }
            }
        }

        /// <summary>
        /// Compares each ItemType with the full type name from typeof(StoneAxe).ToString() and
        /// selects the first match. The loop runs under MC.LockObj, so it never overlaps other code
        /// holding that lock, and returning from inside the lock releases it.
        /// </summary>
        private bool EquipAxe()
        {
            lock (MC.LockObj)
            {
                foreach (var item in Inventory.Items)
                {
                    if (item.ItemType == typeof(StoneAxe).ToString())
                    {
                        Inventory.SelectItem(item, true);
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// The timer advances even if the base update then throws; exceptions are logged, not
        /// rethrown.
        /// </summary>
        public override void PerformActivity(float seconds)
        {
            try
            {
                changeStateTimer += seconds;
                base.PerformActivity(seconds);

                timeSinceIdleAnimationChange += seconds;
            }
            catch (Exception ex)
            {
                MC.Curr.LogException(ex);
            }
        }

        /// <summary>
        /// Performs the same nearest-attached-door search and side-step as Citizen's GoHomeAction,
        /// which is private there and so cannot be called from here.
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
            if (door != null)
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

        public override void AssignAnimation(float seconds)
        {
            base.AssignAnimation(seconds);
        }

    }
}
