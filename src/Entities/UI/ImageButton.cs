/*
 * Shows a clickable image, with an optional framed background, inside a CCNode that is created on
 * first use. Both constructors store the size, color and flags, then call Draw. Draw rebuilds the
 * node's children: a draw node at z 0, plus a sprite from the game's sprite sheet, centered and
 * optionally mirrored. A touch listener raises Click when the first touch falls inside the
 * button's rectangle, after that rectangle is moved into world space. Changes to IsSelected or the
 * other properties show only after Draw runs again.
 */
using System;
using System.Collections.Generic;
using CocosSharp;
using Minecolony.Utils;

namespace Minecolony.Entities.UI
{
    public class ImageButton
    {
        #region Fields

        /// <summary>
        /// Backing field for Node, filled on first access.
        /// </summary>
        [NonSerialized]
        CCNode node;

        [NonSerialized]
        public CCSprite Sprite;

        public bool DrawBackground;

        #endregion


        #region Properties

        /// <summary>
        /// Creates the node once and returns the same instance afterwards, so the children Draw
        /// adds and the touch listener stay attached to one node.
        /// </summary>
        public CCNode Node
        {
            get
            {
                if (node == null)
                    node = new CCNode();

                return node;
            }
        }

        #endregion


        #region Events

        /// <summary>
        /// A local rectangle starting at the origin; the touch handler moves it to world space. For
        /// example, a 100x50 button whose node sits at world (200,30) covers x 200–300 and y 30–80.
        /// </summary>
        public CCRect BoundingBox
        {
            get { return new CCRect(0, 0, this.Width, this.Height); }
        }

        /// <summary>
        /// Raises Click only when at least one handler is attached.
        /// </summary>
        protected virtual void OnClick(EventArgs e)
        {
            if (Click != null)
            {
                Click(this, e);
            }
        }
        public event ClickEventHandler Click;

        public string SpriteFileName { get; set; }

        public bool IsSelected { get; set; }

        public float Width { get; set; }

        public float Height { get; set; }

        public CCColor4B Color { get; set; }

        public bool FlipHorizontal { get; set; }


        #endregion

        #region Constructors

        public ImageButton(string spriteFileName, float width, float height, bool drawBackground = false, bool flipHorizontal = false)
        {
            this.DrawBackground = drawBackground;
            this.FlipHorizontal = flipHorizontal;
            this.SpriteFileName = spriteFileName;
            this.Width = width;
            this.Height = height;
            this.Color = new CCColor4B(20, 20, 20, 100);

            // Draw reads Width, Height, Color, the flags and SpriteFileName, so it runs only after
            // all of them are assigned.
            this.Draw();

            this.AddTouchListner();
        }

        void AddTouchListner()
        {
            var touchListener = new CCEventListenerTouchAllAtOnce();
            touchListener.OnTouchesBegan = HandleTouchesBegan;
            this.Node.AddEventListener(touchListener);
        }

        /// <summary>
        /// Same as the other constructor, except the caller supplies the background fill color
        /// instead of the default (20,20,20) at alpha 100.
        /// </summary>
        public ImageButton(string spriteFileName, float width, float height, CCColor4B color, bool drawBackground = false, bool flipHorizontal = false)
        {
            this.DrawBackground = drawBackground;
            this.FlipHorizontal = flipHorizontal;
            this.SpriteFileName = spriteFileName;
            this.Width = width;
            this.Height = height;
            this.Color = color;

            this.Draw();

            this.AddTouchListner();
        }

        /// <summary>
        /// Removing every child first keeps repeated calls from stacking extra sprites and frames.
        /// Any exception is logged and swallowed, which can leave the node partly built.
        /// </summary>
        internal void Draw()
        {
            try
            {
                Node.RemoveAllChildren(true);

                var drawNode = new CCDrawNode();
                if (DrawBackground)
                {
                    // The outline is orange when selected and light gray otherwise; no frame is
                    // drawn at all unless DrawBackground is set.
                    if (IsSelected)
                        drawNode.DrawRect(new CCRect(0, 0, Width, Height), Color, 1, new CCColor4B(255, 110, 0, 100));
                    else
                        drawNode.DrawRect(new CCRect(0, 0, Width, Height), Color, 1, new CCColor4B(200, 200, 200, 100));
                }
                Node.AddChild(drawNode, 0);

                // Frames are matched by exact TextureFilename, and the first match wins.
                var spriteFrame = GameController.SpriteSheet.Frames.Find((CCSpriteFrame i) => { return i.TextureFilename == SpriteFileName; });

                var sprite = new CCSprite(spriteFrame);

                sprite.BlendFunc = CCBlendFunc.AlphaBlend;

                // Puts the sprite's position at the middle of the button area, e.g. (50,25) for a
                // 100x50 button.
                sprite.PositionX = Width * .5f;
                sprite.PositionY = Height * .5f;

                // Negating ScaleX mirrors the sprite around its position, which is the center.
                if (FlipHorizontal)
                    sprite.ScaleX *= -1;

                // z 102 keeps the sprite above the background draw node at z 0.
                Node.AddChild(sprite, 102);
            }
            catch (Exception ex)
            {
                MC.Curr.LogException(ex);
            }
        }

        void HandleTouchesBegan(List<CCTouch> touches, CCEvent touchEvent)
        {
            try
            {
                // The listener stays registered while the node is hidden, so this check stops
                // hidden buttons from reacting.
                if (!Node.Visible)
                    return;

                if (touches.Count > 0)
                {
                    // Only the first touch in the batch is tested.
                    var touch = touches[0];

                    var boundingBox = BoundingBox;
                    boundingBox.Origin += Node.PositionWorldspace;

                    if (boundingBox.ContainsPoint(touch.Location))
                    {
                        OnClick(System.EventArgs.Empty);
                    }
                }
            }
            catch (Exception ex)
            {
                MC.Curr.LogException(ex);
            }
        }

        #endregion
    }
}
