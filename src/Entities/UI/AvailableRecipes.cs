/*
 * Builds a fixed catalogue of crafting recipes in the constructor and filters it against the
 * ingredients currently placed in crafting slots. GetMetRecipes walks the stored list and keeps
 * each recipe whose own IsConditionMet check accepts the given slots, so the matching rule itself
 * belongs to Recipe. The only state is the recipe list, which the constructor fills once and later
 * calls only read.
 */
using System.Collections.Generic;
using Minecolony.Entities.GameEntities;

namespace Minecolony.Entities.UI
{
    public class AvailableRecipes
    {
        /// <summary>
        /// Public and mutable, so callers can add or replace recipes after construction; a caller
        /// that sets it to null makes GetMetRecipes throw on its loop.
        /// </summary>
        public List<Recipe> recipeList;

        /// <summary>
        /// Returns a new list on every call, in the same order as recipeList, so the constructor's
        /// insertion order decides the order the caller sees; an empty recipeList gives an empty
        /// result.
        /// </summary>
        public List<Recipe> GetMetRecipes(List<CraftingSlot> craftingIngridients)
        {
            List<Recipe> retList = new List<Recipe>();

            foreach(Recipe recipe in recipeList)
            {
                // Whether a recipe matches, and how repeated ingredient entries are counted
                // against the slots, is decided entirely inside Recipe.IsConditionMet.
                if (recipe.IsConditionMet(craftingIngridients))
                {
                    retList.Add(recipe);
                }
            }

            return retList;
        }

