/*
 * Draws one 64-by-64 inventory or crafting slot: a bordered square, the item's entity sprite, an
 * optional durability bar and a count label. Draw rebuilds everything from the current properties,
 * creating a fresh entity instance by reflection from InventoryItem.ItemType, so the stored item's
 * own entity is never put on screen. DrawWithEntity draws the slot and then overlays a faded
 * preview of a given type. The border, drawn with drawNode, and labelNode are reused across
 * redraws instead of being recreated.
 */
using System;
using CocosSharp;
using System.Reflection;
using Minecolony.Utils;

namespace Minecolony.Entities.UI
{
    public class CraftingSlot
    {
        [NonSerialized]
        private CCNode node;

        public CCNode Node
        {
            get
            {
                if (node == null)
                {
                    node = new CCNode();
                }
                return node;
            }
        }

        /// <summary>
        /// Holds the count label; Draw detaches it along with every other child, and only
        /// UpdateLabel adds it back.
        /// </summary>
        private CCNode labelNode;

        
        public CraftingSlot()
        {
            labelNode = new CCNode();
            Node.AddChild(labelNode, 121);
        }



        /// <summary>
        /// Fixed at 64x64, which matches the drawn square only at Draw's default scale of 2.
        /// </summary>
        public CCRect BoundingBox { get { return new CCRect(0f, 0f, 64f, 64f); } }
        public InventoryItem InventoryItem { get; set; }
        public float X { get; set; }
        public float Y { get; set; }
        public bool IsSelected { get; internal set; }
        public Recipe Recipe { get; set; }
        public float GreenBar { get; internal set; }

        /// <summary>
        /// When false, counts are never shown, even for stacks larger than one.
        /// </summary>
        public bool ShowCount = true;

        [NonSerialized]
        private CCDrawNode drawNode = new CCDrawNode();

        /// <summary>
        /// Draws the slot first, which clears all children, then adds a product preview at 70 of
        /// 255 opacity, centred at (32,32) in the default 64-pixel square.
        /// </summary>
        internal void DrawWithEntity(Type type)
        {
            Draw();

            // CreateInstance takes the executing assembly's name and the type's full name and
            // returns a handle that Unwrap turns into the object; the type needs a public
            // parameterless constructor.
            var obj = Activator.CreateInstance(Assembly.GetExecutingAssembly().GetName().Name, type.ToString());
            GameEntity entity = (GameEntity)obj.Unwrap();

            entity.Sprite.Opacity = 70;
            entity.Sprite.PositionX = 32f;
            entity.Sprite.PositionY = 32f;
            Node.AddChild(entity.Sprite);
        }

        internal void Draw(float scale = 2f, float borderWidth = 2.0f)
        {
            try
            {
                // Passing false detaches children without cleaning them up, so drawNode and
                // labelNode stay usable when they are added back.
                Node.RemoveAllChildren(false);
                drawNode.Clear();

                Node.PositionX = X;
                Node.PositionY = Y;

                // With the default scale of 2, the square is 32*2 = 64 pixels on each side.
                float height = 32f * scale;
                float width = 32f * scale;

                if (IsSelected)
                {
                    drawNode.DrawRect(new CCRect(0f, 0f, width, height), new CCColor4B(20, 20, 20, 0), borderWidth, new CCColor4B(255, 110, 0, 100));
                }
                else
                {
                    drawNode.DrawRect(new CCRect(0f, 0f, width, height), new CCColor4B(20, 20, 20, 0), borderWidth, new CCColor4B(200, 200, 200, 100));
                }

                Node.AddChild(drawNode);
                
                if (this.InventoryItem != null && !string.IsNullOrEmpty(this.InventoryItem.ItemType))
                {
                    InventoryItem item = new InventoryItem();
                    // ItemType must be a full type name from this assembly that derives from
                    // GameEntity, or the cast or the creation fails and the exception is logged.
                    var obj = Activator.CreateInstance(Assembly.GetExecutingAssembly().GetName().Name, this.InventoryItem.ItemType);
                    item.Entity = (GameEntity)obj.Unwrap();

                    item.Entity.Initialize();

                    item.Entity.ApplyPhysics = false;

                    // Sprites larger than 35 pixels in either dimension are shrunk to 0.4*scale,
                    // which is 0.8 at the default scale, and positioned on the sprite itself.
                    if(item.Entity.Sprite.ContentSize.Width > 35f || item.Entity.Sprite.ContentSize.Height > 35f)
                    {
                        item.Entity.Sprite.AnchorPoint = new CCPoint(0.5f, 0.5f);
                        item.Entity.Sprite.PositionX = item.Entity.Sprite.ContentSize.Width * (0.5f * scale);
                        item.Entity.Sprite.PositionY = item.Entity.Sprite.ContentSize.Height / 2f * ( 0.5f * scale );
                        item.Entity.Sprite.Scale = 0.4f * scale;
                    }
                    else
                    {
                        // Small sprites are enlarged to 0.85*scale, which is 1.7 by default, and
                        // their node is placed at 16*scale, which is 32, the centre of the default
                        // square.
                        item.Entity.Sprite.Scale = 0.85f * scale;
                        item.Entity.Sprite.AnchorPoint = new CCPoint(0.5f, 0.5f);
                        item.Entity.Node.PositionX = 16f * scale;
                        item.Entity.Node.PositionY = 16f * scale;
                    }

                    // A z-order of 100 keeps the item above the border and below the count label
                    // at 121.
                    Node.AddChild(item.Entity.Node, 100);
                }

                UpdateGreenBar();
                UpdateLabel();
            }
            catch (Exception e)
            {
                MC.Curr.LogException(e);

            }
        }

        private void UpdateGreenBar()
        {
            // The bar is drawn only for values strictly between 0 and 1, so both an empty bar and
            // a full bar are hidden; at 0.25 or below it turns red.
            if (GreenBar > 0f && GreenBar < 1f)
            {
                var barColor = new CCColor4B(0, 200, 0, 150);
                if(GreenBar <= 0.25f )
                {
                    barColor = new CCColor4B(200, 0, 0, 150);
                }

                // The bar ends at GreenBar*60 pixels, so a value of 0.5 draws from x=2 to x=30 at
                // y=4.
                drawNode.DrawLine(new CCPoint(2, 4), new CCPoint(GreenBar * 60f, 4), 2, barColor);
            }
        }

        public void UpdateLabel()
        {
            // Counts of 0 or 1 show no label, and because Draw has already detached labelNode, any
            // earlier count disappears.
            if (this.ShowCount && this.InventoryItem != null && this.InventoryItem.Count > 1)
            {
                labelNode.RemoveAllChildren(false);

                var label = MC.Curr.GetLabel(this.InventoryItem.Count.ToString(), 30);
                label.IsAntialiased = true;
                label.PositionX = 32f;
                label.PositionY = 32f;

                labelNode.AddChild(label);
                // Re-attaches labelNode at z-order 121 so the count draws above the item sprite.
                Node.AddChild(labelNode, 121);
            }
        }
    }
}
