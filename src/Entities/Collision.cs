/*
 * An axis-aligned box for one solid cell, given by its lower-left corner and size. It also carries
 * the open-face flags and the cell index that MapCollisions assigns to it.
 */
using CocosSharp;
using System;
using System.Xml.Serialization;

namespace Minecolony.Entities
{
    [Serializable()]
    public class Collision : IDisposable
    {
        /// <summary>
        /// Filled in by MapCollisions.CalculateReposition. Each set flag marks a face with no
        /// neighbouring box.
        /// </summary>
        public Directions Directions;

        public int locX;
        public int locY;
        public float Left;
        public float Bottom;
        public float Width;
        public float Height;

        public float CenterX => Left + (Width / 2);
        public float CenterY => Bottom + (Height / 2);

        /// <summary>
        /// Edges are inclusive, so a point exactly on a border counts as inside.
        /// </summary>
        public bool ContainsPoint(float x, float y)
        {
            return
                x >= this.Left &&
                y >= this.Bottom &&
                x <= this.Left + this.Width &&
                y <= this.Bottom + this.Height;
        }

        public CCRect ToRect()
        {
            return new CCRect(Left, Bottom, Width, Height);
        }

        #region IDisposable Support
        private bool disposedValue = false;
        /// <summary>
        /// Stays -1 until MapCollisions sets it to the cell's slot in collisionsMap.
        /// </summary>
        public int mapIndex = -1;

        /// <summary>
        /// This only marks the object as disposed; there is nothing else to release.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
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
