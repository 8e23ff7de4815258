using System;
using System.Collections.Generic;
using System.Linq;
using Minecolony.Entities.GameEntities;

namespace Minecolony.Entities.UI
{
    public class Recipe
    {
        #region Auto-props
        public List<Ingridient> Ingridients;
        public Type ProductType;
        public float ProductScale;
        public int ProductCount;

        #endregion
        #region Constructors

        public Recipe()
        {
            this.Ingridients = new List<Ingridient>();
            this.ProductScale = 1;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns true when every ingredient is matched by a different slot of the same entity
        /// type holding at least its Count. For example, needing 2 coal and 1 iron, slots with 3
        /// coal and 1 iron match both.
        /// </summary>
        public bool IsConditionMet(List<CraftingSlot> slots)
        {
            // To check all ingridients of the recipe, they need to match
            // with the amount of the ingridients in the slots

            int count = 0;
            // Marks from an earlier call are cleared, so each call starts with none checked.
            foreach (var i in Ingridients)
            {
                i.Checked = false;
            }
            foreach (var slot in slots)
            {
                if (slot.InventoryItem != null && slot.InventoryItem.Entity != null)
                {
                    // Ingredients already Checked are skipped, so one ingredient never counts
                    // twice.
                    var ingridient = Ingridients.FirstOrDefault<Ingridient>((Ingridient i) => { return i.EntityType == slot.InventoryItem.Entity.GetType() && slot.InventoryItem.Count >= i.Count && !i.Checked; });
                    if (ingridient != null)
                    {
                        ingridient.Checked = true;
                        count++;
                    }
                }
            }

            if (count == this.Ingridients.Count)
                return true;

            return false;
        }

        #endregion
    }
}
