/*
 * Builds collision boxes for one chunk and resolves entities against them. PopulateFrom scans
 * every cell and makes a box for each solid one. It stores each box both in a list and in a
 * row-major array indexed by cell, then uses the array to give each box flags for the faces that
 * have no neighbour. Boxes whose flags equal Directions.None are then dropped from the list.
 * PerformCollisionAgainst later pushes an entity out of each box it overlaps along one flagged
 * face. The Chunk field must be set before PopulateFrom runs, and Dispose releases what
 * PopulateFrom built.
 */
using System;
using System.Collections.Generic;
using Minecolony.Utils;
using CocosSharp;
using System.Linq;
using System.Xml.Serialization;

namespace Minecolony.Entities
{
    [Serializable()]
    public class MapCollisions : IDisposable
    {
        /// <summary>
        /// The node is excluded from serialization; the Node getter recreates it on first use, and
        /// so also after deserialization.
        /// </summary>
        [NonSerialized]
        CCNode node;
        public CCNode Node
        {
            get
            {
                if (node == null) node = new CCNode();
                return node;
            }
        }

        public MapCollisions()
        {
        }

        /// <summary>
        /// Must be assigned before PopulateFrom. The tile lookup and CalculateReposition read this
        /// field, not the chunk passed in.
        /// </summary>
        public Chunk Chunk;


        /// <summary>
        /// Boxes in scan order, columns first and then rows within each column. GetFirstAfter
        /// binary-searches this list by Left, so it relies on that order.
        /// </summary>
        public List<Collision> collisions;
        /// <summary>
        /// One slot per cell at GetIndex(x, y), null where there is no box. Boxes removed from the
        /// list stay here, so neighbour checks still see them.
        /// </summary>
        public Collision[] collisionsMap;

