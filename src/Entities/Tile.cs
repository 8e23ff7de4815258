/*
 * Models one map cell whose behaviour follows its block type: Initialize sets its flags, hit
 * points, sound and sprite name, Draw later takes a pooled node and builds sprites, and ApplyLight
 * tints them. Fluid tiles move their fill level into the tiles below and beside them, found
 * through World.GetTileAt, and create tiles there with World.AddTileAt, so these tiles change each
 * other's FilledState, flags and wave offsets. The fluid and leaf updates run from callbacks that
 * Draw schedules on the node, and Update restarts the fluid callbacks when they have stopped
 * running. Hits lower HP and show crack overlays, and HP comes back after a quiet spell.
 * DisposeIfNecessary queues a tile that has not been visible for a while on its chunk, and Dispose
 * returns the tile's node and sprite to the world and flags it so that the next Draw rebuilds
 * them.
 */
using System;
using CocosSharp;
using Minecolony.Entities.GameEntities.Tools;
using Minecolony.Utils;
using System.Collections.Generic;
using Minecolony.Shared.Entities;
using Microsoft.Xna.Framework;

namespace Minecolony.Entities
{
    #region MapItem
    /// <summary>
    /// Contains item internal data 
    /// </summary>
    [Serializable]
    public class Tile : IDisposable
    {
        /// <summary>
        /// Time the tile was last seen. DisposeIfNecessary queues the tile for disposal once this
        /// is more than 2 seconds old, and Reload moves it 5 seconds into the future to hold that
        /// off.
        /// </summary>
        [NonSerialized]
        public DateTime LastTimeVisible = DateTime.Now;

		/// <summary>
		/// Scene node that holds this tile's sprites. Draw takes it from the world's node pool with
		/// GetCCNode, and RemoveNode gives it back with PutCCNode. A null Node tells Draw that the
		/// node must be fetched again.
		/// </summary>
		[NonSerialized]
		public CCNode Node;

		public string HitSound;
        public bool CanCreateBackgroundTile { get; set; }

		/// <summary>
		/// Main sprite. For a fluid tile it is also VisualNodes[0].Sprite, and for leaves it is the
		/// first of the three leaf sprites, so changes to one show on the other.
		/// </summary>
		[NonSerialized]
		public CCSprite Sprite;

		/// <summary>
		/// Last colour that ApplyLight set on the sprite. ColorChanged compares new light against
		/// it so that small changes don't repaint the sprite.
		/// </summary>
		[NonSerialized]
		private CCColor3B SpriteColor;

		/// <summary>
		/// Backing cache for Position. CCPoint.Zero doubles as the "not computed yet" marker.
		/// </summary>
		[NonSerialized]
		private CCPoint position = CCPoint.Zero;

		/// <summary>
		/// Computed once from Location.GetLoc and cached. A location that works out to exactly
		/// (0,0) is recomputed on every read, because zero is also the marker for "not computed".
		/// </summary>
		public CCPoint Position
		{
			get
			{
				if (position == CCPoint.Zero)
				{
					position = Location.GetLoc(worldX, LocalY);
				}

				return position;
			}
		}

		/// <summary>
		/// Fill amount of a fluid tile, from 0 (empty) to 1 (full). PerfromFluidLogic moves it
		/// between neighbours, and SetFluidFillLevel scales the sprite to match.
		/// </summary>
		public float FilledState;
		public bool IsSolid { get; set; }
        public bool IsDestroyable { get; set; }
        public bool IsNatural { get; set; }

        /// <summary>
        /// Used for tiles which is used for background. (Ex. when one digs out a dirt)
        /// </summary>
        public bool IsBackground { get; set; }

        /// <summary>
        /// Pos X in the wrold
        /// </summary>
        public int worldX;


        /// <summary>
        /// Pos Y in the world
        /// </summary>
        public int worldY;

        public Blocks TileType { get; set; }

        /// <summary>
        /// Coordinates inside the owning chunk. SetToBackground uses them to index chunk.Map, and
        /// Position and UpdatePosition use LocalY with worldX to place the node.
        /// </summary>
        public int LocalY { get; internal set; }
        public int LocalX { get; internal set; }

        public float PositionX { get => worldX * GConst.TileWidth; }

        /// <summary>
        /// For a fluid tile with wave nodes, the result matches the node height that
        /// PerformFluidAnimation sets. For example, at worldY 10 with MaxPositionY 4 and a wave
        /// offset of 1 it returns 10 * TileHeight - 3. Other tiles return plain worldY *
        /// TileHeight.
        /// </summary>
        public float PositionY
        {
            get
            {
                if (IsFluid && VisualNodes != null)
                {
                    var visualNode = VisualNodes[0];
                    return worldY * GConst.TileHeight - visualNode.MaxPositionY + visualNode.PositionY;
                }

                return worldY * GConst.TileHeight;
            }
        }

		/// <summary>
		/// Black is the "not sampled yet" marker for the cached punch colour, so a sampled colour
		/// of pure black would be sampled again on later reads.
		/// </summary>
		[NonSerialized]
		private CCColor3B punchColor = CCColor3B.Black;
        /// <summary>
        /// Colour taken from the tile's sprite and shared by tile type: the first read samples the
        /// sprite at (16,16) through Tools.GetColorAt and stores the result on the template tile in
        /// Tiles.Instance.TempTiles for this type, and later tiles of the same type copy it from
        /// there. Without a chunk it returns the stored field as is, which is black unless it was
        /// set before.
        /// </summary>
        public CCColor3B PunchColor
        {
            get
            {
                if (CurrentChunk != null)
                { 
                    if (punchColor == CCColor3B.Black)
                    {
                        // Get initial tile
                        Tile initialTile = Tiles.Instance.TempTiles[(int)TileType];

                        // Check if If tile is empty. Yes -> Try to find one otherwise -> Set it
                        if (initialTile.punchColor == CCColor3B.Black)
                        {
                            // The XNA colour is copied channel by channel into the CocosSharp
                            // colour type. Alpha is dropped.
                            CCColor3B tmpcolor = new CCColor3B();
                            Microsoft.Xna.Framework.Color tempColor = Tools.GetColorAt(Sprite, 16, 16);
                            tmpcolor.R = tempColor.R;
                            tmpcolor.G = tempColor.G;
                            tmpcolor.B = tempColor.B;

                            initialTile.punchColor = tmpcolor;
                        }

                        // Set Tile color by initial tile color property
                        punchColor = initialTile.punchColor;
                    }

                    // From here on this tile keeps its own copy and does not check the template
                    // again.
                    return punchColor;
                }

                return punchColor;
            }
        }

        /// <summary>
        /// Created by both constructors, and again lazily by Entities, so reads through Entities
        /// get a list and not null.
        /// </summary>
        private List<GameEntity> entityList;

        public List<GameEntity> Entities
        {
            get
            {
                if (entityList == null)
                {
                    entityList = new List<GameEntity>();
                }

                return entityList;
            }
        }

        public bool IsVoid { get; internal set; }
        public bool IsAttachable { get; private set; }
        public int InitialHP { get; set; }
        public int HP { get; set; }
        public string DesroyingSpriteName { get; set; }
        public bool Highlighted { get; set; }
        /// <summary>
        /// Starts as true, and Initialize changes it only for the types whose case sets it.
        /// </summary>
        public bool IsFlammable = true;
        public bool IsOnFire = false;
        public Light LightEmitting;
        public bool ToRemove;
        /// <summary>
        /// Set by Initialize for Water and Lava. It turns on the wave sprite and scheduled flow
        /// logic in Draw and the restart check in Update.
        /// </summary>
        public bool IsFluid;
        /// <summary>
        /// True when the cell above is empty, void or background. PerfromFluidLogic works this out
        /// on each pass it runs. Only top tiles bob, throw lava splashes and line up their wave
        /// phase with neighbours.
        /// </summary>
        public bool IsTopFluid { get; set; }

        /// <summary>
        /// Set after the first SetFluidFillLevel call that gets past the Sprite check, so that the
        /// first call does its work even when the level has not changed.
        /// </summary>
        [NonSerialized]
        public bool FluidLevelSet = false;

