/*
 * A placeable stove burns its own Energy and turns ingredients that have a transform target into a
 * product. Initialize sets up two empty ingredient slots, two lights and two animations, then
 * schedules Activity on the node so UpdateStoveState runs every scheduled tick. While Energy is
 * positive, each update spends 0.01 energy, shows the fire and adds 0.01 energy to each ingredient
 * with a transform type. An ingredient that passes its TransformEnergyLevel gives one unit of
 * product and loses one unit of count. At zero energy the fuel item is dropped and the stove goes
 * dark and silent. A player using the stove opens the stove menu.
 */
using CocosSharp;
using Microsoft.Xna.Framework;
using Minecolony.ContentRuntime.Animations;
using Minecolony.Utils;
using System;
using System.Collections.Generic;

namespace Minecolony.Entities.GameEntities
{
    [Serializable]
    public class Stove : PhysicsEntity
    {

        public float MaxEnergy;
        public InventoryItem FuelItem;
        /// <summary>
        /// Slots are set to null in place when a stack runs out, so the list keeps its length and
        /// can contain nulls.
        /// </summary>
        public List<InventoryItem> Ingridients;
        public InventoryItem Product;
        private Animation StoveAnimation;
        private Animation StoveWithFireAnimation;
        Light lightEmmitingWithFire;
        Light lightEmmitingWithoutFire;
        float activityTimer = 0;

        public Stove()
            : base()
        {
            this.InitialHP = 1;
            this.HP = InitialHP;
        }

        public override bool Initialize()
        {
            if (base.Initialize())
            {
                // The two empty slots are only created when no list exists yet, so a list that is
                // already set keeps its contents.
                if(Ingridients==null)
                {
                    Ingridients = new List<InventoryItem>();
                    Ingridients.Add(new InventoryItem());
                    Ingridients.Add(new InventoryItem());
                }
                IdleSoundProbability = 100;
                IdleSoundFrequency = 5;
                IdleSoundTimer = IdleSoundFrequency;
                this.IsAttachable = true;
                this.lightEmmitingWithFire = new Light(new CocosSharp.CCColor3B(255, 190, 0), 255);
                // The default-constructed Light is what the stove emits while no fire is shown.
                this.lightEmmitingWithoutFire = new Light();
                this.Caption = "Stove";
                LoadAnimations("Content/Animations/entitiesanimations.achx");

                StoveAnimation = animations.Find(item => item.Name == "Stove");
                StoveWithFireAnimation = animations.Find(item => item.Name == "StoveWithFire");
                CurrentAnimation = StoveAnimation;
                // This runs once here, so the animation and light match the current Energy before
                // the first scheduled tick.
                UpdateStoveState();

                this.Node.ZOrder = 99999999;


                this.Node.Schedule(Activity);

                this.Node.Scale = 1.1f;

                return true;
            }
            return false;
        }

        private void Activity(float seconds)
        {
            try
            {
                // UpdateStoveState runs on every tick, whatever value this timer has.
                if (activityTimer > 1)
                {
                    activityTimer = 0;
                }
                activityTimer += seconds;
                UpdateStoveState();
                
            }
            catch (Exception exc)
            {
                // Any exception raised during a tick goes to ShowException instead of leaving this
                // callback.
                MC.Curr.ShowException(exc);
            }
        }

        private void UpdateStoveState()
        {
            if (Energy > 0)
            {
                // One "fire" entry is added on every burning tick. The list grows until it is
                // cleared when energy runs out.
                this.IdleSound.Add("fire");
                // The spend rate is per tick, not per second, so 5 energy lasts about 500 ticks.
                Energy -= 0.01f;
                CurrentAnimation = StoveWithFireAnimation;

                for (int i = this.Ingridients.Count - 1; i >= 0; i--)
                {
                    InventoryItem currentIngridient = this.Ingridients[i];
                    if (currentIngridient != null && currentIngridient.Entity != null)
                    {
                        if (!string.IsNullOrEmpty(currentIngridient.Entity.TransformedEntityType))
                        {
                            // An ingredient must rise strictly above its level. For a Trunk with
                            // level 15 that takes about 1500 burning ticks at 0.01 per tick.
                            currentIngridient.Entity.Energy += 0.01f;
                            if (currentIngridient.Entity.Energy > currentIngridient.Entity.TransformEnergyLevel)
                            {
                                // Energy is reset before the product check, so an ingredient
                                // turned away below starts a whole new cycle without losing count.
                                currentIngridient.Entity.Energy = 0;
                                if (Product == null || Product.Entity == null)
                                {
                                    Product = new InventoryItem();
                                    // The product is built by reflection from the transform type
                                    // name. Its ItemType is then the same full name that the
                                    // branch below compares against.
                                    GameEntity ent = (GameEntity)Activator.CreateInstance(System.Reflection.Assembly.GetExecutingAssembly().GetName().Name, currentIngridient.Entity.TransformedEntityType).Unwrap();
                                    Product.Count = 1;
                                    Product.ItemType = ent.GetType().ToString();
                                    Product.Entity = ent;
                                }
                                else
                                {
                                    // A product different from the one already held is not added,
                                    // and the ingredient waits until the product is taken.
                                    if (currentIngridient.Entity.TransformedEntityType == Product.ItemType)
                                    {
                                        Product.Count += 1;
                                    }
                                    else
                                    {
                                        continue;
                                    }
                                }
                                // A stack of 3 trunks, for example, yields three CoalIngot units
                                // over three cycles, and then its slot becomes null.
                                currentIngridient.Count--;
                                if (currentIngridient.Count == 0)
                                {
                                    this.Ingridients[i] = null;
                                }


                            }
                        }
                    }

                }
            }
            else
            {
                IdleSound.Clear();
                FuelItem = null;
                CurrentAnimation = StoveAnimation;
            }

            // The light follows the chosen animation, so it is lit exactly when the fire animation
            // shows.
            if (CurrentAnimation == StoveWithFireAnimation)
            {
                LightEmitting = lightEmmitingWithFire;
            }
            else
            {
                LightEmitting = lightEmmitingWithoutFire;
            }
        }

        /// <summary>
        /// The placement rules match the chest's: the tile must be empty, background or Void, and
        /// have a solid tile below. The stove always faces Center.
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


        internal void Use(GameEntity entity)
        {
            // Only a Player opens anything here; any other user is ignored. The inventory is shown
            // first, then the stove menu.
            if(entity is Player)
            {
                MC.Curr.World.Inventory.ShowInventory();
                MC.Curr.World.Inventory.ShowStoveMenu(this);
            }
        }
    }
}
