/*
 * Panel for a stove with two ingredient slots, one fuel slot and one result slot inside
 * craftingNode, plus a Back button. A touch moves the inventory's current item into the touched
 * slot and updates the Stove's Ingridients, FuelItem, Energy, MaxEnergy and Product. Activity runs
 * every frame and reads the Stove back, showing burn progress, remaining fuel and the product.
 * Stove must be set before slots are touched, since the handler dereferences it. UpdateStove
 * copies an existing stove's state into the slots, and Clean empties them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CocosSharp;
using Microsoft.Xna.Framework.Input;
using Minecolony.Entities.GameEntities;
using Minecolony.Entities.UI;
using Minecolony.Utils;

namespace Minecolony.Entities.UI
{
    [Serializable]
    public class StoveUI
    {
        #region Fields

        /// <summary>
        /// craftingNode holds the slots and labels and is shifted 100 to the right inside node.
        /// </summary>
        [NonSerialized]
        CCNode node, craftingNode;
        /// <summary>
        /// allSlots is ordered two ingredient slots, then fuel, then result; the touch handler's
        /// index tests (0–1, 2, 3) depend on this order.
        /// </summary>
        [NonSerialized]
        List<CraftingSlot> ingridientSlots, fuelSlots, resultSlots, allSlots;
        /// <summary>
        /// Panel background, drawn once in the constructor.
        /// </summary>
        [NonSerialized]
        CCDrawNode drawNode = new CCDrawNode();
        /// <summary>
        /// Items are taken from this inventory and products are returned to it.
        /// </summary>
        [NonSerialized]
        public Inventory Inventory;
        [NonSerialized]
        CCEventListenerTouchAllAtOnce touchListener;

        #endregion


        #region Properties

        public CCNode Node
        {
            get
            {
                if (node == null)
                    node = new CCNode();

                return node;
            }
        }

        /// <summary>
        /// Stays null until other code assigns it; Activity does nothing while it is null.
        /// </summary>
        public Stove Stove
        {
            get;
            internal set;
        }

        #endregion

        public StoveUI(Inventory inventory)
        {
            Inventory = inventory;

            Node.PositionX = 50;
            Node.PositionY = 50;

            // Covers (-50,-10) to (475,190) in node space, with a translucent dark fill and a
            // white border.
            drawNode.DrawRect(new CCRect(-50, -10, 525, 200), new CCColor4B(40, 40, 40, 160), 1, new CCColor4B(255, 255, 255, 255));
            Node.AddChild(drawNode);

            craftingNode = new CCNode();
            Node.AddChild(craftingNode);

            // Draw the slots
            ingridientSlots = new List<CraftingSlot>();
            fuelSlots = new List<CraftingSlot>();
            resultSlots = new List<CraftingSlot>();

            // The first ingredient slot goes at X -30 and the second at 80; after the loop X is
            // 190, where the result slot goes.
            int X = -30;
            int Y = 80;

            for (int i = 0; i < 2; i++)
            {
                var slot = new CraftingSlot();
                slot.X = X;
                slot.Y = Y;
                slot.Draw(2);
                craftingNode.AddChild(slot.Node);
                ingridientSlots.Add(slot);

                // Only the first pass adds a "+", placing it at X+86 = 56, between the two
                // ingredient slots.
                if (i < 1)
                {
                    var lbl = MC.Curr.GetLabel("+", 50);
                    lbl.IsAntialiased = true;
                    lbl.PositionX = X + 64 + 22;
                    lbl.PositionY = Y + 32;

                    craftingNode.AddChild(lbl, 101);
                }

                X += 110;
            }

            // The fuel slot sits at (25,6), below the ingredient row.
            var fuelSlot = new CraftingSlot();
            fuelSlot.X = 25;
            fuelSlot.Y = Y - 74;
            fuelSlot.Draw(2);
            craftingNode.AddChild(fuelSlot.Node);
            fuelSlots.Add(fuelSlot);

            var resultSlot = new CraftingSlot();
            resultSlot.X = X;
            resultSlot.Y = Y;
            resultSlot.Draw(2);
            craftingNode.AddChild(resultSlot.Node);
            resultSlots.Add(resultSlot);

            allSlots = new List<CraftingSlot>();
            allSlots.AddRange(ingridientSlots);
            allSlots.AddRange(fuelSlots);
            allSlots.AddRange(resultSlots);

            // Touch hit testing adds this offset back when mapping slots to screen positions.
            craftingNode.PositionX = 100;

            {
                var lbl = MC.Curr.GetLabel("=", 50);
                lbl.IsAntialiased = true;
                // x 164 places "=" between the second ingredient slot at 80 and the result slot at
                // 190.
                lbl.PositionX = 164;
                lbl.PositionY = Y + 32;

                craftingNode.AddChild(lbl, 101);
            }

            {
                var lbl = MC.Curr.GetLabel("Put items into ingridients slot, and coal into fuel slot", 23);
                lbl.IsAntialiased = true;
                lbl.HorizontalAlignment = CCTextAlignment.Center;
                lbl.PositionX = 110;
                lbl.PositionY = Y + 96;

                craftingNode.AddChild(lbl, 101);
            }

            // Draw the exit button
            var exitButton = new Button("Back", 100, 48, 22);
            exitButton.Click += new ClickEventHandler(ExitButton_Click);
            exitButton.Node.Position = new CCPoint(-20, 5);
            Node.AddChild(exitButton.Node);

            touchListener = new CCEventListenerTouchAllAtOnce();
            touchListener.OnTouchesBegan = HandleTouchesBegan;
            Node.AddEventListener(touchListener);

            // Activity runs on every scheduler tick of the node.
            Node.Schedule(Activity);
        }

        void Activity(float seconds)
        {
            if (Stove != null)
            {
                for (int i = 0; i < ingridientSlots.Count; i++)
                {
                    var slot = ingridientSlots[i];
                    if (slot.InventoryItem != null && slot.InventoryItem.Entity != null)
                    {
                        // The slots are distinct objects, so this is the same index as i and
                        // addresses the matching entry in Stove.Ingridients.
                        int id = ingridientSlots.IndexOf(slot);

                        // The stove no longer holds this ingredient, so the slot is emptied and
                        // its progress bar reset.
                        if (Stove.Ingridients[id] == null)
                        {
                            slot.InventoryItem = null;
                            slot.IsSelected = false;
                            slot.GreenBar = 0;
                            slot.Draw(2);
                        }
                        else
                        {
                            // The ratio uses the TransformEnergyLevel of the entity the slot held
                            // before it is replaced with the stove's current item on the next
                            // line.
                            var progress = (Stove.Ingridients[id].Entity.Energy / (slot.InventoryItem.Entity).TransformEnergyLevel);

                            slot.InventoryItem = Stove.Ingridients[id];

                            slot.GreenBar = progress;
                            slot.ShowCount = true;
                            slot.Draw(2);
                        }
                    }
                }

                if (Stove.FuelItem != null)
                {
                    // MaxEnergy is reset to Energy each time fuel is added, so the bar starts full
                    // and shrinks as the stove burns fuel.
                    var progress = Stove.Energy / Stove.MaxEnergy;
                    // The shown count is the remaining Energy divided by the energy of one fuel
                    // piece, rounded up by Math.Ceiling. The fuel slot's InventoryItem must be
                    // non-null here; the touch handler and UpdateStove set it together with
                    // FuelItem.
                    var fuelCount = (int)Math.Ceiling(Stove.Energy / fuelSlots[0].InventoryItem.Entity.InitialEnergy);

                    fuelSlots[0].ShowCount = true;
                    fuelSlots[0].InventoryItem.Count = fuelCount;
                    fuelSlots[0].GreenBar = progress;
                    fuelSlots[0].Draw(2);
                }

                // With no fuel, the slot is emptied and drawn with a CoalIngot picture as a hint.
                if (Stove.FuelItem == null)
                {
                    fuelSlots[0].InventoryItem = null;
                    fuelSlots[0].DrawWithEntity(typeof(CoalIngot));
                }

                // A null Product does not clear the slot here; taking the product out in the touch
                // handler does that.
                if (Stove.Product != null)
                {
                    resultSlots[0].InventoryItem = Stove.Product;
                    resultSlots[0].ShowCount = true;
                    resultSlots[0].Draw(2);
                }
            }
        }

        /// <summary>
        /// Empties the ingredient slots and any filled result slot and redraws them empty. The fuel
        /// slot and the Stove itself are left untouched.
        /// </summary>
        internal void Clean()
        {
            foreach (var slot in ingridientSlots)
            {
                if (slot.InventoryItem != null && slot.InventoryItem.Entity != null)
                {
                    slot.Node.RemoveAllChildren(true);

                    slot.InventoryItem = null;
                    slot.IsSelected = false;
                    slot.Draw(2);
                }
            }

            foreach (var slot in resultSlots)
            {
                if (slot.InventoryItem != null)
                {
                    Node.RemoveChild(slot.Node, true);
                    slot.Node.RemoveAllChildren(true);

                    slot.InventoryItem = null;
                    slot.IsSelected = false;
                    slot.Draw(2);
                }
            }
        }

        /// <summary>
        /// Resets the world inventory's UsedInventoryTimeout and hides the panel; it does nothing
        /// while the panel is already hidden.
        /// </summary>
        void ExitButton_Click(object sender, EventArgs e)
        {
            if (Node.Visible == true)
            {
                MC.Curr.World.Inventory.UsedInventoryTimeout = 0;

                Node.Visible = false;
            }
        }

        /// <summary>
        /// Reacts only while visible and while an inventory item is selected. Each slot's rectangle
        /// is moved by the slot position, craftingNode's offset and node's world position before
        /// testing the first touch. Only the first slot hit is handled.
        /// </summary>
        void HandleTouchesBegan(List<CCTouch> touches, CCEvent touchEvent)
        {
            try
            {
                if (!Node.Visible)
                    return;

                if (touches.Count > 0 && Inventory.CurrentItem != null)
                {
                    var touch = touches[0];

                    CCRect boundingBox;
                    foreach (var slot in allSlots)
                    {
                        boundingBox = slot.BoundingBox;
                        boundingBox.Origin += slot.Node.Position;
                        boundingBox.Origin += craftingNode.Position;
                        boundingBox.Origin += Node.PositionWorldspace;
                        if (boundingBox.ContainsPoint(touch.Location))
                        {
                            if (Inventory.CurrentItem == null)
                                break;

                            // Index 0–1 is an ingredient slot, 2 is fuel and 3 is the result.
                            int i = allSlots.IndexOf(slot);
                            bool addedToSlot = false;

                            if (i < ingridientSlots.Count && slot.InventoryItem != null)
                            {
                                // An occupied ingredient slot takes one more piece when the held
                                // item has the same type or is a CraftingTool. One piece of the
                                // slot's own entity is removed from the inventory, not of the
                                // tool.
                                if (Inventory.CurrentItem.ItemType == slot.InventoryItem.ItemType || Inventory.CurrentItem.Entity is CraftingTool)
                                {
                                    Stove.Ingridients[i].Count += 1;
                                    Inventory.RemoveItem(slot.InventoryItem.Entity, 1);
                                    slot.IsSelected = true;
                                    slot.ShowCount = true;
                                    slot.Draw(2);

                                    addedToSlot = true;
                                }
                            }

                            // Otherwise a non-tool item fills or replaces the slot. This needs
                            // more units in hand than ingredient slots already holding that type:
                            // holding 2 with one slot already using it leaves 1 free.
                            if (!addedToSlot && Inventory.CurrentItem.Entity is CraftingTool == false)
                            {
                                if (Inventory.CurrentItem.Count - CountCurrentlyUsedItem(Inventory.CurrentItem) > 0)
                                {
                                    if (i < ingridientSlots.Count)
                                    {
                                        if (slot.InventoryItem != null && slot.InventoryItem.Entity != null)
                                        {
                                            // The replaced occupant goes back to the inventory as
                                            // one piece.
                                            Inventory.AddItem(slot.InventoryItem.Entity, 1);
                                        }

                                        // The clone is stored in the stove and shown by the slot
                                        // as the same object, so Activity later reads the stove's
                                        // own item.
                                        Stove.Ingridients[i] = Inventory.CurrentItem.Clone();
                                        Stove.Ingridients[i].Count = 1;

                                        Inventory.RemoveItem(Inventory.CurrentItem.Entity, 1);

                                        slot.InventoryItem = Stove.Ingridients[i];
                                        slot.IsSelected = true;
                                        slot.Draw(2);
                                    }
                                    else if (i == ingridientSlots.Count)
                                    {
                                        // Fuel accepts only items with positive Energy. An
                                        // existing FuelItem gains one piece; otherwise a one-piece
                                        // clone becomes the FuelItem.
                                        if (Inventory.CurrentItem != null && Inventory.CurrentItem.Entity.Energy > 0)
                                        {
                                            if (Stove.FuelItem != null)
                                            {
                                                slot.InventoryItem = Stove.FuelItem;
                                                slot.InventoryItem.Count++;
                                            }
                                            else
                                            {
                                                slot.InventoryItem = Inventory.CurrentItem.Clone();
                                                slot.InventoryItem.Count = 1;
                                                Stove.FuelItem = slot.InventoryItem;
                                            }

                                            // Adding fuel resets MaxEnergy to the new total: 40
                                            // left plus a 100-energy piece gives Energy 140 and
                                            // MaxEnergy 140, so the bar shows full again.
                                            Stove.Energy += Inventory.CurrentItem.Entity.Energy;
                                            Stove.MaxEnergy = Stove.Energy;

                                            Inventory.RemoveItem(Inventory.CurrentItem.Entity, 1);

                                            slot.IsSelected = true;
                                            slot.Draw(2);
                                        }
                                    }
                                }
                            }

                            // Checked after the branches above, for any held item. The whole
                            // product count moves to the inventory, Stove.Product is cleared and
                            // the new item is selected.
                            if (i == ingridientSlots.Count + 1)
                            {
                                if (slot.InventoryItem != null && slot.InventoryItem.Count > 0)
                                {
                                    var item = Inventory.AddItem(slot.InventoryItem.Entity, slot.InventoryItem.Count);
                                    Stove.Product = null;

                                    slot.InventoryItem = null;
                                    slot.IsSelected = false;
                                    slot.Draw(2);

                                    item.UpdateLabel();
                                    Inventory.SelectItem(item);
                                    // Scrolls the item strip to the new item: Index 5 gives
                                    // -(5-3)*100-25-120 = -345.
                                    Inventory.ItemsNode.PositionX = -(item.Index - 3) * 100 - 25 - 120;

                                    Inventory.UpdateInventory(true, true);
                                }
                            }

                            // Stops after the first slot hit, so overlapping slots never both
                            // react.
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MC.Curr.LogException(ex);
            }
        }

        /// <summary>
        /// Counts slots, not units: each ingredient slot holding the same ItemType adds 1 whatever
        /// its Count.
        /// </summary>
        int CountCurrentlyUsedItem(InventoryItem currentItem)
        {
            int res = 0;

            foreach (var slot in ingridientSlots)
            {
                if (slot.InventoryItem != null && slot.InventoryItem.ItemType == currentItem.ItemType)
                    res++;
            }

            return res;
        }

        /// <summary>
        /// Needs a non-null Stove with no more Ingridients than there are ingredient slots. Null
        /// entries leave their slot as it was, while fuel and result always take the stove's
        /// values, with the CoalIngot hint drawn for the fuel slot.
        /// </summary>
        internal void UpdateStove()
        {
            for (int i = 0; i < Stove.Ingridients.Count; i++)
            {
                var item = Stove.Ingridients[i];

                if (item != null)
                {
                    ingridientSlots[i].InventoryItem = item;
                    ingridientSlots[i].Draw(2);
                }
            }

            fuelSlots[0].InventoryItem = Stove.FuelItem;
            fuelSlots[0].DrawWithEntity(typeof(CoalIngot));

            resultSlots[0].InventoryItem = Stove.Product;
            resultSlots[0].Draw(2);
        }
    }
}
