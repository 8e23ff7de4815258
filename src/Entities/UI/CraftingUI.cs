/*
 * Builds and drives a crafting panel with three input slots, a result area showing every recipe
 * those slots satisfy, and a paged recipe browser. A touch goes through HandleTouchesBegan, which
 * fills or clears at most one input slot and then calls CheckRecipe. CheckRecipe rebuilds
 * resultSlots and decides whether Craft and the arrows show. The arrows move
 * currentResultSlotIndex through resultSlots, and CraftButton_Click creates the chosen product,
 * adds it to Inventory, removes the ingredients and checks the recipes again. The browser pages
 * through recipes by firstRecipeIndex and recipesPerPage, and DisplayRecipes redraws recipesNode
 * for each page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CocosSharp;
using Minecolony.Entities.GameEntities;
using Minecolony.Utils;

namespace Minecolony.Entities.UI
{
    /// <summary>
    /// Every scene-graph field is NonSerialized, so serialization keeps only the four plain
    /// numbers: currentResultSlotIndex, recipesPerPage, recipeButtonClickedTimer and
    /// firstRecipeIndex.
    /// </summary>
    [Serializable]
    public class CraftingUI
    {
        [NonSerialized]
        private CCNode node;
        /// <summary>
        /// Creates the root node on first access, so callers get a node rather than null even when
        /// the field was never set.
        /// </summary>
        public CCNode Node{
            get{
                if(this.node == null){
                    this.node = new CCNode();
                }
                return node;
            }
        }

        /// <summary>
        /// Parent of the input slots, the + and = labels, the hint text, the arrows and the result
        /// slots; it is hidden while the recipe browser is open.
        /// </summary>
        [NonSerialized]
        private CCNode craftingNode;

        /// <summary>
        /// Parent of the browser entries; DisplayRecipes empties and refills it for each page.
        /// </summary>
        [NonSerialized]
        private CCNode recipesNode;

        /// <summary>
        /// The three input slots, left to right at x 0, 110 and 220.
        /// </summary>
        [NonSerialized]
        private List<CraftingSlot> craftingSlots;

        /// <summary>
        /// One slot per met recipe, all drawn at the same spot; only the one at
        /// currentResultSlotIndex is made visible.
        /// </summary>
        [NonSerialized]
        private List<CraftingSlot> resultSlots = new List<CraftingSlot>();

        /// <summary>
        /// -1 means no result is chosen; CheckRecipe sets it back to -1 whenever no recipe is met.
        /// </summary>
        private int currentResultSlotIndex = -1;

        [NonSerialized]
        public Inventory Inventory;

        [NonSerialized]
        CCEventListenerTouchAllAtOnce touchListener;

        [NonSerialized]
        Button craftButton;

        [NonSerialized]
        ImageButton arrowLeft;

        [NonSerialized]
        ImageButton arrowRight;

        [NonSerialized]
        Button recipesButton;

        [NonSerialized]
        CCDrawNode drawNode = new CCDrawNode();

        [NonSerialized]
        Button prevRecipesPage;

        [NonSerialized]
        Button nextRecipesPage;

        /// <summary>
        /// Eight recipes fill two columns of four rows in DisplayRecipes.
        /// </summary>
        private int recipesPerPage = 8;

        [NonSerialized]
        private AvailableRecipes recipes;

        /// <summary>
        /// Counts seconds since Recipes was pressed; NextRecipesPage_Click ignores taps until it
        /// passes 1. Next page sits at x 300, close to Recipes at x 290, so the wait keeps the tap
        /// that opened the browser from also turning a page.
        /// </summary>
        private float recipeButtonClickedTimer = 0f;

        /// <summary>
        /// Index in recipes.recipeList of the first recipe on the page; it moves in steps of
        /// recipesPerPage, so 0, 8, 16 and so on.
        /// </summary>
        private int firstRecipeIndex = 0;

        public CraftingUI(Inventory inventory){
            this.recipes = new AvailableRecipes();
            this.Inventory = inventory;
            Node.PositionX = 50;
            Node.PositionY = 50;
            drawNode.DrawRect(new CCRect(-50,-10,525,200),new CCColor4B(40,40,40,160),1,new CCColor4B(255,255,255,255));
            Node.AddChild(drawNode,0);
            this.craftingNode = new CCNode();
            Node.AddChild(craftingNode,0);
            this.recipesNode = new CCNode();
            this.recipesNode.Visible = false;
            // Needs recipes and recipesNode to be assigned first; with firstRecipeIndex still 0 it
            // lays out page one while the browser is hidden.
            this.DisplayRecipes();
            Node.AddChild(recipesNode,0);
            this.craftingSlots = new List<CraftingSlot>();
            var x = 0;
            var y = 80;
            // Places the slots 110 apart, and a + label at x + 86 after the first two only, which
            // gives labels at 86 and 196.
            for(var i = 0; i < 3; i++){
                var slot = new CraftingSlot();
                slot.X = x;
                slot.Y = y;
                slot.Draw(2,2);
                craftingNode.AddChild(slot.Node,0);
                craftingSlots.Add(slot);
                if(i != 2){
                    var label1 = MC.Curr.GetLabel("+",50);
                    label1.IsAntialiased = true;
                    label1.PositionX = x + 64 + 22;
                    label1.PositionY = y + 32;
                    craftingNode.AddChild(label1,101);
                }
                x = x + 110;
            }

            // Sits between the third slot at x 220 and the left arrow at x 325.
            var lbl = MC.Curr.GetLabel("=",50);
            lbl.IsAntialiased = true;
            lbl.PositionX = 308;
            lbl.PositionY = y+32;
            craftingNode.AddChild(lbl,101);

            var lbl2 = MC.Curr.GetLabel("Click on item in inventory and then tap on crafting slot",19);
            lbl2.IsAntialiased = true;
            lbl2.HorizontalAlignment = CCTextAlignment.Center;
            lbl2.PositionX = 210;
            lbl2.PositionY = (y+96) -10;
            craftingNode.AddChild(lbl2,101);

            var btn = new Button("Back",100,48,22);
            btn.Click += ExitButton_Click;
            btn.Node.Position = new CCPoint(0,0);
            Node.AddChild(btn.Node,0);

            this.craftButton = new Button("Craft",100,48,22);
            this.craftButton.Click += CraftButton_Click;
            this.craftButton.Node.Position = new CCPoint(170,0);
            // Stays hidden until CheckRecipe finds a met recipe.
            this.craftButton.Node.Visible = false;
            Node.AddChild(craftButton.Node,0);

            this.recipesButton = new Button("Recipes",100,48,22);
            this.recipesButton.Click += RecipesButton_Click;
            this.recipesButton.Node.Position = new CCPoint(290,0);
            Node.AddChild(recipesButton.Node,0);

            this.nextRecipesPage = new Button("Next page",140,48,22);
            this.nextRecipesPage.Click += NextRecipesPage_Click;
            this.nextRecipesPage.Node.Position = new CCPoint(300,0);
            // Both page buttons stay hidden until the browser opens and
            // DetermineVisibleRecipeButtons decides which of them apply.
            this.nextRecipesPage.Node.Visible = false;
            Node.AddChild(nextRecipesPage.Node,0);

            this.prevRecipesPage = new Button("Previous page",140,48,22);
            this.prevRecipesPage.Click += PrevRecipesPage_Click;
            this.prevRecipesPage.Node.Position = new CCPoint(150,0);
            this.prevRecipesPage.Node.Visible = false;
            Node.AddChild(prevRecipesPage.Node,0);

            // The arrows flank the result spot at x 355, with the left one at 325 and the right
            // one at 434.
            this.arrowLeft = new ImageButton("next-prev-arrow.png",15f,65f, false, true);
            this.arrowLeft.Node.PositionX = 325;
            this.arrowLeft.Node.PositionY = y;
            this.arrowLeft.Click += this.ArrowLeft_Click;
            craftingNode.AddChild(arrowLeft.Node,0);
            this.arrowRight = new ImageButton("next-prev-arrow.png",15f,65f, false, false);
            this.arrowRight.Node.PositionX = 434;
            this.arrowRight.Node.PositionY = y;
            this.arrowRight.Click += this.ArrowRight_Click;
            craftingNode.AddChild(arrowRight.Node,0);
            // resultSlots is still empty here, so both arrows start hidden.
            DetermineArrowsVisibility();

            touchListener = new CCEventListenerTouchAllAtOnce();
            // One listener covers the whole panel; HandleTouchesBegan does its own hit test
            // against each slot.
            touchListener.OnTouchesBegan = HandleTouchesBegan;
            Node.AddEventListener(touchListener);
            Node.Schedule(Activity);
        }

        /// <summary>
        /// Runs every frame through Node.Schedule; it only feeds the Next-page delay.
        /// </summary>
        private void Activity(float seconds)
        {
            recipeButtonClickedTimer += seconds;
        }

        /// <summary>
        /// Acts only while the button's parent is visible and, unlike Next, without the timer
        /// check. A step back that would go below zero is refused, so 8 goes to 0 but 0 stays at 0.
        /// </summary>
        private void PrevRecipesPage_Click(object sender, EventArgs e)
        {
            if(((Button)sender).Node.Parent.Visible){
                if(this.firstRecipeIndex - this.recipesPerPage >= 0){
                    this.firstRecipeIndex -= this.recipesPerPage;
                }
                DetermineVisibleRecipeButtons();
                DisplayRecipes();
            }
        }

        /// <summary>
        /// Previous shows when a whole page lies before the current one, and Next when any recipe
        /// lies after it. For 20 recipes starting at 16, Previous shows because 8 &gt;= 0, and Next
        /// hides because 24 is not below 20.
        /// </summary>
        private void DetermineVisibleRecipeButtons(){
            if(this.firstRecipeIndex - this.recipesPerPage >= 0){
                prevRecipesPage.Node.Visible = true;
            } else {
                prevRecipesPage.Node.Visible = false;
            }

            if(this.firstRecipeIndex + this.recipesPerPage < recipes.recipeList.Count){
                nextRecipesPage.Node.Visible = true;
            } else {
                nextRecipesPage.Node.Visible = false;
            }
        }

        /// <summary>
        /// Needs a visible parent and more than one second since Recipes was pressed, and it moves
        /// forward only while recipes remain past the current page.
        /// </summary>
        private void NextRecipesPage_Click(object sender, EventArgs e)
        {
            if(((Button)sender).Node.Parent.Visible && recipeButtonClickedTimer > 1f){
                if(this.firstRecipeIndex + this.recipesPerPage < recipes.recipeList.Count){
                    this.firstRecipeIndex += this.recipesPerPage;
                }
                DetermineVisibleRecipeButtons();
                DisplayRecipes();
            }
        }

        /// <summary>
        /// Each recipe becomes one row: ingredient slots 52 apart, a label after each ingredient,
        /// then the product slot. For two ingredients starting at x 0, the slots sit at 0 and 52,
        /// the + at 40, the = at 92 and the product at 104.
        /// </summary>
        private void DisplayRecipes()
        {
            this.recipesNode.RemoveAllChildren(true);
            var x = 0;
            var y = 150;
            var recipesShown = 0;
            // Min stops the loop at the list end on a partial last page; with 20 recipes starting
            // at 16 it shows indices 16 to 19.
            for(var i = firstRecipeIndex; i < System.Math.Min(firstRecipeIndex+recipesPerPage,recipes.recipeList.Count); i++)
            {
                var rcp = recipes.recipeList[i];
                var ingridientsCount = 0;
                foreach(var ingridient in rcp.Ingridients)
                {
                    var item = new InventoryItem();
                    // The ItemType string is Type.ToString, the same form CraftButton_Click later
                    // passes to Activator.CreateInstance.
                    item.ItemType = ingridient.EntityType.ToString();
                    var slot = new CraftingSlot();
                    slot.InventoryItem = item;
                    slot.IsSelected = false;
                    slot.X = x;
                    slot.Y = y;
                    slot.ShowCount = false;
                    slot.InventoryItem.Count = ingridient.Count;
                    slot.Draw(0.8f,1);
                    slot.Recipe = rcp;
                    recipesNode.AddChild(slot.Node,999999);
                    x = x + 52;
                    CCLabel lbl;
                    // Every ingredient but the last is followed by +, and the last one by =.
                    if(ingridientsCount < rcp.Ingridients.Count - 1){
                        lbl = MC.Curr.GetLabel("+",25);
                    } else {
                        lbl =  MC.Curr.GetLabel("=",25);
                    }
                    lbl.IsAntialiased = true;
                    lbl.PositionX = x - 12;
                    lbl.PositionY = y + 16;
                    recipesNode.AddChild(lbl,101);
                    ingridientsCount++;
                }
                var item2 = new InventoryItem();
                item2.ItemType = rcp.ProductType.ToString();
                var slot2 = new CraftingSlot();
                slot2.InventoryItem = item2;
                // The product slot is marked selected and the ingredient slots are not.
                slot2.IsSelected = true;
                slot2.X = x;
                slot2.Y = y;
                slot2.ShowCount = false;
                slot2.InventoryItem.Count = rcp.ProductCount;
                slot2.Draw(0.8f,1);
                slot2.Recipe = rcp;
                recipesNode.AddChild(slot2.Node,999999);
                // An even count moves the next recipe to the
                // right column (x 250). An odd count returns to x 0 and drops 31, so 8 recipes
                // fill y 150, 119, 88 and 57.
                if(recipesShown%2 == 0){
                    x = 250;
                } else if(recipesShown % 2 == 1){
                    x = 0;
                    y = y - 31;
                }
                recipesShown++;
            }
        }

        /// <summary>
        /// Resets the inventory timeout and the Next-page timer, hides the crafting view and this
        /// button, and opens the browser at page one. Any exception is logged instead of thrown.
        /// </summary>
        private void RecipesButton_Click(object sender, EventArgs e)
        {
            try{
                if(this.Node.Visible){
                    MC.Curr.World.Inventory.UsedInventoryTimeout = 0;
                    this.recipeButtonClickedTimer = 0;
                    var btn = (Button)sender;
                    if(btn.Node.Parent.Visible){
                        this.craftButton.Node.Visible = false;
                        this.recipesNode.Visible = true;
                        this.craftingNode.Visible = false;
                        btn.Node.Visible = false;
                        this.firstRecipeIndex = 0;
                        DetermineVisibleRecipeButtons();
                        DisplayRecipes();
                    }
                }
            }
            catch(Exception ex)
            {
                MC.Curr.LogException(ex);
            }
        }

        /// <summary>
        /// Hides the current result, moves one step right and shows the new one, stopping at the
        /// last result. With 3 results the index goes from 2 to 3 and is pulled back to 2.
        /// </summary>
        private void ArrowRight_Click(object sender, EventArgs e)
        {
            try
            {
                if(this.Node.Visible){
                    MC.Curr.World.Inventory.UsedInventoryTimeout = 0;
                    if(((ImageButton)sender).Node.Parent.Visible){
                        this.resultSlots[currentResultSlotIndex].Node.Visible = false;
                        this.currentResultSlotIndex++;
                        if(this.currentResultSlotIndex > this.resultSlots.Count - 1){
                            this.currentResultSlotIndex = this.resultSlots.Count - 1;
                        }
                        this.resultSlots[currentResultSlotIndex].Node.Visible = true;
                        DetermineArrowsVisibility();
                    }
                }
            }
            catch(Exception ex)
            {
                MC.Curr.LogException(ex);
            }
        }

        /// <summary>
        /// Hides both arrows, then shows left when a result lies before the index and right when
        /// one lies after it. With 3 results, index 0 shows only right, index 1 shows both and
        /// index 2 shows only left.
        /// </summary>
        private void DetermineArrowsVisibility()
        {
            this.arrowLeft.Node.Visible = false;
            this.arrowRight.Node.Visible = false;
            if(this.resultSlots.Count > 0){
                if(this.currentResultSlotIndex > 0){
                    this.arrowLeft.Node.Visible = true;
                }
                if(this.currentResultSlotIndex < this.resultSlots.Count - 1){
                    this.arrowRight.Node.Visible = true;
                }
            }
        }

        /// <summary>
        /// The mirror of ArrowRight_Click: it moves one step left and stops at 0.
        /// </summary>
        private void ArrowLeft_Click(object sender, EventArgs e)
        {
            try
            {
                if(this.Node.Visible){
                    MC.Curr.World.Inventory.UsedInventoryTimeout = 0;
                    if(((ImageButton)sender).Node.Parent.Visible){
                        this.resultSlots[currentResultSlotIndex].Node.Visible = false;
                        this.currentResultSlotIndex--;
                        if(this.currentResultSlotIndex < 0){
                            this.currentResultSlotIndex = 0;
                        }
                        this.resultSlots[currentResultSlotIndex].Node.Visible = true;
                        DetermineArrowsVisibility();
                    }
                }
            }
            catch(Exception ex)
            {
                MC.Curr.LogException(ex);
            }
        }

        /// <summary>
        /// Runs only when the panel is visible and the browser is closed, because Craft and the
        /// browser share the screen.
        /// </summary>
        private void CraftButton_Click(object sender, EventArgs e)
        {
            try
            {
                if(this.Node.Visible && !this.recipesNode.Visible){
                    MC.Curr.World.Inventory.UsedInventoryTimeout = 0;
                    if(((Button)sender).Node.Parent.Visible){
                        // Needs a met recipe and a chosen index; CheckRecipe keeps the two in
                        // step.
                        if(resultSlots.Count > 0 && this.currentResultSlotIndex > -1){
                            //Complete tutorial step
                            MC.Curr.Tutorial.CompleteStep(TutorialStepName.Crafting);
                            var resultSlot = resultSlots[this.currentResultSlotIndex];
                            if(resultSlot.InventoryItem != null){
                                MC.Curr.PlaySound("hammer",1f);
                                if(resultSlot.InventoryItem != null){
                                    // Crafting a Stick or a StonePickaxe also completes the
                                    // matching tutorial step.
                                    if(resultSlot.InventoryItem.ItemType == typeof(Stick).ToString()){
                                        MC.Curr.Tutorial.CompleteStep(TutorialStepName.Sticks);
                                    }
                                    if(resultSlot.InventoryItem.ItemType == typeof(StonePickaxe).ToString()){
                                        MC.Curr.Tutorial.CompleteStep(TutorialStepName.PickAxe);
                                    }
                                }

                                // Builds the product from its type name in the executing assembly.
                                // The name must name a type there that has a public parameterless
                                // constructor and derives from GameEntity, or the cast fails.
                                var entity = (GameEntity)Activator.CreateInstance(Assembly.GetExecutingAssembly().GetName().Name, resultSlot.InventoryItem.ItemType).Unwrap();
                                // The flags are set before Initialize runs, so initialization sees
                                // the entity as an inventory item.
                                entity.IsInitialized = false;
                                entity.IsInventoryItem = true;
                                entity.Initialize();
                                var item = this.Inventory.AddItem(entity,resultSlot.InventoryItem.Count,1);
                                item.UpdateLabel();
                                this.Inventory.SelectItem(item,false);
                                // Scrolls the item strip to the new item by (3 - Index) * 100 -
                                // 145; index 5 gives -345 and index 0 gives 155.
                                this.Inventory.ItemsNode.PositionX = (((-item.Index) + 3) * 100) - 25 - 120;
                                this.Inventory.UpdateInventory(true, true);
                                // For each filled input slot, it takes away the chosen recipe's
                                // count for the ingredient of the same type. A slot whose type is
                                // not in the recipe takes nothing away.
                                foreach (var slot in craftingSlots){
                                    if(slot.InventoryItem != null){
                                        var ingridient = resultSlot.Recipe.Ingridients.FirstOrDefault(i => i.EntityType == slot.InventoryItem.Entity.GetType());
                                        if(ingridient != null){
                                            this.Inventory.RemoveItem(slot.InventoryItem.Entity,ingridient.Count);
                                        }
                                    }
                                }
                                // Empties any input slot whose item type is gone from the
                                // inventory or down to zero, so the player cannot craft again from
                                // an empty stack. The search over Inventory.Items runs while
                                // MC.LockObj is held.
                                for(var i = craftingSlots.Count - 1; i >= 0; i--){
                                    if(this.craftingSlots[i].InventoryItem != null){
                                        lock(MC.LockObj){
                                            var item2 = this.Inventory.Items.FirstOrDefault(x => x.ItemType == craftingSlots[i].InventoryItem.ItemType);
                                            if(item2 == null || item2.Count <= 0){
                                                this.craftingSlots[i].IsSelected = false;
                                                this.craftingSlots[i].InventoryItem = null;
                                                this.craftingSlots[i].Draw(2,2);
                                            }
                                        }
                                    }
                                }
                                //Recheck entire recipe for another crafts
                                CheckRecipe();
                            }
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                MC.Curr.LogException(ex);
            }
        }

        /// <summary>
        /// Empties input slots that hold an entity and result slots that hold an item, and removes
        /// the result slots from craftingNode. The resultSlots list and currentResultSlotIndex are
        /// not changed here.
        /// </summary>
        internal void Clean()
        {
            foreach (var slot in this.craftingSlots){
                if(slot.InventoryItem != null && slot.InventoryItem.Entity != null){
                    slot.Node.RemoveAllChildren(true);
                    slot.InventoryItem = null;
                    slot.IsSelected = false;
                    slot.Draw(2,2);
                }
            }
            foreach(var slot in this.resultSlots){
                if(slot.InventoryItem != null){
                    this.craftingNode.RemoveChild(slot.Node,true);
                    slot.Node.RemoveAllChildren(true);
                    slot.InventoryItem = null;
                    slot.IsSelected = false;
                    slot.Draw(2,2);
                }
            }
            this.arrowLeft.Node.Visible = false;
            this.arrowRight.Node.Visible = false;
        }

        /// <summary>
        /// Back works in two stages: from the browser it returns to the crafting view, and from the
        /// crafting view it hides the whole panel.
        /// </summary>
        private void ExitButton_Click(object sender, EventArgs e)
        {
            if(this.Node.Visible){
                //Reset timeout when CraftingUI will be closed
                //after this timeout inventory will be hidden
                MC.Curr.World.Inventory.UsedInventoryTimeout = 0;
                if(this.recipesNode.Visible){
                    // As in CheckRecipe, Craft shows only when a recipe is met.
                    this.craftButton.Node.Visible = this.resultSlots.Count > 0;
                    this.recipesNode.Visible = false;
                    this.craftingNode.Visible = true;
                    this.recipesButton.Node.Visible = true;
                    this.prevRecipesPage.Node.Visible = false;
                    this.nextRecipesPage.Node.Visible = false;
                } else {
                    this.Node.Visible = false;
                }
            }
        }

        /// <summary>
        /// Only the first touch is tested. A slot's bounding box is moved by the slot position and
        /// the panel's world position so that it shares a space with the touch location. Each
        /// branch breaks, so one touch changes at most one slot. CheckRecipe runs whenever an item
        /// is selected, even if the touch hit no slot.
        /// </summary>
        private void HandleTouchesBegan (List<CCTouch> touches, CCEvent touchEvent)
        {
            try
            {
                if(!this.Node.Visible){
                    return;
                }
                if(touches.Count > 0 && Inventory.CurrentItem != null){
                    foreach(var slot in this.craftingSlots){
                        var touch = touches[0];
                        var rect = slot.BoundingBox;
                        rect.Origin += slot.Node.Position;
                        rect.Origin += Node.PositionWorldspace;
                        if(rect.ContainsPoint(touch.Location)){
                            if(Inventory.CurrentItem == null){
                                break;
                            }

                            //Clear craftingSlot by clicking again
                            if(slot.InventoryItem != null){
                                // Tapping a filled slot with an item of the same type, or with a
                                // CraftingTool, clears it.
                                if(Inventory.CurrentItem.ItemType == slot.InventoryItem.ItemType
                                   || Inventory.CurrentItem.Entity is CraftingTool)
                                {
                                    slot.InventoryItem = null;
                                    slot.IsSelected = false;
                                    slot.ShowCount = false;
                                    slot.Draw(2,2);
                                    break;
                                }
                            }

                            //Do not put your tool into craftingSlot
                            //You must have at least one item in inventory
                            if(Inventory.CurrentItem.Entity is CraftingTool){
                                break;
                            } else {
                                if(Inventory.CurrentItem.Count - CountCurrentlyUsedItem(Inventory.CurrentItem) <= 0){
                                    break;
                                }
                            }

                            slot.InventoryItem = Inventory.CurrentItem;
                            slot.IsSelected = true;
                            slot.ShowCount = false;
                            slot.Draw(2,2);
                            break;
                        }
                    }
                    CheckRecipe();
                }
            }
            catch(Exception ex)
            {
                MC.Curr.LogException(ex);
            }
        }

        /// <summary>
        /// Each slot holding that type counts as one unit, whatever its stack count.
        /// </summary>
        private int CountCurrentlyUsedItem(InventoryItem currentItem)
        {
            var counter = 0;
            foreach(var slot in this.craftingSlots){
                if(slot.InventoryItem != null && slot.InventoryItem.ItemType == currentItem.ItemType){
                    counter++;
                }
            }
            return counter;
        }

        /// <summary>
        /// Drops the old result nodes and builds one result slot for each recipe that a new
        /// AvailableRecipes reports as met by the input slots. The index is kept if it is still in
        /// range and reset to 0 if not; for example, index 2 with only 2 results becomes 0. With no
        /// results the index becomes -1 and Craft hides.
        /// </summary>
        private void CheckRecipe()
        {
            foreach(var slot in resultSlots){
                craftingNode.RemoveChild(slot.Node,true);
            }
            resultSlots = new List<CraftingSlot>();
            var recs = new AvailableRecipes();
            var metRecipes = recs.GetMetRecipes(craftingSlots);
            foreach(var recipe in metRecipes){
                AddResultSlot(recipe, recipe.ProductScale);
            }
            if(resultSlots.Count > 0){
                resultSlots[0].IsSelected = true;
                if(this.currentResultSlotIndex == -1){
                    this.currentResultSlotIndex = 0;
                }
                // Craft stays hidden while the browser is open; ExitButton_Click shows it again on
                // return.
                if(!this.recipesNode.Visible){
                    this.craftButton.Node.Visible = true;
                }
                if(this.currentResultSlotIndex >= this.resultSlots.Count){
                    this.currentResultSlotIndex = 0;
                }
                if(this.currentResultSlotIndex >= 0 && this.currentResultSlotIndex < this.resultSlots.Count){
                    this.resultSlots[currentResultSlotIndex].Node.Visible = true;
                }
            } else {
                this.currentResultSlotIndex = -1;
                craftButton.Node.Visible = false;
            }
            DetermineArrowsVisibility();
        }

        /// <summary>
        /// All result slots share the spot 355, 80 and start hidden. The product count label sits
        /// at 32, 32 inside the slot node, so it moves and hides with the slot.
        /// </summary>
        private void AddResultSlot(Recipe recipe, float scale = 1)
        {
            var resultItem = new InventoryItem();
            resultItem.ItemType = recipe.ProductType.ToString();
            var resultSlot = new CraftingSlot();
            resultSlot.InventoryItem = resultItem;
            resultSlot.IsSelected = true;
            resultSlot.X = 355;
            resultSlot.Y = 80;
            resultSlot.InventoryItem.Count = recipe.ProductCount;
            resultSlot.Draw(2,2);
            resultSlot.Recipe = recipe;
            resultSlot.Node.Visible = false;
            craftingNode.AddChild(resultSlot.Node,0);
            resultSlots.Add(resultSlot);
            var countLabel = MC.Curr.GetLabel(recipe.ProductCount.ToString(),30);
            countLabel.IsAntialiased = true;
            countLabel.PositionX = 32;
            countLabel.PositionY = 32;
            resultSlot.Node.AddChild(countLabel,121);
        }
    }
}
