/*
 * A placeable chest keeps a list of items and switches between a closed and an opened state, each
 * with its own animation and sound. It can only be placed on an empty background or Void tile that
 * has a solid tile below it. Initialize creates the item list and looks up the three animations.
 * AddGoldenCoins can then add a coin stack, which makes IsGoldenChest true and selects the golden
 * opened animation. Toggle, reached through Use, changes state at most once per second. Closing a
 * golden chest first drops that coin stack as separate GoldenCoins entities one tile above the
 * chest.
 */
using CocosSharp;
using Minecolony.ContentRuntime.Animations;
using Minecolony.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Minecolony.Entities.GameEntities
{
    [Serializable]
    public class Chest : PhysicsEntity
    {
        /// <summary>
        /// This starts at construction time, so a Toggle within the first second after the chest is
        /// created is ignored.
        /// </summary>
        private DateTime lastTimeToggled = DateTime.Now;
        /// <summary>
        /// Toggle acts only when this is Closed or Opened; any other value leaves the chest
        /// unchanged.
        /// </summary>
        public ChestStates State;
        public List<InventoryItem> Items;
        private Animation ChestClosedAnimation;
        private Animation ChestOpenedAnimation;
        private Animation GoldenChestOpenedAnimation;
        /// <summary>
        /// The property matches each item's ItemType against the full type name of GoldenCoins. It
        /// returns false when Items is null or empty, and true as soon as one stack matches.
        /// </summary>
        public bool IsGoldenChest
        {
            get
            {
                if (Items == null)
                {
                    return false;
                }
                foreach (var item in Items)
                {
                    if (item.ItemType == typeof(GoldenCoins).ToString())
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public Chest()
            : base()
        {
            this.InitialHP = 1;
            // The chest starts with a single hit point.
            this.HP = InitialHP;
        }

        /// <summary>
        /// Adds one stack of 1 to 5 golden coins (CCRandom includes both ends of its range).
        /// Does nothing before Initialize has created Items.
        /// </summary>
        public void AddGoldenCoins()
        {
            if (Items != null)
            {
                InventoryItem item = new InventoryItem();
                // The coin entity is created by reflection from this assembly using GoldenCoins'
                // full type name. ItemType then comes out as the same string that IsGoldenChest
                // compares against.
                GameEntity ent = (GameEntity)Activator.CreateInstance(System.Reflection.Assembly.GetExecutingAssembly().GetName().Name, typeof(GoldenCoins).ToString()).Unwrap();
                item.Count = CCRandom.GetRandomInt(1, 5);
                item.ItemType = ent.GetType().ToString();
                item.Entity = ent;
                Items.Add(item);
            }
        }

        public override bool Initialize()
        {
            if (base.Initialize())
            {
                // An Items list that is already set before Initialize runs is kept, so its earlier
                // contents survive.
                if (this.Items == null)
                {
                    this.Items = new List<InventoryItem>();
                }
                this.IsAttachable = true;
                this.Caption = "Chest";
                LoadAnimations("Content/Animations/entitiesanimations.achx");

                // List.Find returns null for any animation name that is not present in the loaded
                // file.
                ChestClosedAnimation = animations.Find(item => item.Name == "ChestClosed");
                ChestOpenedAnimation = animations.Find(item => item.Name == "ChestOpened");
                GoldenChestOpenedAnimation = animations.Find(item => item.Name == "GoldenChestOpened");
                CurrentAnimation = ChestClosedAnimation;
                this.Node.ZOrder = 99999999;
                this.Node.Scale = 1.1f;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Attaching succeeds only for an empty tile that is background or Void and has a solid
        /// tile directly below it (worldY - 1). The direction argument is ignored and the chest
        /// always faces Center.
        /// </summary>
        internal override bool Attach(Tile tile, Direction direction, bool playSound = true)
        {
            if (tile != null)
            {
                if (tile.Entities.Count == 0)
                {
                    Tile tileBelow = MC.Curr.World.GetTileAt(tile.worldX, tile.worldY - 1);
                    if (tileBelow != null)
                    {
                        if (tileBelow.IsSolid)
                        {
                            if (tile.IsBackground || tile.TileType == Blocks.Void)
                            {
                                this.Direction = Direction.Center;
                                return base.Attach(tile, playSound);
                            }
                        }
                    }
                }
            }
            return false;
        }

        public void Open()
        {
            if (MC.Curr.World != null)
            {
                if (IsGoldenChest)
                {
                    CurrentAnimation = GoldenChestOpenedAnimation;
                }
                else
                {
                    CurrentAnimation = ChestOpenedAnimation;
                }
                MC.Curr.PlaySound("door-open");
                singleAnimationPerformed = false;
                State = ChestStates.Opened;
            }
        }
        public void Close()
        {
            if (MC.Curr.World != null)
            {
                CurrentAnimation = ChestClosedAnimation;
                MC.Curr.PlaySound("door-close");
                singleAnimationPerformed = false;
                State = ChestStates.Closed;
            }
        }


        internal void Toggle()
        {
            // The debounce needs strictly more than one second since the last accepted toggle. For
            // example, calls 0.5 s and 1.0 s after a toggle are dropped, while a call at 1.2 s is
            // accepted. Only accepted calls move the timestamp.
            TimeSpan span = DateTime.Now - this.lastTimeToggled;
            if (span.TotalSeconds > 1)
            {
                lastTimeToggled = DateTime.Now;
                if (State == ChestStates.Closed)
                {
                    Open();
                }
                else if (State == ChestStates.Opened)
                {
                    if (this.IsGoldenChest)
                    {
                        // FirstOrDefault finds an item here because IsGoldenChest just matched the
                        // same string. Only this first golden stack is dropped, so any further
                        // golden stacks stay and the chest remains golden.
                        InventoryItem item = this.Items.FirstOrDefault(i => i.ItemType == typeof(GoldenCoins).ToString());
                        for (int i = 0; i < item.Count; i++)
                        {
                            // One entity is spawned per unit of Count, one tile above the chest,
                            // so a stack of 3 becomes three GoldenCoins entities.
                            MC.Curr.World.AddEntity(new GoldenCoins(), LocationX, LocationY + 1, false);
                        }
                        this.Items.Remove(item);
                    }
                    Close();
                }
            }
        }

        /// <summary>
        /// The entity argument is not used, so every user goes through the same debounced Toggle.
        /// </summary>
        internal void Use(GameEntity entity)
        {
            Toggle();
        }
    }
}
