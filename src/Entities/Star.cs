/*
 * Draws one twinkling star as three stacked translucent circles. Each star keeps its own
 * brightness, which drifts up or down by a fixed step on every Update call and reverses at a
 * per-star limit. The owner sets X, Y and Radius and calls Update once per frame with the current
 * sunlight level and the shared draw node, so stars fade out as sunlight rises.
 */
using CocosSharp;
using System;

namespace Minecolony.Entities
{
    public class Star
    {
        public float X { get; set; }
        public float Y { get; set; }
        private float currentStarLight;
        private float initialStarLight;
        private float maxStarLight;
        /// <summary>
        /// Step direction for the brightness: positive rises, negative falls, and zero leaves the
        /// brightness fixed because negating zero changes nothing.
        /// </summary>
        private int dir;
        public int Radius;

        public Star()
        {
            this.initialStarLight = 50f;
            // The twinkle amplitude, so brightness swings within 50 ± this value.
            this.maxStarLight = CCRandom.GetRandomInt(25, 100);
            this.currentStarLight = this.initialStarLight;
            this.dir = CCRandom.GetRandomInt(-1, 1);
        }

        internal void Update(byte sunLightValue, CCDrawNode drawNode)
        {
            // More sunlight gives a lower alpha for the core, e.g. sunLightValue 200 gives alpha
            // 55.
            float val = 255 - sunLightValue;
            if (this.dir > 0)
            {
                this.currentStarLight += 20f;
            }
            else if (this.dir < 0)
            {
                this.currentStarLight -= 20f;
            }

            // The flip happens only after a bound is passed, so brightness can overshoot by up to
            // one step; with a limit of 40 (bounds 10..90), 50→70→90→110 flips at 110.
            if (this.currentStarLight > this.initialStarLight + this.maxStarLight ||
                this.currentStarLight < this.initialStarLight - this.maxStarLight)
            {
                this.dir = -this.dir;
            }

            if (val > 255)
            {
                val = 255;
            }
            else if (val < 0)
            {
                val = 0;
            }

            // Base grey of 115 plus the current brightness, e.g. 50 gives 165; the clamp keeps the
            // cast to byte in range.
            int t = (int)(115 + this.currentStarLight);
            if (t > 255)
            {
                t = 255;
            }
            else if (t < 0)
            {
                t = 0;
            }


            var t2 = (byte)t;

            //inner core
            Byte redInner = t2;
            Byte greenInner = t2;
            Byte blueInner = t2;
            Byte alphaInner = (byte)val;
            CCColor4B colorInner = new CCColor4B(redInner, greenInner, blueInner, alphaInner);
            colorInner.R = redInner;
            colorInner.G = greenInner;
            colorInner.B = blueInner;
            colorInner.A = alphaInner;

            //middle
            Byte redMiddle = t2;
            Byte greenMiddle = t2;
            Byte blueMiddle = t2;
            Byte alphaMiddle = (byte)30;
            CCColor4B colorMiddle = new CCColor4B(redMiddle, greenMiddle, blueMiddle, alphaMiddle);

            //outer
            Byte redOuter = t2;
            Byte greenOuter = t2;
            Byte blueOuter = t2;
            Byte alphaOuter = (byte)10;
            CCColor4B colorOuter = new CCColor4B(redOuter, greenOuter, blueOuter, alphaOuter);

            // Circles are drawn largest first so the smaller, more opaque ones sit on top, forming
            // a halo around the core.
            drawNode.DrawSolidCircle(new CCPoint(X, Y), Radius * 3, colorOuter);
            drawNode.DrawSolidCircle(new CCPoint(X, Y), Radius * 2, colorMiddle);
            drawNode.DrawSolidCircle(new CCPoint(X, Y), Radius, colorInner);
        }
    }
}
