/*
 * A rectangular, touchable button drawn on a CocosSharp node: a filled rectangle with a centred
 * caption label. The constructors set size, font and colour, draw once, then register a touch
 * listener on the same node. A touch inside the rectangle, offset to the node's world position,
 * raises the Click event. Changing IsSelected or other properties changes nothing on screen until
 * Draw is called again.
 */
using CocosSharp;
using Minecolony.Utils;
using System;
using System.Collections.Generic;

namespace Minecolony.Entities.UI
{
    public class Button
    {
        [NonSerialized]
        private CCNode node;

        /// <summary>
        /// Created lazily on first access, so Draw and AddTouchListner can use it during
        /// construction without any separate setup step.
        /// </summary>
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
        /// Expressed in local coordinates from (0,0); the touch handler shifts it to world space
        /// before testing.
        /// </summary>
        public CCRect BoundingBox { get { return new CCRect(0f, 0f, Width, Height); } }
        public string Caption { get; set; }
        public bool IsSelected { get; set; }
        public float Width { get; set; }
        public float Height { get; set; }
        public CCColor4B Color { get; set; }
        public float FontSize { get; set; }

        public Button(string caption, float width, float height, float fontSize)
        {
            FontSize = fontSize;
            Caption = caption;
            Width = width;
            Height = height;

            // The fill colour defaults to a dark, half-transparent grey when no colour is passed
            // in.
            Color = new CCColor4B(20, 20, 20, 100);
            Draw();
            AddTouchListner();
        }

        private void AddTouchListner()
        {
            var listener = new CCEventListenerTouchAllAtOnce();
            listener.OnTouchesBegan = HandleTouchesBegan;

            Node.AddEventListener(listener);
        }

        public Button(string caption, float width, float height, float fontSize, CCColor4B color)
        {
            FontSize = fontSize;
            Caption = caption;
            Width = width;
            Height = height;
            Color = color;
            Draw();

            AddTouchListner();
            
        }

        internal void Draw()
        {
            try
            {
                // Clears the old rectangle and label so a redraw never stacks duplicates on top of
                // them.
                Node.RemoveAllChildren(true);

                CCDrawNode drawNode = new CCDrawNode();

                

                // Selection only changes the border colour (orange versus light grey); the fill
                // stays Color.
                if (IsSelected)
                {
                    drawNode.DrawRect(new CCRect(0f, 0f, Width, Height), Color, 1f, new CCColor4B(255, 110, 0, 100));
                }
                else
                {
                    drawNode.DrawRect(new CCRect(0f, 0f, Width, Height), Color, 1f, new CCColor4B(200, 200, 200, 100));
                }
                
                Node.AddChild(drawNode);

                // The font size is truncated before adding 3, so a FontSize of 20.7 gives a label
                // of size 23.
                var label = MC.Curr.GetLabel(Caption, ((int)FontSize) + 3);

                label.IsAntialiased = true;

                label.HorizontalAlignment = CCTextAlignment.Center;
                label.PositionX = Width * 0.5f;
                label.PositionY = Height * 0.5f;

                // A z-order of 102 keeps the label above the rectangle, which is added with the
                // default order.
                Node.AddChild(label, 102);
            }
            catch (Exception e)
            {
                MC.Curr.LogException(e);
            }

            

        }

        private void HandleTouchesBegan(List<CCTouch> touches, CCEvent touchEvent)
        {
            try
            {
                // Checks only this node's own Visible flag, so a hidden button ignores touches.
                if (!Node.Visible)
                {
                    return;
                }
                if (touches.Count > 0)
                {
                    // Only the first touch is tested, even when several begin at once.
                    var touch = touches[0];
                    var touchedRectangle = BoundingBox;
                    touchedRectangle.Origin += Node.PositionWorldspace;
                    if (touchedRectangle.ContainsPoint(touch.Location))
                    {
                        OnClick(EventArgs.Empty);
                    }
                }
                
            }
            catch(Exception e)
            {
                MC.Curr.LogException(e);
            }
        }

        public event ClickEventHandler Click;

        /// <summary>
        /// Raises Click with this button as the sender, and does nothing when no handler is
        /// attached.
        /// </summary>
        protected virtual void OnClick(EventArgs e)
        {
            if (Click != null)
            {
                Click(this, e);
            }
        }
    }
}