        public AvailableRecipes()
        {
            recipeList = new List<Recipe>();

            Recipe recipe1 = new Recipe();

            recipe1.ProductType = typeof(LumberjackFrame);
            recipe1.ProductCount = 1;
            // Every ingredient here is written as one entry per unit with Count 1, so two planks
            // appear as two separate Plank entries rather than one entry with Count 2.
            recipe1.Ingridients.Add(new Ingridient { Count = 1, EntityType = typeof(Plank) });
            // The StoneAxe ingredient is itself a product of recipe8 below, so this recipe depends
            // on an earlier crafting step.
            recipe1.Ingridients.Add(new Ingridient { Count = 1, EntityType = typeof(StoneAxe) });
            recipe1.Ingridients.Add(new Ingridient { Count = 1, EntityType = typeof(Plank) });

            recipeList.Add(recipe1);

            Recipe recipe2 = new Recipe();

            recipe2.ProductType = typeof(Hedge);
            recipe2.ProductCount = 1;
            recipe2.Ingridients.Add(new Ingridient { Count = 1, EntityType = typeof(Leaf) });
            recipe2.Ingridients.Add(new Ingridient { Count = 1, EntityType = typeof(Leaf) });
            recipe2.Ingridients.Add(new Ingridient { Count = 1, EntityType = typeof(Leaf) });

            recipeList.Add(recipe2);

            Recipe recipe3 = new Recipe();

            recipe3.ProductType = typeof(Torch);
            // One Stick plus one CoalIngot yields two Torches, since ProductCount is 2.
            recipe3.ProductCount = 2;
            recipe3.Ingridients.Add(new Ingridient { Count = 1, EntityType = typeof(Stick) });
            recipe3.Ingridients.Add(new Ingridient { Count = 1, EntityType = typeof(CoalIngot) });

            recipeList.Add(recipe3);

            Recipe recipe4 = new Recipe();

            // One Trunk yields four Planks, and recipe5 turns each Plank into four Sticks, so a
            // single Trunk can end up as 16 Sticks.
            recipe4.ProductType = typeof(Plank);
            recipe4.ProductCount = 4;
            recipe4.Ingridients.Add(new Ingridient { Count = 1, EntityType = typeof(Trunk) });

            recipeList.Add(recipe4);

            Recipe recipe5 = new Recipe();

            recipe5.ProductType = typeof(Stick);
            recipe5.ProductCount = 4;
            recipe5.Ingridients.Add(new Ingridient { Count = 1, EntityType = typeof(Plank) });

            recipeList.Add(recipe5);

            Recipe recipe6 = new Recipe();

            recipe6.ProductType = typeof(Door);
            recipe6.ProductCount = 1;
            // The only recipe here that sets ProductScale; every other recipe keeps whatever
            // default Recipe gives it.
            recipe6.ProductScale = 0.5f;
            // Door and Chest (recipe16) have identical ingredient lists of three Planks, so
            // whenever one of them is met the other sees exactly the same ingredients.
            recipe6.Ingridients.Add(new Ingridient { Count = 1, EntityType = typeof(Plank) });
            recipe6.Ingridients.Add(new Ingridient { Count = 1, EntityType = typeof(Plank) });
            recipe6.Ingridients.Add(new Ingridient { Count = 1, EntityType = typeof(Plank) });

            recipeList.Add(recipe6);

            Recipe recipe7 = new Recipe();

            recipe7.ProductType = typeof(StoneSword);

            recipe7.ProductCount = 1;
            recipe7.Ingridients.Add(new Ingridient { Count = 1, EntityType = typeof(Stick) });
            recipe7.Ingridients.Add(new Ingridient { Count = 1, EntityType = typeof(CobbleStone) });
            recipe7.Ingridients.Add(new Ingridient { Count = 1, EntityType = typeof(CobbleStone) });

            recipeList.Add(recipe7);

            Recipe recipe8 = new Recipe();

            recipe8.ProductType = typeof(StoneAxe);

            recipe8.ProductCount = 1;
            // Recipes 8, 9 and 10 share the same ingredients (two Sticks and one CobbleStone) and
            // differ only in ProductType, so choosing among them from the returned list is up to
            // the caller.
            recipe8.Ingridients.Add(new Ingridient { Count = 1, EntityType = typeof(Stick) });
            recipe8.Ingridients.Add(new Ingridient { Count = 1, EntityType = typeof(Stick) });
            recipe8.Ingridients.Add(new Ingridient { Count = 1, EntityType = typeof(CobbleStone) });

            recipeList.Add(recipe8);

            Recipe recipe9 = new Recipe();

            recipe9.ProductType = typeof(StonePickaxe);

            recipe9.ProductCount = 1;
            recipe9.Ingridients.Add(new Ingridient { Count = 1, EntityType = typeof(Stick) });
            recipe9.Ingridients.Add(new Ingridient { Count = 1, EntityType = typeof(Stick) });
            recipe9.Ingridients.Add(new Ingridient { Count = 1, EntityType = typeof(CobbleStone) });

            recipeList.Add(recipe9);

            Recipe recipe10 = new Recipe();

            recipe10.ProductType = typeof(StoneShovel);
            recipe10.ProductCount = 1;
            recipe10.Ingridients.Add(new Ingridient { Count = 1, EntityType = typeof(Stick) });
            recipe10.Ingridients.Add(new Ingridient { Count = 1, EntityType = typeof(Stick) });
            recipe10.Ingridients.Add(new Ingridient { Count = 1, EntityType = typeof(CobbleStone) });

            recipeList.Add(recipe10);

            Recipe recipe11 = new Recipe();

            recipe11.ProductType = typeof(IronSword);

            recipe11.ProductCount = 1;
            recipe11.Ingridients.Add(new Ingridient { Count = 1, EntityType = typeof(Stick) });
            recipe11.Ingridients.Add(new Ingridient { Count = 1, EntityType = typeof(IronIngot) });
            recipe11.Ingridients.Add(new Ingridient { Count = 1, EntityType = typeof(IronIngot) });

            recipeList.Add(recipe11);

            Recipe recipe12 = new Recipe();

            recipe12.ProductType = typeof(IronAxe);

            recipe12.ProductCount = 1;
            // Recipes 12, 13 and 14 likewise share two Sticks and one IronIngot, while the
            // IronSword above uses the reverse mix of one Stick and two IronIngots.
            recipe12.Ingridients.Add(new Ingridient { Count = 1, EntityType = typeof(Stick) });
            recipe12.Ingridients.Add(new Ingridient { Count = 1, EntityType = typeof(Stick) });
            recipe12.Ingridients.Add(new Ingridient { Count = 1, EntityType = typeof(IronIngot) });

            recipeList.Add(recipe12);

            Recipe recipe13 = new Recipe();

            recipe13.ProductType = typeof(IronPickaxe);

            recipe13.ProductCount = 1;
            recipe13.Ingridients.Add(new Ingridient { Count = 1, EntityType = typeof(Stick) });
            recipe13.Ingridients.Add(new Ingridient { Count = 1, EntityType = typeof(Stick) });
            recipe13.Ingridients.Add(new Ingridient { Count = 1, EntityType = typeof(IronIngot) });

            recipeList.Add(recipe13);

            Recipe recipe14 = new Recipe();

            recipe14.ProductType = typeof(IronShovel);
            recipe14.ProductCount = 1;
            recipe14.Ingridients.Add(new Ingridient { Count = 1, EntityType = typeof(Stick) });
            recipe14.Ingridients.Add(new Ingridient { Count = 1, EntityType = typeof(Stick) });
            recipe14.Ingridients.Add(new Ingridient { Count = 1, EntityType = typeof(IronIngot) });

            recipeList.Add(recipe14);




            Recipe recipe15 = new Recipe();

            // Stove uses three CobbleStone entries, the same count pattern as Hedge's three Leaf
            // entries.
            recipe15.ProductType = typeof(Stove);
            recipe15.ProductCount = 1;
            recipe15.Ingridients.Add(new Ingridient { Count = 1, EntityType = typeof(CobbleStone) });
            recipe15.Ingridients.Add(new Ingridient { Count = 1, EntityType = typeof(CobbleStone) });
            recipe15.Ingridients.Add(new Ingridient { Count = 1, EntityType = typeof(CobbleStone) });

            recipeList.Add(recipe15);

            Recipe recipe16 = new Recipe();

            recipe16.ProductType = typeof(Chest);
            recipe16.ProductCount = 1;
            recipe16.Ingridients.Add(new Ingridient { Count = 1, EntityType = typeof(Plank) });
            recipe16.Ingridients.Add(new Ingridient { Count = 1, EntityType = typeof(Plank) });
            recipe16.Ingridients.Add(new Ingridient { Count = 1, EntityType = typeof(Plank) });

            recipeList.Add(recipe16);

            Recipe recipe17 = new Recipe();

            recipe17.ProductType = typeof(Ladder);
            // Three Sticks yield two Ladders.
            recipe17.ProductCount = 2;
            recipe17.Ingridients.Add(new Ingridient { Count = 1, EntityType = typeof(Stick) });
            recipe17.Ingridients.Add(new Ingridient { Count = 1, EntityType = typeof(Stick) });
            recipe17.Ingridients.Add(new Ingridient { Count = 1, EntityType = typeof(Stick) });

            recipeList.Add(recipe17);


        }
    }
}
