/*
 * On-screen joystick: a pad sprite with a knob (pypec) that follows touches and slides back to the
 * middle once they end. Touch begin and move events set IsHolding and place the knob in the touch
 * direction, at most Radius minus PypecRadius from Center. Touch end clears IsHolding, and the
 * per-frame Activity callback then returns the knob. HorizontalRatio, VerticalRatio and Vector
 * report the knob's offset from Center, except that the ratios return stored values when
 * KeyboardControlled is set.
 */
using System;
using CocosSharp;
using Minecolony.Utils;

namespace Minecolony.Entities.Controller
{
    public class DPad
    {
        /// <summary>
        /// When true, the ratio getters return whatever their setters last stored instead of the
        /// knob offset. Touches still move the knob.
        /// </summary>
        public bool KeyboardControlled;
        /// <summary>
        /// Set by a touch inside the knob's reach and cleared when touches end. While it is true,
        /// Activity leaves the knob alone.
        /// </summary>
        public bool IsHolding;

        [NonSerialized]
        public CCSprite Sprite;

        private float horizontalRatio;
        private float verticalRatio;

        /// <summary>
        /// The knob stays within Radius minus this of Center. With Radius 60 that is 48.
        /// </summary>
        private float PypecRadius = 12;

        [NonSerialized]
        private CCNode node;

        [NonSerialized]
        private CCNode pypec;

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

        public float HorizontalRatio
        {
            get
            {
                // Knob offset as a percentage of Radius. With Radius 60 and the knob 30 right of
                // Center, this gives 50. The clamp keeps each axis at most 80 for Radius 60.
                return KeyboardControlled ? horizontalRatio : (pypec.Position.X - Center.X) / Radius * 100;
            }
            set
            {
                horizontalRatio = value;
            }
        }

        public float VerticalRatio
        {
            get
            {
                return KeyboardControlled ? verticalRatio : (pypec.Position.Y - Center.Y) / Radius * 100;
            }
            set
            {
                verticalRatio = value;
            }
        }

        public CCRect BoundingBox
        {
            get
            {
                return new CCRect(0, 0, Radius * 2, Radius * 2);
            }
        }

        public string SpriteFileName { get; set; }

        public float Radius { get; set; }

        public CCPoint Center
        {
            get
            {
                // Half of Radius on each axis, the same point where Draw places the pad sprite.
                return new CCPoint(Radius * .5f, Radius * .5f);
            }
        }

        public CCVector2 Vector
        {
            get
            {
                return new CCVector2(pypec.Position.X - Center.X, pypec.Position.Y - Center.Y);
            }
        }

        /// <summary>
        /// Seconds since the last touch event. Activity adds each frame's time, and every touch
        /// begin or move resets it to zero.
        /// </summary>
        public float UsedTimeout { get; internal set; }

        public DPad(string spriteFileName, float radius) 
        {
            SpriteFileName = spriteFileName;
            Radius = radius;

            // Draw removes every child of Node, so the knob is built only after it. Calling Draw
            // later detaches the knob as well.
            Draw();
            AddTouchListner();

            pypec = new CCNode();

            var pypecSprite = new CCSprite(
                        GameController.SpriteSheet.Frames.Find(i => i.TextureFilename == "dPadPypec.png"))
            {
                BlendFunc = CCBlendFunc.NonPremultiplied
            };//GRAPHIC

            pypec.AddChild(pypecSprite, 103);

            pypec.Position = Center;

            Node.AddChild(pypec);

            Node.Schedule(Activity);
        }