        /// <summary>
        /// Counts PerfromFluidLogic calls. The flow step runs once this goes past
        /// maxFluidFrameskip, and the count then starts again at 0.
        /// </summary>
        int fluidLogicFrameskip = 0;
		/// <summary>
		/// Calls to skip between flow steps. It drops to 2 while fluid is moving, rises by one on
		/// each step of a tile under another tile, and is capped at 16, so still fluid is checked
		/// less often.
		/// </summary>
		int maxFluidFrameskip = 8;
        /// <summary>
        /// Stays true until SetFluidFillLevel stores a real level. While it is true, an empty fluid
        /// tile is not removed from its chunk, so a cell that was just created gets a chance to
        /// receive fluid first.
        /// </summary>
        bool IsNew = true;

        /// <summary>
        /// Seconds since the last lava splash. PerformLavaSplash adds the frame time to it.
        /// </summary>
        float lavaSplashTimer = 0;

        /// <summary>
        /// Counts leaf animation calls so that the sway moves on every second call.
        /// </summary>
        int leavesAnimationFrame = 0;
		/// <summary>
		/// Starts above its threshold of 32, so the first fluid animation call measures wave height
		/// at once, and after that it measures every 33 calls.
		/// </summary>
		int fluidAnimationLogicFrameskip = 33;
		/// <summary>
		/// Starts at 8 against a threshold of 16, so the first phase sync with neighbours runs
		/// after 9 calls, and after that every 17.
		/// </summary>
		int fluidAnimationLogicFrameskip2 = 8;

		/// <summary>
		/// Looping frame animation for lava that Draw builds. It is only used in this tile's own
		/// Draw.
		/// </summary>
		[NonSerialized]
		private CCAnimation lavaAnimation;

		/// <summary>
		/// Tells ApplyLight whether a colour has been set on the sprite since the node was fetched.
		/// When it is false, the first pass paints black so the sprite does not show untinted.
		/// </summary>
		[NonSerialized]
        bool colorSet = false;

        /// <summary>
        /// Set once SetFluidPeriod has given the wave node its starting offset, so later calls keep
        /// the current phase.
        /// </summary>
        [NonSerialized]
        public bool PeriodSet = false;

        public Chunk CurrentChunk { get; set; }
        /// <summary>
        /// Draw order picked in Draw by tile kind and sprite type, and applied to Node.ZOrder at
        /// the end of each Draw.
        /// </summary>
        private int zOrder = 0;

        /// <summary>
        /// This constructor does not call Initialize, so TileType, HP and InitialHP keep their
        /// default values until something sets them.
        /// </summary>
        public Tile()
        {
            Highlighted = false;

            if (entityList == null)
            {
                entityList = new List<GameEntity>();
            }
        }

        /// <summary>
        /// Crack overlay stage, from 0 (none) to 3. UpdateDestroyingImage moves it up one stage at
        /// a time, and Regenerate sets it back to 0.
        /// </summary>
        byte currentDestroyingLevel = 0;

        /// <summary>
        /// Crack overlay added to Node above the tile sprite, at z 9999.
        /// </summary>
        [NonSerialized]
        CCSprite destroyingSprite;

        /// <summary>
        /// Set each time a scheduled callback runs. Update uses it to find fluid callbacks that
        /// have stopped running. Draw sets it 5 seconds ahead to give a new fluid node time before
        /// that check applies.
        /// </summary>
        [NonSerialized]
        DateTime timeSinceLastPerformed = DateTime.Now;
        /// <summary>
        /// Time of the last hit. Until the first hit it holds DateTime's default value, so the
        /// 5-second regeneration wait has long passed.
        /// </summary>
        DateTime lastTimeDestroyed;

        /// <summary>
        /// Three checks on each call. A damaged tile that is not burning regains full HP once 5
        /// seconds have passed since the last hit. Burning leaves lose their extra sprites. If no
        /// scheduled callback of a visible fluid tile has run for more than 2 seconds, both
        /// callbacks are scheduled again.
        /// </summary>
        public void Update()
        {
            // Regenerate over time
            if (!IsOnFire && HP < InitialHP)
            {
                // For example, a stone tile with HP 20 of 32, last hit 6 seconds ago, goes back to
                // 32 and loses its crack overlay.
                if ((DateTime.Now - lastTimeDestroyed).TotalSeconds > 5)
                    Regenerate();
            }

            // Remove leafes 
            if (IsOnFire && VisualNodes != null && TileType == Blocks.Leafes)
            {
                // With VisualNodes set to null, PerformLeavesAnimation returns early, so the leaf
                // sway stops as well.
                RemoveVisualNodes();
            }

            DateTime nowTime = DateTime.Now;

            // Reset animation is necessary
            if (IsFluid && Node != null && (nowTime - timeSinceLastPerformed).TotalSeconds > 2)
            {
                // All schedules are removed before adding them again, so the same callback is not
                // registered twice.
                Node.UnscheduleAll();
                Node.Schedule(PerformActivity);
                Node.Schedule(PerformFluidActivity, 0.02f);
            }
        }

