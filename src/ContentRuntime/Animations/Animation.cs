using CocosSharp;
using Minecolony.ContentLoading.Animations;
using System;
using System.Collections.Generic;

namespace Minecolony.ContentRuntime.Animations
{
    /// <summary>
    /// A named, looping sequence of frames built from an AnimationChainSave. Frame rectangles are
    /// in pixels on the sprite sheet, as the sprite's TextureRectInPixels expects.
    /// </summary>
    [Serializable()]
    public class Animation
    {
        public string Name { get; set; }

        public List<AnimationFrame> Frames { get; set; } = new List<AnimationFrame>();

        /// <summary>
        /// The frame last returned by GetAnimationFrameAtTime, null until it is first called.
        /// </summary>
        public AnimationFrame CurrentFrame { get; private set; }

        /// <summary>
        /// The sum of the frame durations.
        /// </summary>
        public TimeSpan Duration
        {
            get
            {
                long ticks = 0;
                foreach (AnimationFrame frame in this.Frames)
                {
                    ticks += frame.Duration.Ticks;
                }
                return TimeSpan.FromTicks(ticks);
            }
        }

        public static Animation FromAnimationSave(AnimationChainSave animationSave)
        {
            Animation animation = new Animation();
            animation.Name = animationSave.Name;

            if (animationSave.Frames != null)
            {
                foreach (AnimationFrameSave frameSave in animationSave.Frames)
                {
                    AnimationFrame frame = new AnimationFrame();
                    frame.FrameNumber = animation.Frames.Count;
                    // Left/Top/Right/Bottom are pixel coordinates on the sheet, top-left origin.
                    frame.SourceRectangle = new CCRect(
                        frameSave.LeftCoordinate,
                        frameSave.TopCoordinate,
                        frameSave.RightCoordinate - frameSave.LeftCoordinate,
                        frameSave.BottomCoordinate - frameSave.TopCoordinate);
                    frame.Duration = TimeSpan.FromSeconds(frameSave.FrameLength);
                    frame.FlipHorizontal = frameSave.FlipHorizontal;
                    frame.HandPositionX = frameSave.HandPositionX;
                    frame.HandPositionY = frameSave.HandPositionY;
                    animation.Frames.Add(frame);
                }
            }

            return animation;
        }

        /// <summary>
        /// The frame shown at the given time into the animation, which loops over Duration; null
        /// when there are no frames. The result is also kept in CurrentFrame.
        /// </summary>
        public AnimationFrame GetAnimationFrameAtTime(TimeSpan timeSpan)
        {
            AnimationFrame result = null;
            long durationTicks = this.Duration.Ticks;

            if (this.Frames.Count > 0)
            {
                // The last frame is the answer when the frames have no length or rounding leaves
                // the time at the very end.
                result = this.Frames[this.Frames.Count - 1];

                if (durationTicks > 0)
                {
                    long ticks = timeSpan.Ticks % durationTicks;
                    if (ticks < 0)
                    {
                        ticks += durationTicks;
                    }

                    long frameEnd = 0;
                    foreach (AnimationFrame frame in this.Frames)
                    {
                        frameEnd += frame.Duration.Ticks;
                        if (ticks < frameEnd)
                        {
                            result = frame;
                            break;
                        }
                    }
                }
            }

            this.CurrentFrame = result;
            return result;
        }

        public CCRect GetRectangleAtTime(AnimationFrame frame)
        {
            if (frame == null)
            {
                return new CCRect(0, 0, 0, 0);
            }
            return frame.SourceRectangle;
        }

        public bool GetIfFlippedHorizontallyAtTime(AnimationFrame frame)
        {
            return frame != null && frame.FlipHorizontal;
        }
    }
}