        /// <summary>
        /// Runs every frame. While the pad is not held, it moves the knob back toward Center by 4
        /// units per axis per frame, whatever the frame time, and stops at Center.
        /// </summary>
        private void Activity(float seconds)
        {
            try
            {
                if (!IsHolding)
                {
                    // centraliza o pypec
                    if (pypec.Position.X < Center.X)  pypec.PositionX = Math.Min(pypec.PositionX + 4, Center.X);
                    if (pypec.Position.X > Center.X)  pypec.PositionX = Math.Max(pypec.PositionX - 4, Center.X);

                    if (pypec.Position.Y < Center.Y)  pypec.PositionY = Math.Min(pypec.PositionY + 4, Center.Y);
                    if (pypec.Position.Y > Center.Y)  pypec.PositionY = Math.Max(pypec.PositionY - 4, Center.Y);
                }

                // acumula timeout
                UsedTimeout += seconds;
            }
            catch (Exception ex)
            {
                MC.Curr.ShowException(ex);
            }
        }

        private void AddTouchListner()
        {
            var touchListener = new CCEventListenerTouchAllAtOnce();

            // Began shares the Moved handler, so a first touch both checks for a grab and places
            // the knob.
            touchListener.OnTouchesBegan = HandleTouchesMoved;
            touchListener.OnTouchesMoved = HandleTouchesMoved;

            // Ending only clears IsHolding. The knob stays put until Activity pulls it back.
            touchListener.OnTouchesEnded = HandleTouchesEnded;

            Node.AddEventListener(touchListener);
        }

        internal void Draw()
        {
            try
            {
                Node.RemoveAllChildren(true);

                var padSprite = new CCSprite(
                    GameController.SpriteSheet.Frames.Find(i => i.TextureFilename == SpriteFileName))
                {
                    BlendFunc = CCBlendFunc.NonPremultiplied,
                    PositionX = Radius * .5f,
                    PositionY = Radius * .5f,
                };//GRAPHIC
                Node.AddChild(padSprite, 102);
            }
            catch (Exception ex)
            {
                MC.Curr.LogException(ex);
            }
        }

        private void HandleTouchesEnded(System.Collections.Generic.List<CCTouch> touches, CCEvent touchEvent)
        {
            IsHolding = false;
        }

        private void HandleTouchesMoved(System.Collections.Generic.List<CCTouch> touches, CCEvent touchEvent)
        {
            try
            {
                // The reset happens before the visibility check, so touches the pad ignores still
                // reset the timeout.
                UsedTimeout = 0;
                if (Node.Visible == false ||
                    MC.Curr.World.Inventory.CraftingUI.Node.Visible ||
                    MC.Curr.World.Inventory.StoveUI.Node.Visible)
                {
                    return;
                }

                if (touches.Count > 0)
                {
                    // Only the first touch counts. Subtracting the node's world position puts the
                    // point in the pad's own coordinates, where Center lives.
                    var l = touches[0].Location - Node.PositionWorldspace;

                    // A grab starts only inside the inner circle. Once IsHolding is set, touches
                    // outside it keep steering the knob.
                    if (CCPoint.Distance(Center, l) < Radius - PypecRadius)
                    {
                        IsHolding = true;
                    }

                    if (IsHolding)
                    {
                        var xDiference = l.X - Center.X;
                        // Atan2 gives the angle counterclockwise from +X. Subtracting 90 and
                        // negating turns it into degrees clockwise from +Y, the direction of the
                        // (0, distance) vector passed to RotateVector. A touch straight right
                        // gives (0 − 90) × −1 = 90, and a touch straight up gives 0.
                        var rotation = (CCMathHelper.ToDegrees((float)Math.Atan2((l.Y - Center.Y), xDiference)) - 90) * -1;

                        var distance = CCPoint.Distance(Center, l);

                        // With Radius 60, a touch 100 from Center clamps the distance to 48.
                        if (distance > Radius - PypecRadius)
                        {
                            distance = Radius - PypecRadius;
                        }

                        var v = new CCVector2(0, distance);

                        VectorHelpers.RotateVector(ref v, rotation);

                        pypec.Position = new CCPoint(Center.X + v.X, Center.Y + v.Y);
                    }
                }
            }
            catch (Exception ex)
            {
                MC.Curr.LogException(ex);
            }
        }
    }
}