        /// <summary>
        /// Pulls this top fluid tile's bob offset toward a neighbour of the same type, so that
        /// nearby surface tiles move in step. The left neighbour is used first and the right one
        /// only when the left is missing or of another type.
        /// </summary>
        void UpdatePeriodFromAdjacendFluid()
        {
            if (IsTopFluid)
            {
                // Neighbours are looked up in world coordinates, so the lookup works across chunk
                // borders.
                var neighbourTile = MC.Curr.World.GetTileAt(worldX - 1, worldY);

                if (neighbourTile == null || neighbourTile.TileType != TileType)
                {
                    neighbourTile = MC.Curr.World.GetTileAt(worldX + 1, worldY);
                }

                // The neighbour must have at least one wave node. This tile's own VisualNodes[0]
                // is read below without such a check.
                if (neighbourTile != null && neighbourTile.VisualNodes != null && neighbourTile.VisualNodes.Count > 0 && neighbourTile.TileType == TileType)
                {
                    var neighbourVisualNode = neighbourTile.VisualNodes[0];

                    // Offsets within 2 units of each other count as in step and are left alone.
                    if (Math.Abs(neighbourVisualNode.PositionY - VisualNodes[0].PositionY) > 2)
                    {
                        // If the neighbour is still below its peak it copies the neighbour's
                        // direction, otherwise it takes the opposite direction. In both cases the
                        // offset moves halfway: with the neighbour at 3 and this tile at 0 it
                        // becomes 1.5.
                        if (neighbourVisualNode.PositionY < neighbourVisualNode.MaxPositionY)
                        {
                            VisualNodes[0].PositionY = (neighbourVisualNode.PositionY + VisualNodes[0].PositionY) * 0.5f;
                            VisualNodes[0].MoveYDir = neighbourVisualNode.MoveYDir;
                        }
                        else
                        {
                            VisualNodes[0].PositionY = (neighbourVisualNode.PositionY + VisualNodes[0].PositionY) * 0.5f;
                            VisualNodes[0].MoveYDir = -neighbourVisualNode.MoveYDir;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The chunk is stored before Initialize runs. Initialize sets VisualNodes to null and
        /// fills in all type-dependent fields.
        /// </summary>
        public Tile(Blocks tileType, Chunk chunk)
        {
            CurrentChunk = chunk;

            if (entityList == null)
            {
                entityList = new List<GameEntity>();
            }

            Initialize(tileType);

            if (Node != null)
                Node.Visible = false;
        }

        /// <summary>
        /// Scheduled callback that runs every frame. It does nothing while the game is not playing,
        /// and because the time stamp is also not set then, Update will schedule the callbacks
        /// again after 2 seconds.
        /// </summary>
        protected void PerformActivity(float seconds)
        {
            try
            {
                if (!GameController.Scene.GamePlaying)
                    return;

                timeSinceLastPerformed = DateTime.Now;

                // A hidden node drops all its schedules, including the fluid callback. A fluid
                // tile gets them back from the restart check in Update.
                if (Node != null && Node.Visible)
                {
                    if (TileType == Blocks.Leafes)
                        PerformLeavesAnimation(seconds);
                }
                else if (Node != null)
                    Node.UnscheduleAll();
            }
            catch (Exception ei)
            {
                MC.Curr.ShowException(ei);
            }
        }

        /// <summary>
        /// Fluid callback, scheduled every 0.02 seconds. For a visible fluid node it moves the
        /// wave, then runs the flow logic, then adds lava splashes on top lava tiles. Exceptions
        /// are reported and do not reach the scheduler.
        /// </summary>
        void PerformFluidActivity(float seconds)
		{
            try
            {
				if (IsFluid && Node != null && Node.Visible)
				{
					PerformFluidAnimation(seconds);
					PerfromFluidLogic();

					// Checked again because the flow logic may remove this tile from its chunk or
					// hide its node.
					if (Node != null && Node.Visible && this.TileType == Blocks.Lava && IsTopFluid)
					{
						PerformLavaSplash(seconds);
					}
				}
			}
			catch (Exception ei)
			{
                MC.Curr.ShowException(ei);
			}
        }

        /// <summary>
        /// Logic for flowling fluids
        /// </summary>
        public void PerfromFluidLogic()
        {
            try
            {
                // The time stamp is set before the early returns, so a tile with no sprite still
                // counts as running for the restart check in Update.
                timeSinceLastPerformed = DateTime.Now;
                fluidLogicFrameskip++;

                if (Sprite == null)
                    return;

                // With maxFluidFrameskip at 2, the rest of the method runs on every third call,
                // about every 0.06 seconds at the 0.02-second schedule.
                if (fluidLogicFrameskip > maxFluidFrameskip)
                {
                    // Water opacity is set to 200 on each flow step, on both the main sprite and
                    // the wave sprite.
                    if (TileType == Blocks.Water && Sprite != null)
                    {
                        Sprite.Opacity = 200;

                        if (VisualNodes != null)
                        {
                            VisualNodes[0].Sprite.Opacity = 200;
                        }
                    }

                    fluidLogicFrameskip = 0;

                    // The cell above decides whether this is a surface tile and is also passed to
                    // SetFluidFillLevel for every neighbour below. A tile with the same fluid
                    // above is drawn at full height.
                    var upperTile = MC.Curr.World.GetTileAt(worldX, worldY + 1);

                    // An empty, void or background cell above makes this a surface tile. It gets
                    // its wave phase from its X position, and flow checks become more frequent.
                    if (upperTile == null || upperTile.TileType == Blocks.Void || upperTile.IsBackground)
                    {
                        IsTopFluid = true;
                        SetFluidPeriod();
                        maxFluidFrameskip = 2;
                    }
                    else
                    {
                        IsTopFluid = false;

                        if (Sprite != null)
                        {
                            Sprite.PositionY = 0;
                        }

                        // A tile under another tile is checked less often on each step, up to the
                        // cap of 16 below.
                        maxFluidFrameskip++;
                    }

                    // Fluid flows only while more than 0.001 is left. A lower amount counts as
                    // empty, and the tile can then be removed.
                    if (FilledState > 0.001f)
                    {
                        var bottomTile = MC.Curr.World.GetTileAt(worldX, worldY - 1);

                        // Fluid goes down into a missing, void or background cell, or into fluid
                        // of the same type that is not yet full. Fluid of another type or a solid
                        // tile below stops downward flow.
                        if (bottomTile == null || bottomTile != null && (bottomTile.TileType == Blocks.Void || bottomTile.IsBackground || (bottomTile.TileType == this.TileType && bottomTile.FilledState < 1.0f)))
                        {
                            // A cell of another kind is turned into this fluid with
                            // World.AddTileAt. The new tile's current level is then applied so
                            // that its sprite matches that level.
                            if (bottomTile == null || bottomTile.TileType != TileType)
                            {
                                bottomTile = MC.Curr.World.AddTileAt(worldX, worldY - 1, TileType);

                                if (bottomTile != null)
                                {
                                    bottomTile.SetFluidFillLevel(bottomTile.FilledState, upperTile, true);
                                }
                            }

                            if (bottomTile != null)
                            {
                                // Fill bottom if needed
                                float freeSpace = 1 - bottomTile.FilledState;
                                // Downward flow sends whatever fits. For example, 0.7 here and 0.6
                                // below gives free space 0.4, so 0.4 moves down and leaves 0.3
                                // here and 1.0 below. With 0.2 here, all 0.2 moves.
                                float amountToSend = 0;

                                if (this.FilledState >= freeSpace)
                                {
                                    amountToSend = freeSpace;
                                }
                                else
                                {
                                    amountToSend = this.FilledState;
                                }

                                // These are raw field changes. The sprites are not rescaled here
                                // but by the SetFluidFillLevel calls further down, or on the
                                // bottom tile's own next step.
                                this.FilledState -= amountToSend;
                                bottomTile.FilledState += amountToSend;

                                // Any downward movement sets the flow check back to its shortest
                                // interval.
                                if (amountToSend > 0)
                                    maxFluidFrameskip = 2;
                            }
                        }


                        // Neigbour tiles
                        var leftTile = MC.Curr.World.GetTileAt(worldX - 1, worldY);
                        // Sideways spreading averages this tile with each side that can hold
                        // fluid. Void, background or missing cells on a side are filled with this
                        // fluid type first.
                        var rightTile = MC.Curr.World.GetTileAt(worldX + 1, worldY);

                        // Sum and count for the average, starting with this tile alone.
                        float totalValue = FilledState;
                        float tilesCount = 1;

                        bool leftTileIncluded = false;
                        // Left tile
                        if (leftTile == null || leftTile != null && (leftTile.TileType == Blocks.Void || leftTile.IsBackground || leftTile.TileType == TileType))
                        {
                            // As with the tile below, a side cell of another kind is replaced with
                            // a new fluid tile before it is counted.
                            if (leftTile == null || leftTile.TileType != TileType)
                            {
                                leftTile = MC.Curr.World.AddTileAt(worldX - 1, worldY, TileType);

                                if (leftTile != null)
                                {
                                    leftTile.SetFluidFillLevel(leftTile.FilledState, upperTile, true);
                                }
                            }

                            // A side counts only if, after that, it holds this fluid. AddTileAt
                            // may return null, and then the side is skipped.
                            if (leftTile != null && leftTile.TileType == TileType)
                            {
                                totalValue += leftTile.FilledState;
                                tilesCount++;
                                leftTileIncluded = true;
                            }
                        }

                        // Right tile
                        bool rightTileIncluded = false;
                        // Same checks for the right side. Solid tiles or another fluid leave that
                        // side out of the average.
                        if (rightTile == null || rightTile != null && (rightTile.TileType == Blocks.Void || rightTile.IsBackground || rightTile.TileType == TileType))
                        {
                            if (rightTile == null || rightTile.TileType != TileType)
                            {
                                rightTile = MC.Curr.World.AddTileAt(worldX + 1, worldY, TileType);

                                if (rightTile != null)
                                {
                                    rightTile.SetFluidFillLevel(rightTile.FilledState, upperTile, true);
                                }
                            }

                            // Counts the right tile in the average in the same way as the left.
                            if (rightTile != null && rightTile.TileType == TileType)
                            {
                                totalValue += rightTile.FilledState;
                                tilesCount++;

                                rightTileIncluded = true;
                            }

                            // We will refill all tiles horisontally
                            if (IsTopFluid)
                            {
                                // This step sits inside the right-side check, so it runs only when
                                // the right cell could hold fluid. Side tiles of a surface tile
                                // then get a wave phase if they have none.
                                if (leftTile != null && leftTile.TileType == TileType && !leftTile.PeriodSet)
                                    leftTile.SetFluidPeriod();

                                if (rightTile != null && rightTile.TileType == TileType && !rightTile.PeriodSet)
                                    rightTile.SetFluidPeriod();
                            }
                        }

                        // For example, this tile at 0.3, left at 0.6 and a new empty right tile
                        // give 0.9 / 3 = 0.3 each.
                        float equalValue = totalValue / tilesCount;

                        // Set my value
                        SetFluidFillLevel(equalValue, upperTile);

                        // A neighbour within 0.01 of the average is left alone, so near-balanced
                        // pools stop causing updates and the check interval can grow.
                        if (leftTileIncluded && leftTile != null && Math.Abs(leftTile.FilledState - equalValue) > 0.01f)
                        {
                            leftTile.SetFluidFillLevel(equalValue, upperTile);
                            maxFluidFrameskip = 2;
                        }

                        if (rightTileIncluded && rightTile != null && Math.Abs(rightTile.FilledState - equalValue) > 0.01f)
                        {
                            rightTile.SetFluidFillLevel(equalValue, upperTile);
                            maxFluidFrameskip = 2;
                        }
                    }
                    else
                    {
                        // Remove node - don't forget it when doing smart removal of nodes
                        if (!IsNew)
                        {
                            // A fluid tile that has held a real level and has run dry removes
                            // itself from its chunk.
                            this.CurrentChunk.RemoveTile(this, true);
                        }
                    }
                }

                // Keeps the gap between flow checks at 16 calls or fewer for tiles that stay under
                // other tiles a long time.
                if (maxFluidFrameskip > 16)
                {
                    maxFluidFrameskip = 16;
                }
            }
            catch (Exception ei)
            {
                MC.Curr.ShowException(ei);
            }
        }

        /// <summary>
        /// Adds the frame time to a timer. Once more than a second has passed, each call has about
        /// a 0.5% chance to throw an orange particle burst upward from this lava tile, and the
        /// timer restarts only when a burst happens.
        /// </summary>
        void PerformLavaSplash(float seconds)
        {
            lavaSplashTimer += seconds;

            if (lavaSplashTimer > 1 && CCRandom.GetRandomInt(0, 1000) < 5)
            {
                lavaSplashTimer = 0;

                var upperTile = MC.Curr.World.GetTileAt(worldX, worldY + 1);

                // A burst needs open space above: no tile, a background tile or a tile that is not
                // solid.
                if (upperTile == null || upperTile.IsBackground || !upperTile.IsSolid)
                {
                    // The upward speed is 60% of a random power from 150 to 200, so 90 to 120.
                    int lifetime = CCRandom.GetRandomInt(5, 10);
                    float power = CCRandom.GetRandomFloat(150, 200);

                    Particles ss = new Particles(Node.Position, new CCColor3B(253, 51, 0), new CCColor3B(253, 118, 0), lifetime,
                        new CCPoint(0, power * 0.6f), 2, 4, 32, 1, false, 16, "Particle");
                    ss.Node.PositionY += 16; // From middle
                    ss.ZOrder = -200;
                    ss.Start();
                }
            }
        }

        /// <summary>
        /// Sets a fluid tile's level and scales its sprite to match. When set is false, the level
        /// is not stored, but the first call still marks FluidLevelSet. Changes of 0.01 or less do
        /// not change the sprite.
        /// </summary>
        public void SetFluidFillLevel(float fillLevel, Tile top, bool set = true)
        {
            if (Sprite == null)
                return;

            // A level above 0.1 shows the sprite even when nothing else in this call changes.
            if (FilledState > 0.1f)
                Sprite.Visible = true;

            // Runs when the level differs or when no call has got this far before. Both checks are
            // exact float comparisons, and the check below uses a 0.01 threshold.
            if (fillLevel != this.FilledState || !FluidLevelSet)
            {
                // Draw's first call passes 0.001 against a starting level of 0. The difference is
                // under 0.01, so that call only sets FluidLevelSet.
                if (Math.Abs(fillLevel - FilledState) > 0.01f)
                {
                    // Storing a level also clears IsNew, so the tile can remove itself once it
                    // runs dry.
                    if (fillLevel != FilledState && set)
                    {
                        this.FilledState = fillLevel;
                        this.IsNew = false;
                    }

                    if (Node != null && Sprite != null)
                    {
                        // With the same fluid directly above, the tile is drawn full height and
                        // not offset, whatever its own level.
                        if (top != null && top.TileType == TileType)
                        {
                            Sprite.ScaleY = 1;
                            Sprite.PositionY = 0;

                            if (VisualNodes != null && VisualNodes.Count > 0)
                            {
                                VisualNodes[0].Sprite.ScaleY = 1;
                                VisualNodes[0].Sprite.PositionY = 0;
                            }

                            Sprite.Visible = true;
                            Node.Visible = true;
                        }
                        else if (FilledState > 0.1f || fillLevel > 0.1f)
                        {
                            // A partly filled tile shrinks from the top: at level 0.5, ScaleY is
                            // 0.5 and the sprite moves down by (1 - 0.5) * 20 = 10.
                            Sprite.ScaleY = this.FilledState;
                            Sprite.PositionY = -(1 - this.FilledState) * 20f;
                            Sprite.Visible = true;
                            Node.Visible = true;
                        }
                        else if (Sprite != null)
                        {
                            // Levels of 0.1 and less hide the sprite but leave the node visible.
                            Sprite.Visible = false;
                        }
                    }
                }

                // Set even when the difference was too small to change the sprite.
                FluidLevelSet = true;
            }
        }

        /// <summary>
        /// Sways each leaf sprite back and forth between its own ±MaxRotation, picked at random
        /// from 8 to 15 degrees in Draw. Speed rises by 0.1 per step up to 0.25, and drops to zero
        /// when the direction flips, so each swing starts slowly.
        /// </summary>
        private void PerformLeavesAnimation(float seconds)
        {
            if (VisualNodes == null)
            {
                return;
            }

            // Do not animate every frame
            leavesAnimationFrame++;

            // The counter goes 0, 1, 2, resets at 2, and the sway moves only then, so on every
            // second call.
            if (leavesAnimationFrame > 1)
            {
                leavesAnimationFrame = 0;

                foreach (var visualNode in VisualNodes)
                {
                    // From a stop, the steps are 0.1, 0.2 and then 0.25 degrees each time.
                    visualNode.RotationSpeed += 0.1f;

                    if (visualNode.RotationSpeed > 0.25f)
                        visualNode.RotationSpeed = 0.25f;

                    // Apply speed
                    if (visualNode.RotationDir > 0)
                    {
                        visualNode.Rotation += visualNode.RotationSpeed;
                    }
                    else
                    {
                        visualNode.Rotation -= visualNode.RotationSpeed;
                    }

                    // Apply new direction
                    if (visualNode.Rotation > visualNode.MaxRotation)
                    {
                        // After passing the limit the node turns back and starts again from speed
                        // zero.
                        visualNode.RotationDir = -1;
                        visualNode.RotationSpeed = 0;
                    }
                    else if (visualNode.Rotation < -visualNode.MaxRotation)
                    {
                        visualNode.RotationDir = 1;
                        visualNode.RotationSpeed = 0;
                    }


                    visualNode.Sprite.Rotation = visualNode.Rotation;
                }
            }
        }

        /// <summary>
        /// Moves surface fluid between 0 and MaxPositionY at 0.1 units per call. The speed is
        /// raised by 0.1 and capped at 0.1, so after each turn it is 0.1 again. It also runs the
        /// periodic wave-height and neighbour-phase updates.
        /// </summary>
        private void PerformFluidAnimation(float seconds)
        {
            if (IsTopFluid)
            {
                foreach (var visualNode in VisualNodes)
                {
                    visualNode.MoveYSpeed += 0.1f;

                    if (visualNode.MoveYSpeed > 0.1f)
                        visualNode.MoveYSpeed = 0.1f;

                    // Apply speed
                    if (visualNode.MoveYDir > 0)
                    {
                        visualNode.PositionY += visualNode.MoveYSpeed;
                    }
                    else
                    {
                        visualNode.PositionY -= visualNode.MoveYSpeed;
                    }

                    // Apply new direction
                    if (visualNode.PositionY > visualNode.MaxPositionY)
                    {
                        // Turns at the top and bottom of the bob range with the speed set to zero.
                        // The next call brings it back to 0.1.
                        visualNode.MoveYDir = -1;
                        visualNode.MoveYSpeed = 0;
                    }
                    else if (visualNode.PositionY <= 0)
                    {
                        visualNode.MoveYDir = 1;
                        visualNode.MoveYSpeed = 0;
                    }

                    float playerx = MC.Curr.World.Player.LocationX;
                    float playerY = MC.Curr.World.Player.LocationY;

                    if (Node != null)
                    {
                        // The node sits MaxPositionY below its cell and rises by the current
                        // offset. This is the same formula as PositionY.
                        Node.PositionY = worldY * GConst.TileHeight - visualNode.MaxPositionY + visualNode.PositionY;
                    }
                }

                // Wave height is measured again every 33 calls, and the first call measures at
                // once because the counter starts at 33.
                fluidAnimationLogicFrameskip++;

                if (fluidAnimationLogicFrameskip > 32)
                {
                    DetermineWavesHeight();
                    fluidAnimationLogicFrameskip = 0;
                }

                fluidAnimationLogicFrameskip2++;

                // The phase is synced with neighbours after 9 calls and then every 17.
                if (fluidAnimationLogicFrameskip2 > 16)
                {
                    UpdatePeriodFromAdjacendFluid();
                    fluidAnimationLogicFrameskip2 = 0;
                }
            }
        }

        /// <summary>
        /// Sets this tile's wave height from the width and depth of the water around it. It scans
        /// up to 32 cells each way along the row, stops at the first non-water cell, and takes the
        /// deepest water column found.
        /// </summary>
        private void DetermineWavesHeight()
        {
            if (VisualNodes != null && VisualNodes.Count > 0)
            {
                // The count starts at 1 for this tile, and the depth starts at 1 for the surface
                // cell.
                int maxDepth = 1;
                int waveCount = 1;

                for (int ix = worldX - 1; ix >= worldX - 32; ix--)
                {
                    // The depth is read before the water check, so the first non-water column on
                    // each side also adds its depth.
                    int depth = GetDepth(ix);
                    if (depth > maxDepth)
                    {
                        maxDepth = depth;
                    }

                    // Only Water tiles continue the row, so lava next to this tile ends the scan.
                    Tile tile = MC.Curr.World.GetTileAt(ix, worldY);

                    if (tile == null || tile.TileType != Blocks.Water)
                    {
                        break;
                    }

                    waveCount++;
                }

                for (int ix = worldX + 1; ix <= worldX + 32; ix++)
                {
                    int depth = GetDepth(ix);
                    if (depth > maxDepth)
                    {
                        maxDepth = depth;
                    }

                    Tile tile = MC.Curr.World.GetTileAt(ix, worldY);

                    if (tile == null || tile.TileType != Blocks.Water)
                    {
                        break;
                    }

                    waveCount++;
                }


                // Height grows with the row width. With 10 tiles and a deepest column of 3: 4 +
                // (10 / 100) * 28 = 6.8, then 6.8 * 3 / 4 = 5.1. A single tile with a depth of 1
                // gives 4 * 1 / 4 = 1.
                float minValue = 4;
                float maxValue = 32;

                float delta = maxValue - minValue;

                float height = minValue + (waveCount / 100f) * delta;

                // Increase height by max depth
                height = height * maxDepth / 4;

                // Wide or deep water is capped at 32. For example, 20 tiles with a depth of 8 give
                // 9.6 * 2 = 19.2, which stays under the cap, and depth 16 would give 38.4, which
                // is cut to 32.
                if (height > maxValue)
                {
                    height = maxValue;
                }

                VisualNodes[0].MaxPositionY = height;
            }
        }

        private int GetDepth(int ix)
        {
            int depth = 1;

            // Try to go down!
            for (int y = worldY - 1; y >= 0; y--)
            {
                // Counts water cells straight down in column ix from the row below this tile. It
                // stops at the first non-water cell or at y 0.
                Tile tile = MC.Curr.World.GetTileAt(ix, y);

                if (tile == null || tile.TileType != Blocks.Water)
                {
                    break;
                }
                else if (tile.Node != null && !tile.IsTopFluid)
                {
                    SetLocation(worldX, worldY);
                }

                depth++;
            }

            return depth;
        }

        /// <summary>
        /// Lights the sprite to pure white once. ApplyLight treats Highlighted as a request to
        /// repaint and clears it on the next light pass, so the highlight lasts until the lighting
        /// runs again. Void and background tiles are not highlighted.
        /// </summary>
        public void Highlight()
        {
            if (this.TileType != Blocks.Void && !IsBackground && !Highlighted)
            {
                Highlighted = true;

                if (Sprite != null)
                {
                    Sprite.Color = new CocosSharp.CCColor3B(255, 255, 255);
                }
            }
        }

        /// <summary>
        /// First sets defaults for every type: 1 HP, destroyable, attachable, natural, not
        /// background, black zero-strength light and the standard crack sprites. Then the switch on
        /// tileType sets per-type values. Types the switch does not name only become non-solid.
        /// </summary>
        public void Initialize(Blocks tileType)
        {
            // VisualNodes is cleared so Draw builds new wave or leaf sprites for the new type.
            CanCreateBackgroundTile = false;
            VisualNodes = null;

            HitSound = "134934__ztrees1__punch";
            Highlighted = false;

            TileType = tileType;

            IsVoid = false;
            IsAttachable = true;
            IsNatural = true;
            HP = 1;
            IsDestroyable = true;
            DesroyingSpriteName = "crack{0}.png";

            // A light value of 0 makes ApplyLight tint this tile from outside light. Lava below
            // replaces it with a value of 255, so lava is drawn at full white.
            LightEmitting = new Light(new CCColor3B(0, 0, 0), 0);

            switch (tileType)
            {
                case Blocks.Void:
                    // Void keeps a sprite name it already has and sets one only when none is set.
                    if (string.IsNullOrEmpty(SpriteFileName))
                    {
                        SpriteFileName = "skyBlock.png";
                    }

                    IsSolid = false;
                    IsVoid = true;
                    IsDestroyable = false;
                    IsAttachable = false;
                    IsFlammable = false;
                    break;
                case Blocks.Background:
                    this.SpriteFileName = "dirtBlock.png";
                    IsBackground = true;
                    IsSolid = false;
                    IsDestroyable = false;
                    IsAttachable = true;
                    IsFlammable = false;
                    break;
                case Blocks.Dirt:
                    this.HitSound = "Shoveling 3";
                    this.SpriteFileName = "dirtBlock.png";
                    HP = 8;
                    IsSolid = true;
                    IsFlammable = false;
                    CanCreateBackgroundTile = true;
                    break;
                case Blocks.Grass:
                    IsFlammable = false;
                    this.HitSound = "Shoveling 3";
                    this.SpriteFileName = "grassDirtBlock.png";
                    IsSolid = true;
                    HP = 12;
                    break;
                case Blocks.Stone:
                    IsFlammable = false;
                    this.HitSound = "stone";
                    this.SpriteFileName = "darkDirtBlock.png";
                    IsSolid = true;
                    HP = 32;
                    CanCreateBackgroundTile = true;
                    break;
                case Blocks.CobbleStone:
                    IsFlammable = false;
                    CanCreateBackgroundTile = true;
                    this.HitSound = "stone";
                    this.SpriteFileName = "cobbleStone.png";
                    IsSolid = true;
                    HP = 12;
                    IsNatural = false;
                    break;
                case Blocks.Trunk:
                    IsFlammable = true;
                    this.HitSound = "240980__dheming__wood-chop-01";
                    this.SpriteFileName = "trunk.png";
                    this.IsSolid = false;
                    this.HP = 32;
                    this.DesroyingSpriteName = "trunkCrack{0}.png";
                    break;
                case Blocks.TreeSapling:
                    IsFlammable = true;
                    this.HitSound = "footsteps-grass";
                    this.SpriteFileName = "treeSapling.png";
                    this.IsSolid = false;
                    this.HP = 2;
                    break;
                case Blocks.Leafes:
                    IsFlammable = true;
                    this.HitSound = "footsteps-grass";
                    this.SpriteFileName = "leavesBlock.png";
                    this.IsSolid = false;
                    this.HP = 8;
                    break;
                case Blocks.Water:
                    IsFlammable = false;
                    this.HitSound = "";
                    this.SpriteFileName = "water.png";
                    this.IsSolid = false;
                    this.IsDestroyable = false;
                    this.IsAttachable = false;
                    HP = 100;
                    IsFluid = true;
                    break;
                case Blocks.Lava:
                    IsFlammable = false;
                    this.HitSound = "";
                    SpriteFileName = "lava.png";
                    IsSolid = false;
                    IsDestroyable = false;
                    IsAttachable = false;
                    HP = 100;
                    IsFluid = true;
                    LightEmitting = new Light(new CCColor3B(253, 43, 0), 255);
                    break;
                case Blocks.Sand:
                    IsFlammable = false;
                    this.HitSound = "Shoveling 3";
                    this.SpriteFileName = "sand.png";
                    HP = 4;
                    IsSolid = true;
                    CanCreateBackgroundTile = true;
                    break;
                case Blocks.Hedge:
                    this.HitSound = "footsteps-grass";
                    this.SpriteFileName = "hedge.png";
                    this.IsSolid = false;
                    this.HP = 8;
                    this.IsNatural = false;
                    IsFlammable = true;
                    break;
                case Blocks.Darkstone:
                    IsFlammable = false;
                    this.SpriteFileName = "darkGrassDirtBlock.png";
                    this.IsSolid = true;
                    this.IsDestroyable = false;
                    break;
                case Blocks.Gold:
                    this.HitSound = "stone";
                    this.SpriteFileName = "goldBlock.png";
                    this.IsSolid = true;
                    this.IsDestroyable = true;
                    this.HP = 64;
                    IsFlammable = false;
                    break;
                case Blocks.Iron:
                    IsFlammable = false;
                    this.HitSound = "stone";
                    this.SpriteFileName = "ironBlock.png";
                    this.IsSolid = true;
                    this.IsDestroyable = true;
                    this.HP = 48;
                    break;
                case Blocks.Coal:
                    this.HitSound = "stone";
                    this.SpriteFileName = "coalBlock.png";
                    this.IsSolid = true;
                    this.IsDestroyable = true;
                    this.HP = 64;
                    IsFlammable = false;
                    break;
                case Blocks.Plank:
                    IsFlammable = true;
                    CanCreateBackgroundTile = true;
                    this.HitSound = "240980__dheming__wood-chop-01";
                    this.SpriteFileName = "plank.png";
                    this.IsSolid = true;
                    this.HP = 16;
                    this.IsNatural = false;
                    break;
                default:
                    IsSolid = false;
                    break;
            }

            // InitialHP keeps the type's full HP, so Regenerate can restore it and the crack
            // stages can be worked out as a share of it.
            this.InitialHP = HP;
        }

        /// <summary>
        /// Changes the type to Background and writes the new type as a byte into the chunk's map at
        /// this tile's local index, so the chunk's data matches the tile. IsBackground and the
        /// sprite are not changed here.
        /// </summary>
        internal void SetToBackground(Chunk chunk)
        {
            TileType = Blocks.Background;
            int index = chunk.GetIndex(LocalX, LocalY);
            chunk.Map[index] = (byte)this.TileType;
        }

        /// <summary>
        /// Gives a surface fluid tile its first bob offset from its X position. This makes a
        /// triangle wave that repeats every 32 columns, so neighbouring tiles start in a smooth
        /// ripple. It runs once per tile.
        /// </summary>
        void SetFluidPeriod()
        {
            if (!this.PeriodSet)
            {
                if (VisualNodes == null)
                {
                    return;
                }
                
                var visualNode = VisualNodes[0];

                // Math.Abs maps negative columns onto the same pattern, so column -5 gets period
                // 5.
                int period = Math.Abs(worldX) % 32;

                float middle = 16;
                // Rising half: column 40 gives period 8 and offset MaxPositionY * 8 / 16, which is
                // half height. Period 16 gives the peak.
                if (period <= middle)
                {
                    visualNode.PositionY = visualNode.MaxPositionY * (period / middle);
                }
                else
                {
                    // Falling half: column 56 gives period 24 and offset MaxPositionY * (16 - 8) /
                    // 16, which is again half height. Period 31 gives about 1/16.
                    visualNode.PositionY = visualNode.MaxPositionY * (middle - (period - middle)) / middle;
                }

                this.PeriodSet = true;
            }
        }

        /// <summary>
        /// Set by Dispose and cleared by Draw. A true value makes Draw fetch a new node and
        /// rebuild.
        /// </summary>
        [NonSerialized]
        public bool IsDisposed;

        /// <summary>
        /// Extra sprite data for animated tiles: three leaf sprites or one wave sprite for fluids.
        /// It is null for other tiles and after RemoveVisualNodes.
        /// </summary>
        [NonSerialized]
        public List<VisualNode> VisualNodes;

        /// <summary>
        /// Rebuilds a tile for display. When the node is missing or the tile was disposed, a new
        /// node comes from the pool and disposal and colour state are reset. The sprite and its
        /// animation set-up are built only while Sprite is null. Node.ZOrder is applied on every
        /// call.
        /// </summary>
        public void Draw()
        {
            try
            {
                // If node was removed
                if (Node == null || IsDisposed)
                {
                    // A redrawn tile can be disposed again.
                    IsDisposed = false;
                    // Clearing disposedValue lets a later Dispose release the new node.
                    disposedValue = false;
                    colorSet = false;
                    // Handle back node
                    this.Node = MC.Curr.World.GetCCNode(MC.Curr.World.Node);

                    // A first draw order from the tile kind. It is refined below once a sprite is
                    // built.
                    if (IsBackground || TileType == Blocks.Background)
                    {
                        this.zOrder = -100;
                    }
                    else if (TileType == Blocks.Lava)
                    {
                        this.zOrder = -70;
                    }
                    else
                    {
                        this.zOrder = 99999;
                    }
                }

                // Void tiles keep their node but get no sprite.
                if (TileType == Blocks.Void)
                {
                    return;
                }

                if (Sprite == null && !string.IsNullOrEmpty(SpriteFileName))
                {
                    // Lava gets 45 frames, each 32 by 32 pixels, taken left to right along one row
                    // of the first sheet texture. Sprite is replaced on each pass, so it ends up
                    // showing the last frame.
                    if (TileType == Blocks.Lava)
                    {
                        lavaAnimation = new CCAnimation();

                        for (int ix = 0; ix < 45; ix++)
                        {
                            var spriteFrame = new CCSpriteFrame(GameController.SpriteSheet.Frames[0].Texture, new CCRect(32 * ix, 560, 32, 32));
                            this.Sprite = new CCSprite(spriteFrame);
                            this.Sprite.BlendFunc = CCBlendFunc.NonPremultiplied;
                            // Set Sprite Center
                            this.Sprite.AnchorPoint = CCPoint.AnchorMiddle;

                            // Set Antialiasing
                            this.Sprite.IsAntialiased = false;

                            lavaAnimation.AddSpriteFrame(spriteFrame);
                        }

                        // At 0.2 seconds per frame, one loop of the 45 frames takes 9 seconds.
                        lavaAnimation.DelayPerUnit = 0.2f;
                    }
                    else
                    {
                        this.Sprite = MC.Curr.World.GetSprite(SpriteFileName);
                    }

                    if (Sprite != null)
                    {
                        // Leaves use three sprites: the main one plus two extra copies, each with
                        // its own sway direction and limit.
                        if (TileType == Blocks.Leafes)
                        {
                            VisualNodes = new List<VisualNode>();
                            for (int ix = 0; ix < 3; ix++)
                            {
                                VisualNode visualNode = new VisualNode();

                                if (CCRandom.GetRandomInt(0, 100) < 50)
                                {
                                    visualNode.RotationDir = -1;
                                }
                                else
                                {
                                    visualNode.RotationDir = 1;
                                }

                                visualNode.MaxRotation = CCRandom.GetRandomFloat(8, 15);

                                visualNode.Rotation = 0;

                                // The first leaf node uses the main sprite, so the lighting and
                                // disposal code that deals with Sprite also covers it.
                                visualNode.Sprite = ix > 0 ? MC.Curr.World.GetSprite(SpriteFileName) : Sprite;
                                visualNode.Sprite.BlendFunc = CCBlendFunc.NonPremultiplied;
                                // Set Sprite Center
                                visualNode.Sprite.AnchorPoint = CCPoint.AnchorMiddle;
                                // Set Antialiasing
                                visualNode.Sprite.IsAntialiased = false;

                                // Extra leaf sprites are moved by -10 to 10 horizontally and by
                                // -20 to 0 vertically, turned to a random angle and drawn at
                                // opacity 180. The node is also scaled by 1.5.
                                if (ix > 0)
                                {
                                    float tmpx = CCRandom.GetRandomFloat(-10, 10);
                                    float tmpy = CCRandom.GetRandomFloat(-10, 10) - 10;

                                    visualNode.Sprite.PositionX += tmpx;
                                    visualNode.Sprite.PositionY += tmpy;

                                    visualNode.Sprite.Rotation = CCRandom.GetRandomFloat(0, 360);
                                    visualNode.Sprite.Opacity = 180;

                                    this.Node.Scale = 1.5f;

                                    this.Node.AddChild(visualNode.Sprite, -10);
                                }
                                else
                                {
                                    this.Node.AddChild(Sprite, -10);
                                }

                                VisualNodes.Add(visualNode);
                            }

                            // Only the per-frame callback is scheduled for leaves. It animates
                            // them while the node is visible.
                            this.Node.Schedule(PerformActivity);
                        }
                        else if (IsFluid)
                        {
                            try
                            {
                                // Fluids get a single wave node that shares the main sprite. Water
                                // bobs by up to 4 units and lava by up to 3 until
                                // DetermineWavesHeight changes that.
                                VisualNodes = new List<VisualNode>();
                                VisualNode visualNode = new VisualNode();

                                visualNode.RotationDir = 0;
                                visualNode.MoveYDir = 1;

                                if (TileType == Blocks.Water)
                                {
                                    visualNode.MaxPositionY = 4;
                                }
                                else
                                {
                                    visualNode.MaxPositionY = 3;
                                }

                                visualNode.MaxRotation = 2;

                                visualNode.Sprite = Sprite;
                                visualNode.Sprite.BlendFunc = CCBlendFunc.NonPremultiplied;

                                // Set Sprite Center
                                visualNode.Sprite.AnchorPoint = CCPoint.AnchorMiddle;
                                // Set Antialiasing
                                visualNode.Sprite.IsAntialiased = false;

                                this.Node.Scale = 1;
                                VisualNodes.Add(visualNode);
                                this.Node.AddChild(Sprite, 0);
                                this.zOrder = 999999;

                                // Flow and animation run every 0.02 seconds from this callback.
                                // The time stamp is set 5 seconds ahead, so the 2-second restart
                                // check in Update holds off for about 7 seconds.
                                this.Node.Schedule(PerformFluidActivity, 0.02f);
                                timeSinceLastPerformed = DateTime.Now.AddSeconds(5);

                                // Lava loops its frame animation. Sprite and the wave sprite are
                                // the same object here.
                                if (TileType == Blocks.Lava)
                                {
                                    var animAction = new CCRepeatForever(new CCAnimate(lavaAnimation));
                                    this.Sprite.RunAction(animAction);
                                    visualNode.Sprite.RunAction(animAction);
                                }

                                // The level is not stored (set is false), so FluidLevelSet becomes
                                // true while FilledState and IsNew stay unchanged.
                                SetFluidFillLevel(0.001f, null, false);
                            }
                            catch (Exception ex)
                            {
                                MC.Curr.LogException(ex);
                            }
                        }
                        else if (this.TileType == Blocks.Background || IsBackground)
                        {
                            // Background sprites go to the lowest draw order so other tiles are
                            // drawn over them.
                            this.Node.AddChild(Sprite, 0);
                            this.zOrder = -100;
                        }
                        else if (this.TileType == Blocks.Trunk)
                        {
                            // A trunk sprite sits at child order -1 and keeps the draw order set
                            // when the node was fetched.
                            this.Node.AddChild(Sprite, -1);
                        }
                        else if (this.TileType == Blocks.Void)
                        {
                            this.zOrder = -70;
                            this.zOrder = -70;
                        }
                        else
                        {
                            // Plain solid tiles get the highest draw order.
                            this.Node.AddChild(Sprite, 2);
                            this.zOrder = 9999999;
                        }

                    }
                }
                // Applied on every call, so a draw order changed in a previous call takes effect
                // even when no sprite is built.
                Node.ZOrder = zOrder;
            }
            catch (Exception uu)
            {
				MC.Curr.LogException(uu);
			}
        }

        /// <summary>
        /// Marks the tile as seen 5 seconds from now, so DisposeIfNecessary, with its 2-second
        /// threshold, does not queue it for about 7 seconds.
        /// </summary>
        internal void Reload()
        {
            this.LastTimeVisible = DateTime.Now.AddSeconds(5);
        }

        public string SpriteFileName { get; set; }

        /// <summary>
        /// Only the world fields change. The cached Position and the node position stay as they are
        /// until UpdatePosition runs.
        /// </summary>
        public void SetLocation(int x, int y)
        {
            worldX = x;
            worldY = y;
        }

        /// <summary>
        /// Moves the node to the location worked out from worldX and LocalY, the same inputs
        /// Position uses.
        /// </summary>
        public void UpdatePosition()
        {
            if (Node != null)
            {
                var loc = Location.GetLoc(worldX, this.LocalY);

                Node.PositionX = loc.X;
                Node.PositionY = loc.Y;
            }
        }

        /// <summary>
        /// Takes the tool's strength against this tile, or 1 without a tool. The result is
        /// subtracted from HP without clamping, so HP can fall below zero. The crack overlay and
        /// highlight are then updated.
        /// </summary>
        internal void HitWithTool(GameEntity usedTool)
        {
            int toolStrength = 1;

            // The is check already fails for a null usedTool, so the null check does not change
            // the result.
            if (usedTool != null && usedTool is Tool)
            {
                toolStrength = ((Tool)usedTool).GetStengthAgainst(this);
            }

            HP -= toolStrength;

            UpdateDestroyingImage();
            Highlight();
        }

        /// <summary>
        /// Takes the crack sprite off the node and hides it. currentDestroyingLevel is left as it
        /// is, so the crack stages continue from their last stage.
        /// </summary>
        public void RemoveDestroyingImage()
        {
            if (Node != null && destroyingSprite != null)
            {
                Node.RemoveChild(destroyingSprite, true);
                destroyingSprite.Visible = false;
            }
        }

        /// <summary>
        /// Shows crack frames 1 to 3 as HP falls. Each stage is entered only from the one before
        /// it, so at most one stage is added per call. Every call also records the hit time that
        /// Update uses for regeneration.
        /// </summary>
        private void UpdateDestroyingImage()
        {         
            try
            {
                // Convert.ToInt32 rounds the percentage. For example, 24 of 32 HP gives 75, and 21
                // of 32 gives 65.625, which rounds to 66.
                int percentage = Convert.ToInt32(((float)HP / (float)InitialHP) * 100.0f);
                CCSpriteFrame spriteFrame = null;
                bool changed = false;

                // Stage 1 needs a value from 67 to 89 while stage 0 is current. A hit that drops
                // HP from full to 66% or lower leaves stage 0 in place, and later hits do not move
                // it on.
                if (percentage > 66 && percentage < 90 && this.currentDestroyingLevel == 0)
                {
                    changed = true;
                    currentDestroyingLevel = 1;
                    spriteFrame = GameController.SpriteSheet.Frames.Find(item => item.TextureFilename == string.Format(DesroyingSpriteName, 1));
                }

                if (percentage > 33 && percentage <= 66 && this.currentDestroyingLevel == 1)
                {
                    changed = true;
                    currentDestroyingLevel = 2;
                    spriteFrame = GameController.SpriteSheet.Frames.Find(item => item.TextureFilename == string.Format(DesroyingSpriteName, 2));
                }

                // Negative HP gives a negative percentage, which does not match this range.
                if (percentage >= 0 && percentage <= 33 && this.currentDestroyingLevel == 2)
                {
                    changed = true;
                    this.currentDestroyingLevel++;
                    spriteFrame = GameController.SpriteSheet.Frames.Find(item => item.TextureFilename == string.Format(DesroyingSpriteName, 3));
                }

                // Nothing changes if the sheet has no frame with the formatted name. The stage
                // still goes up, so that crack image is skipped.
                if (changed && spriteFrame != null)
                {
                    // Only one crack sprite is attached at a time: the old one is removed before
                    // the next is added.
                    if (destroyingSprite != null)
                        Node.RemoveChild(this.destroyingSprite, true);

                    destroyingSprite = new CCSprite(spriteFrame);
                    this.destroyingSprite.BlendFunc = CCBlendFunc.NonPremultiplied;
                    // Set Sprite Center
                    this.destroyingSprite.AnchorPoint = CCPoint.AnchorMiddle;
                    // Set Antialiasing
                    this.destroyingSprite.IsAntialiased = false;

                    // Child order 9999 places the crack over the tile's own sprites.
                    this.Node.AddChild(this.destroyingSprite, 9999);
                }

                // Set even when no stage changed, so each hit restarts the 5-second wait before
                // regeneration.
                lastTimeDestroyed = DateTime.Now;
            }
            catch (Exception ex)
            {
                MC.Curr.LogException(ex);
            }
        }

        /// <summary>
        /// Removes the crack sprite and restores full HP and stage 0. The destroyingSprite field
        /// still refers to the removed sprite, so a later removal does the same call again.
        /// </summary>
        private void Regenerate()
        {
            if (destroyingSprite != null)
                Node.RemoveChild(this.destroyingSprite, true);

            currentDestroyingLevel = 0;

            HP = this.InitialHP;
        }

        /// <summary>
        /// A bare-hand hit always does 1 damage, and unlike HitWithTool it does not highlight the
        /// tile.
        /// </summary>
        internal void HitWithHand()
        {
            HP -= 1;
            UpdateDestroyingImage();
        }

        /// <summary>
        /// Calls Detatch on each attached entity with this tile. It walks from the end, so the
        /// remaining indices stay valid if Detatch removes the entity from this list.
        /// </summary>
        internal void DetatchAllEntities()
        {
            try
            {
                try
                {
                    // Argument and index errors stop the loop and are ignored, and any other
                    // exception is logged.
                    for (int ix = (Entities.Count - 1); ix >= 0; ix--)
                    {
                        Entities[ix].Detatch(this);
                    }

                }
                catch (ArgumentException)
                {

                }
                catch (IndexOutOfRangeException)
                {

                }
            }
            catch (Exception ex)
            {
                MC.Curr.LogException(ex);
            }
        }

        public override bool Equals(object obj)
        {
            // Tiles are equal by position and kind, and hash by them too.
            Tile tile = obj as Tile;

            return tile != null && this.worldX == tile.worldX && this.worldY == tile.worldY && this.TileType == tile.TileType;
        }

        /// <summary>
        /// Uses the same three fields that Equals compares, so equal tiles get equal hash codes.
        /// </summary>
        public override int GetHashCode()
        {
            return HashCode.Combine(worldX, worldY, TileType);
        }

        /// <summary>
        /// Looks through the eight surrounding tiles for one of the same type other than
        /// excludedTile, which is compared by reference. Background neighbours count only when
        /// includeBackgrounds is true.
        /// </summary>
        internal bool HasSimilarNeighbour(bool includeBackgrounds, Tile excludedTile)
        {
            var neighbours = MC.Curr.World.GetSurroundingTilesDiagonal(this.worldX, this.worldY, 1);

            foreach (var neighbour in neighbours)
            {
                // The non-short-circuit | evaluates both sides, and the result is the same as with
                // ||.
                if (neighbour != excludedTile && neighbour.TileType == this.TileType && (!neighbour.IsBackground | includeBackgrounds))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// True if any of the eight surrounding tiles, diagonals included, is natural.
        /// </summary>
        internal bool HasNaturalNeighbour()
        {
            var neighbours = MC.Curr.World.GetSurroundingTilesDiagonal(this.worldX, this.worldY, 1);

            foreach (var neighbour in neighbours)
            {
                if (neighbour.IsNatural)
                {
                    return true;
                }
            }

            return false;
        }


        /// <summary>
        /// Tints the sprite from the given light. Tiles that give off light stay white. Water mixes
        /// sky colour with 70% of the light, background tiles use the background tint, and other
        /// tiles use the normal tint. Tiles at worldY 35 or below whose colour is almost black are
        /// hidden.
        /// </summary>
        internal void ApplyLight(Light light)
        {
            CCColor3B finalColor;

            // Lava's light value of 255 takes this branch, so lava and its wave sprite are shown
            // at full brightness with no lighting applied.
            if (LightEmitting != null && LightEmitting.LightValue > 0)
            {
                Sprite.Color = new CCColor3B(255, 255, 255);

                if (VisualNodes != null)
                {
                    foreach (var visualNode in VisualNodes)
                    {
                        if (visualNode.Sprite != null)
                        {
                            visualNode.Sprite.Color = new CCColor3B(255, 255, 255);
                        }
                    }
                }

                return;
            }
            else
            {
                // A highlighted tile clears colorSet so that the normal colour is painted again in
                // this call.
                if (Highlighted)
                {
                    colorSet = false;
                }
            }

            if (this.TileType == Blocks.Water && MC.Curr.World != null && MC.Curr.World.Sky != null)
            {
                var skyColor = MC.Curr.World.Sky.SkyColor;
                // A light value of 200 gives 140 for the sky-coloured water light.
                var waterLight = new Light(skyColor, (int)(light.LightValue * 0.7f));
                finalColor = waterLight.GetColor();

                // Lit water switches from the non-premultiplied blend set in Draw to alpha
                // blending.
                Sprite.BlendFunc = CCBlendFunc.AlphaBlend;
            }
            else if (IsBackground)
            {
                finalColor = light.GetColorForBackground();
            }
            else
            {
                finalColor = light.GetColor();
            }

            // A repaint happens when any channel moves by more than 5 or when the highlight has to
            // be cleared. This also removes the white from Highlight.
            if (ColorChanged(finalColor) || Highlighted)
            {
                Highlighted = false;
                SpriteColor = finalColor;
                Sprite.Color = SpriteColor;

                colorSet = true;
            }

            // A tile whose first light was within 5 of the stored colour is still painted once.
            // SpriteColor starts as black, so black is used.
            if (!colorSet)
            {
                colorSet = true;
                SpriteColor = new CCColor3B(0, 0, 0);
                Sprite.Color = SpriteColor;
            }

            if (Node != null)
            {
                // All channels below 10 count as dark. Such tiles are hidden only at worldY 35 or
                // below, and above that dark tiles stay visible.
                if (worldY <= 35 && SpriteColor.R < 10 && SpriteColor.G < 10 && SpriteColor.B < 10)
                {
                    Node.Visible = false;
                }
                else
                {
                    Node.Visible = true;
                }
            }
        }

        /// <summary>
        /// Adds the tile to its chunk's TilesToDispose list, created on first use, once it has been
        /// out of sight for more than 2 seconds. Tiles without a node or without a chunk are
        /// skipped.
        /// </summary>
        internal void DisposeIfNecessary()
        {
            if (Node == null)
            {
				return;
			}

            // Check if can be removed and remove if necessary
            if ((DateTime.Now - LastTimeVisible).TotalSeconds > 2 && CurrentChunk != null)
            {
                // The list is created on first use.
                if (CurrentChunk.TilesToDispose == null)
                {
                    CurrentChunk.TilesToDispose = new List<Tile>();
                }

                CurrentChunk.TilesToDispose.Add(this);
            }
		}

        /// <summary>
        /// Compares against the last applied colour with a tolerance of 5 per channel: 100 against
        /// 106 counts as changed, 100 against 105 does not. Byte channels are widened to int before
        /// subtracting, so the result cannot wrap.
        /// </summary>
        bool ColorChanged(CCColor3B newSpriteColor)
        {
            return Math.Abs(SpriteColor.R - newSpriteColor.R) > 5 ||
                Math.Abs(SpriteColor.G - newSpriteColor.G) > 5 ||
                Math.Abs(SpriteColor.B - newSpriteColor.B) > 5;
        }

        /// <summary>
        /// Gives the node back to the world pool and drops the visual nodes. The Node field is
        /// kept, so callers such as Dispose still detach it and clear it.
        /// </summary>
        internal void RemoveNode()
        {
            MC.Curr.World.PutCCNode(Node);
            RemoveVisualNodes();
            colorSet = false;
        }

        /// <summary>
        /// Returns any pooled nodes held by visual nodes and sets the list to null. The leaf and
        /// fluid code then sees no extra sprites.
        /// </summary>
        private void RemoveVisualNodes()
        {
            if (VisualNodes != null && VisualNodes.Count > 0)
            {
                foreach (var visualNode in VisualNodes)
                {
                    if (visualNode.Node != null)
                    {
                        MC.Curr.World.PutCCNode(visualNode.Node);
                    }
                }
            }

            // Set to null even when the list was empty or no nodes were returned.
            VisualNodes = null;
        }

        #region IDisposable Support
        /// <summary>
        /// Makes repeated Dispose calls do nothing. Draw clears it when it rebuilds the tile.
        /// </summary>
        bool disposedValue = false;

        /// <summary>
        /// Releases the sprite and then the node back to the world pools, then disposes any visual
        /// nodes that are left. RemoveNode already sets VisualNodes to null, so that loop only runs
        /// when there was no node.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // The sprite goes back to the pool before it is detached from its parent, and
                    // the field is cleared so that Draw builds a new one.
                    if (Sprite != null)
                    {
                        MC.Curr.World.PutSprite(Sprite);
                        this.Sprite.RemoveFromParent(true);

                        this.Sprite = null;
                    }

                    // The node is detached and its field cleared after RemoveNode, so the next
                    // Draw fetches a new node.
                    if ((Node != null))
                    {
                        RemoveNode();
                        Node.RemoveFromParent(true);

                        Node = null;
                    }

                    if (VisualNodes != null)
                    {
                        foreach (var visualNode in VisualNodes)
                        {
                            visualNode.Dispose();
                        }
                    }

                    // IsDisposed makes Draw fetch a new node, and clear disposedValue so that the
                    // next Dispose gives that node back.
                    IsDisposed = true;
                }

                disposedValue = true;
            }
        }

        /// <summary>
        /// Public entry point. Any exception during release is shown, not thrown to the caller.
        /// </summary>
        public void Dispose()
        {
            try
            {
                Dispose(true);
            }
            catch (Exception ex)
            {
                MC.Curr.ShowException(ex);
            }
        }
        #endregion
    }
}
#endregion