        /// <summary>
        /// Rebuilds both collections from scratch on each call. Exceptions are logged and
        /// swallowed, and the returned flag comes from the sampling in the finally block.
        /// </summary>
        public bool PopulateFrom(Chunk chunk)
        {
            bool perfectMatch = false;
            try
            {
                if (chunk.Map == null)
                {
                    // The finally block still runs after this, but it cannot change the false
                    // already being returned. The collections from any earlier call are left as
                    // they were.
                    return false;
                }
                Node.RemoveAllChildren(false);
                collisions = new List<Collision>();
                collisionsMap = new Collision[World.CHUNK_SIZE_X * World.CHUNK_SIZE_Y];


                Tile workTile = null;
                for (int x = 0; x < World.CHUNK_SIZE_X; x++)
                {
                    for (int y = 0; y < World.CHUNK_SIZE_Y; y++)
                    {
                        int i = GetIndex(x, y);
                        // A cell is a candidate when it is flagged in solidVoidMap or has a
                        // nonzero Map entry. It becomes a box only if the world has a tile there
                        // and the tile is solid or the cell is void-flagged.
                        if (chunk.solidVoidMap[x, y] || chunk.Map[i] != 0)
                        {
                            workTile = MC.Curr.World.GetTileAt(this.Chunk.GetWorldX(x), y);
                            if (workTile != null)
                            {
                                if (workTile.IsSolid || chunk.solidVoidMap[x, y])
                                {

                                    // Centres sit on block multiples, so the box starts half a
                                    // block lower and further left. For example, with BLOCK_SIZE
                                    // 16, world column 3 and the node at 0: centre 48, left 40, so
                                    // the box spans 40 to 56.
                                    float centerX = chunk.GetWorldX(x) * Chunk.BLOCK_SIZE + chunk.Node.PositionX;
                                    float centerY = y * Chunk.BLOCK_SIZE + chunk.Node.PositionY;
                                    float left = centerX - (Chunk.BLOCK_SIZE / 2);
                                    float bottom = centerY - (Chunk.BLOCK_SIZE / 2);
                                    Collision raw = new Collision
                                    {
                                        Left = left,
                                        Bottom = bottom,
                                        Width = Chunk.BLOCK_SIZE,
                                        Height = Chunk.BLOCK_SIZE,
                                        locX = workTile.worldX,
                                        locY = y,
                                        mapIndex = GetIndex(x, y)
                                    };
                                    collisions.Add(raw);
                                    collisionsMap[raw.mapIndex] = raw;
                                }
                            }
                        }
                    }
                }

                // This runs only after the full scan, so every neighbour is already in
                // collisionsMap when the face flags are worked out.
                for (int i = 0; i < collisions.Count; i++)
                {
                    var col = collisions[i];
                    CalculateReposition(ref col);
                }

                if (collisions != null)
                {
                    // Walking back to front keeps the indices that have not yet been visited valid
                    // as entries are removed.
                    for (int i = collisions.Count - 1; i > -1; i--)
                    {
                        if (collisions[i] != null && collisions[i].Directions == Directions.None)
                        {
                            collisions.RemoveAt(i);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                MC.Curr.LogException(ex);
            }
            finally
            {
                // This samples one diagonal, column i at row i + 1, while that row is inside the
                // chunk, and counts the empty slots.
                int xIndex = 0;
                int nullCountX = 0;
                int nullTotalX = 0;
                if (collisionsMap != null)
                {
                    for (int i = 0; i < World.CHUNK_SIZE_X; i++)
                    {
                        xIndex += 1;
                        if (xIndex < World.CHUNK_SIZE_Y)
                        {
                            nullTotalX++;
                            int s = GetIndex(i, xIndex);
                            if (collisionsMap[s] == null)
                            {
                                nullCountX++;
                            }
                        }
                    }
                }
                // For example, 19 empty slots out of 20 gives 95%, which still counts as a match;
                // 20 out of 20 gives 100%, which does not.
                float percentageX = (float)nullCountX / (float)nullTotalX * 100f;

                if (percentageX <= 95)
                {
                    perfectMatch = true;
                }
            }
            return perfectMatch;
        }

        /// <summary>
        /// Starts from 15 with four bits set, then clears 4 for a left neighbour, 8 for a right one,
        /// 2 for one below and 1 for one above. Left and bottom neighbours give 15 - 4 - 2 = 9.
        /// </summary>
        private void CalculateReposition(ref Collision col)
        {
            try
            {
                if (this.Chunk == null || col == null) return;
                int x = this.Chunk.GetLocalX(col.locX);
                // In the first and last column, the left and right checks are skipped, so those
                // boxes keep both horizontal flags.
                bool isEdge = x == 0 || x == World.CHUNK_SIZE_X - 1;
                int renderVal = 15;
                //Is there a tile to the left side?
                if (!isEdge && HasCollisionAt(col, Direction.Left))
                {
                    renderVal -= 4;
                }

                if (!isEdge && HasCollisionAt(col, Direction.Right))
                {
                    renderVal -= 8;
                }

                // Vertical checks always run; HasCollisionAt treats indices outside the array as
                // having no neighbour.
                if (HasCollisionAt(col, Direction.Bottom))
                {
                    renderVal -= 2;
                }

                if (HasCollisionAt(col, Direction.Top))
                {
                    renderVal -= 1;
                }

                col.Directions = (Directions)renderVal;
            }
            catch (Exception ex)
            {
                MC.Curr.LogException(ex);
            }
        }

        /// <summary>
        /// Binary search that returns the index of the first box whose Left is greater than value.
        /// It returns the count when every Left is at most value, and 0 on an empty list. For
        /// example, with Lefts 0, 16 and 32 and value 16: r narrows from 2 to 1, then
        /// collisions[1].Left &lt;= 16 returns 2.
        /// </summary>
        private int GetFirstAfter(float value)
        {
            try
            {
                int l = 0;
                int r = collisions.Count;
                if (l == r)
                {
                    return l;
                }
                r--;
                int m = 0;
                int safety = 0;
                do
                {
                    m = ((l + r) >> 1);
                    // Once the range is down to one or two entries, the answer is read directly
                    // from the two ends.
                    if ((r - l) >= 0 && (r - l) < 2)
                    {
                        if ((r) >= 0 && (r) < (collisions.Count) && collisions[(r)].Left <= value)
                        {
                            return (r) + 1;
                        }
                        else if ((l) >= 0 && (l) < (collisions.Count) && collisions[(l)].Left <= value)
                        {
                            return (l) + 1;
                        }
                        else if ((l) >= 0 && (l) < (collisions.Count) && collisions[(l)].Left > value)
                        {
                            return l;
                        }
                    }

                    if (m < (collisions.Count) && collisions[m].Left >= value)
                    {
                        r = m;
                    }
                    else if (m < (collisions.Count)
                             && collisions[m].Left < value)
                    {
                        l = m;
                    }
                    // The loop is capped at 11 passes. If no answer is reached within that, or an
                    // exception is swallowed, the method falls through to return 0.
                    safety++;
                } while (safety <= 10);
            }
            catch (Exception)
            {

            }
            return 0;
        }

        /// <summary>
        /// Moves one cell in the array. A vertical step is a whole row of CHUNK_SIZE_X: with 32,
        /// index 67 has 35 below it and 99 above it.
        /// </summary>
        private bool HasCollisionAt(Collision c, Direction dir)
        {
            int i = c.mapIndex;
            switch (dir)
            {
                case Direction.Bottom:
                    i -= World.CHUNK_SIZE_X;
                    break;
                case Direction.Left:
                    i--;
                    break;
                case Direction.Right:
                    i++;
                    break;
                case Direction.Top:
                    i += World.CHUNK_SIZE_X;
                    break;
            }

            // An unchanged index means an unhandled direction; an index below the first row or
            // above the last counts as no neighbour.
            if (i == c.mapIndex || i < 0 || i >= collisionsMap.Length)
            {
                return false;
            }

            if (collisionsMap[i] != null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Widens the range by half a block on the left and a full block on the right, then finds
        /// the list positions bounding it. Both outputs are 0 if the search throws.
        /// </summary>
        private void GetIndicesBetween(float leftX, float rightX, out int leftIndex, out int rightIndex)
        {
            float xLeft = (Chunk.BLOCK_SIZE * ((int)leftX / Chunk.BLOCK_SIZE)) - (Chunk.BLOCK_SIZE / 2);
            float xRight = (Chunk.BLOCK_SIZE * ((int)rightX / Chunk.BLOCK_SIZE)) + (Chunk.BLOCK_SIZE);


            try
            {
                leftIndex = GetFirstAfter(xLeft); //Sets us to the left most object in approprate range travelling right
                rightIndex = GetFirstAfter(xRight); //We'll go through the upper bound at 'upper index'
            }
            catch
            {
                leftIndex = 0;
                rightIndex = 0;
            }
        }

        /// <summary>
        /// Row-major: with CHUNK_SIZE_X 32, (3, 2) gives 32 * 2 + 3 = 67.
        /// </summary>
        public int GetIndex(int x, int y)
        {
            return (World.CHUNK_SIZE_X * y) + x;
        }

        /// <summary>
        /// Clears IsOnGround, then resolves each nearby box in turn. Returns true if the entity was
        /// moved or an exception occurred.
        /// </summary>
        public bool PerformCollisionAgainst(PhysicsEntity entity)
        {
            bool result = false;
            try
            {
                entity.IsOnGround = false;
                var rect = entity.BoundingBoxWorld;
                foreach (Collision collision in entity.GetClosestCollisions(entity.CurrentChunk))
                {
                    CCVector2 fromTo = GetSeparatingVector(rect, collision, entity);
                    if (fromTo != CCVector2.Zero)
                    {
                        entity.Node.PositionX += fromTo.X;
                        entity.Node.PositionY += fromTo.Y;
                        // The box is re-read after each push, so later overlaps are tested against
                        // the corrected position.
                        rect = entity.BoundingBoxWorld;
                        result = true;
                    }
                }
            }
            catch (Exception)
            {
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Returns zero when there is no overlap. Otherwise it returns a push along a single axis,
        /// chosen from the flagged faces that apply.
        /// </summary>
        private CCVector2 GetSeparatingVector(CCRect rect, Collision collision, PhysicsEntity entity)
        {
            CCVector2 result = CCVector2.Zero;
            try
            {
                if (Intersects(rect, collision))
                {
                    float dist = float.PositiveInfinity;
                    float rectCenterX = rect.Center.X;
                    float rectCenterY = rect.Center.Y;
                    float collisionCenterX = collision.Left + (collision.Width / 2);
                    float collisionCenterY = collision.Bottom + (collision.Width / 2);
                    // A face applies when its flag is set and the entity's centre is on that side,
                    // or the entity is on the other side but moving toward it.
                    bool pushLeft = (collision.Directions & Directions.Left) == Directions.Left && (rectCenterX < collisionCenterX || (rectCenterX > collisionCenterX && entity.VelocityX > 0));
                    bool pushRight = (collision.Directions & Directions.Right) == Directions.Right && (rectCenterX > collisionCenterX || (rectCenterX < collisionCenterX && entity.VelocityX < 0));

                    // pushDown uses the Down face and moves the entity below the box; pushUp uses the
                    // Up face and lifts it on top.
                    bool pushDown = (collision.Directions & Directions.Down) == Directions.Down && (rectCenterY < collisionCenterY || (rectCenterY > collisionCenterY && entity.VelocityY > 0));
                    bool pushUp = (collision.Directions & Directions.Up) == Directions.Up && (rectCenterY > collisionCenterY || (rectCenterY < collisionCenterY && entity.VelocityY < 0));


                    // Collided is set only when the centres are within one block vertically and no
                    // push is allowed in the direction the entity faces.
                    if (Math.Abs(rectCenterY - collisionCenterY) < Chunk.BLOCK_SIZE)
                    {
                        if (entity.CurrentFacingDir == Direction.Right && !pushRight || entity.CurrentFacingDir == Direction.Left && !pushLeft)
                        {
                            entity.Collided = true;
                        }
                    }

                    // The smallest positive overlap wins, checked in the order left, right, up,
                    // down. Because the later checks use a strict less-than, an earlier face wins
                    // a tie. For example, an overlap of 3 horizontally and 5 vertically pushes 3
                    // sideways.
                    if (pushLeft)
                    {
                        float distX = rect.UpperRight.X - collision.Left;
                        if (distX > 0)
                        {
                            dist = distX;
                            result.X = -dist;
                            result.Y = 0;
                        }
                    }

                    if (pushRight)
                    {
                        float distX2 = (collision.Left + collision.Width) - rect.LowerLeft.X;
                        if (distX2 > 0 && distX2 < dist)
                        {
                            dist = distX2;
                            result.X = dist;
                            result.Y = 0;
                        }
                    }

                    if (pushUp)
                    {
                        float distY2 = (collision.Bottom + collision.Height) - rect.Origin.Y;
                        if (distY2 > 0 && distY2 < dist)
                        {
                            dist = distY2;
                            result.X = 0;
                            result.Y = dist;
                        }
                    }

                    if (pushDown)
                    {
                        float distY = rect.UpperRight.Y - collision.Bottom;
                        if (distY > 0 && distY < dist)
                        {
                            dist = distY;
                            result.X = 0;
                            result.Y = -dist;
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                MC.Curr.LogException(ex);
            }
            return result;
        }

        /// <summary>
        /// The comparisons are strict, so boxes that only share an edge do not intersect.
        /// </summary>
        private bool Intersects(CCRect first, Collision second)
        {
            if (second == null) return false;
            return first.UpperRight.X > second.Left
                    && first.LowerLeft.X < (second.Left + second.Width)
                    && first.UpperRight.Y > second.Bottom
                    && first.LowerLeft.Y < (second.Bottom + second.Height);

        }

        #region IDisposable Support
        private bool disposedValue = false; // To detect redundant calls

        /// <summary>
        /// Disposes each listed box and drops the list. It then nulls every map slot but keeps the
        /// array itself.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                // Both are made by PopulateFrom: before it has run there is nothing to clear.
                if (disposing && collisions != null)
                {
                    foreach (var coll in collisions)
                    {
                        coll.Dispose();
                    }
                    collisions = null;
                }
                if (disposing && collisionsMap != null)
                {
                    for (int x = 0; x < World.CHUNK_SIZE_X; x++)
                    {
                        for (int y = 0; y < World.CHUNK_SIZE_Y; y++)
                        {
                            int i = GetIndex(x, y);
                            collisionsMap[i] = null;
                        }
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
