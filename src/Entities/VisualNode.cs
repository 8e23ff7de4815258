using CocosSharp;
using Minecolony.Utils;
using System;

namespace Minecolony.Entities
{
    /// <summary>
    /// Holds a sprite and node with vertical bobbing and rotation settings. Disposing hands both
    /// back to the current world instead of just dropping them, and it does this at most once.
    /// </summary>
    public class VisualNode : IDisposable
    {
        [NonSerialized]
        public CCSprite Sprite;

        [NonSerialized]
        public CCNode Node;

        public int RotationDir;

        public float PositionY { get; internal set; }
        public float MaxPositionY { get; internal set; }
        public float MoveYSpeed { get; internal set; }
        public int MoveYDir { get; internal set; }
        public float Rotation { get; internal set; }
        public float RotationSpeed { get; internal set; }

        public float MaxRotation { get; internal set; }

        #region IDisposable Support

        /// <summary>
        /// Guards against repeated Dispose calls, which would otherwise hand the same sprite or
        /// node to the world more than once.
        /// </summary>
        private bool disposedValue = false; // To detect redundant calls

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                // Objects are handed back only on an explicit Dispose call; nulls are skipped so a
                // partly built instance can still be disposed.
                if (disposing)
                {
                    if (this.Sprite != null)
                    {
                        MC.Curr.World.PutSprite(this.Sprite);
                    }
                    if (this.Node != null)
                    {
                        MC.Curr.World.PutCCNode(this.Node);
                    }
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
    }
}
