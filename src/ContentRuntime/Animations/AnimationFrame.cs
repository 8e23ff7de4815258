/*
 * The runtime form of one animation frame: its number, source rectangle, display duration,
 * horizontal flip and hand position.
 */
using CocosSharp;
using System;

namespace Minecolony.ContentRuntime.Animations
{
    [Serializable()]
    public class AnimationFrame
    {
        public int FrameNumber { get; set; }

        public CCRect SourceRectangle { get; set; }

        public TimeSpan Duration { get; set; }

        public bool FlipHorizontal { get; set; }

        public float HandPositionX { get; set; }

        public float HandPositionY { get; set; }
    }
}
