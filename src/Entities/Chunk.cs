/*
 * Holds one vertical slice of the world: a row-major byte map of block ids, a grid of Tile objects
 * filled on demand from that map, a solid/void grid, a pathfinding grid, a light grid and the
 * entities standing in the slice. GenerateChunk fills the byte map, one-shot passes (FillFluids,
 * AddUnderegroundStuff, AddDungeonsWithTreasures, GrowTrees) decorate it, and UpdateCollisions
 * then derives the solid/void and pathfinding grids and marks the chunk loaded. A callback
 * scheduled on the chunk's node grows flora and disposes hidden tiles over time. ShowTiles shows
 * or hides tiles and entities around the camera and applies light that UpdateLightmap computes on
 * a thread-pool worker. Horizontal coordinates are converted between world and local with
 * GetWorldX and GetLocalX, while Y is shared by both, and the left and right neighbour links let
 * light and collision lookups reach one chunk to either side.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CocosSharp;
using Minecolony.Entities.GameEntities;
using Minecolony.Shared.Entities;
using Minecolony.Utils;
using System.Threading.Tasks;

namespace Minecolony.Entities
{
    /// <summary>
    /// Serializable, but the render node, collisions, light map, flora caches and disposal list are
    /// marked NonSerialized and come back null after deserialization, because field initializers do
    /// not run then; Reload, through Initialize, rebuilds the collisions, light map and draw node,
    /// and the getters and timers below recreate the rest when they find it null.
    /// </summary>
    [Serializable]
    public class Chunk : IDisposable
    {
        public const int BLOCK_SIZE = GConst.TileWidth;

        /// <summary>
        /// Created on first use by the Node getter, so a deserialized chunk gets a fresh node the
        /// first time anything asks for one.
        /// </summary>
        [NonSerialized] private CCNode node;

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
        /// False after construction, after a failed generation and after Dispose; UpdateCollisions
        /// and Reload set it to true, and UpdateLightmap only runs an unforced pass while it is
        /// true.
        /// </summary>
        public bool ChunkLoaded;
        /// <summary>
        /// Created by Initialize, and created again on demand by UpdateCollisions and
        /// GetCollisionAt when it is found null.
        /// </summary>
        [NonSerialized] public MapCollisions Collisions;
        /// <summary>
        /// Neighbour links that GetLight, GetCollisionAt and UpdateLightmap follow when a
        /// coordinate leaves this chunk horizontally; either one may be null at the edge of the
        /// loaded area.
        /// </summary>
        public Chunk RightChunk { get; set; }
        public Chunk LeftChunk { get; set; }
        /// <summary>
        /// Starts 60 seconds in the past so that the first UpdateLightmap call already passes the
        /// one-second throttle.
        /// </summary>
        public DateTime LastTimeLightMapUpdate = DateTime.Now.AddSeconds(-60);
        private int groundLevel;

        public int GroundLevel
        {
            get { return groundLevel; }
        }

        public int X { get; set; }
        /// <summary>
        /// One byte per cell, indexed y * ChunkWidth + localX and cast to Blocks; null until
        /// GenerateChunk allocates it. Height, sunlight and block-light passes read block ids
        /// straight from here, and GetTileAt builds Tile objects from it.
        /// </summary>
        protected byte[] map;

        public byte[] Map
        {
            get { return map; }
        }

        /// <summary>
        /// Indexed [localX, y]; true means the cell blocks movement. UpdateSolidVoidMap rebuilds it
        /// from the world's tiles, MakeSolid and MakeVoid edit single cells, and IsSolid reads it.
        /// </summary>
        public bool[,] solidVoidMap;
        /// <summary>
        /// Scanned every five seconds by DisposeIfNecessary; a tile listed here is disposed only
        /// once its node is hidden.
        /// </summary>
        [NonSerialized] public List<Tile> TilesToDispose = new List<Tile>();

        public List<GameEntity> Entities { get; set; }

        /// <summary>
        /// Same flat index as map. Entries are Light objects that ResetLight creates when missing,
        /// and the worker thread started by UpdateLightmap writes them.
        /// </summary>
        [NonSerialized] public Light[] lightMap;

        /// <summary>
        /// Cache of Tile objects indexed [localX, y]; a null entry is filled from map by GetTileAt
        /// on first access, and RemoveTile clears the entry again.
        /// </summary>
        public Tile[,] TileMap;
        [NonSerialized] public bool LightmapAtLeastOnceCalculated;

        private bool lightmapUpdating;
        /// <summary>
        /// Indexed [localX, y]; true marks a cell a walker may occupy or pass through.
        /// UpdatePathfindingMap rebuilds it at most every five seconds and GetMapForPathFinder
        /// copies it out.
        /// </summary>
        private bool[,] localPathMap;
        /// <summary>
        /// Held by the worker thread for a whole light pass, so two queued passes never interleave
        /// on lightMap; UpdateLightmap recreates it if it is found null.
        /// </summary>
        private object lockObj = new object();
        public bool InitialTreeGrowthDone { get; internal set; }

        /// <summary>
        /// Starts 60 seconds in the past so the first UpdatePathfindingMap call passes its
        /// five-second throttle.
        /// </summary>
        public DateTime LastTimePathfindingMapUpdate = DateTime.Now.AddSeconds(-60);

        /// <summary>
        /// Flora caches of local positions, rebuilt by the scan in UpdateFlora: trunks and
        /// saplings, dirt with air above, and grass.
        /// </summary>
        [NonSerialized] private List<Location> treeLocations = new List<Location>();
        [NonSerialized] private List<Location> dirtLocations = new List<Location>();
        [NonSerialized] private List<Location> grassLocations = new List<Location>();

        /// <summary>
        /// Starts 100 seconds in the past so the first flora pass rescans the chunk.
        /// </summary>
        [NonSerialized] private DateTime lastTimeTreeLocationUpdated = DateTime.Now.AddSeconds(-100);
        /// <summary>
        /// Both timers add up frame seconds passed to Activity and are reset to zero when their
        /// threshold is crossed.
        /// </summary>
        private float disposeIfNecessaryTimer;
        private float updateTreesTimer;

        /// <summary>
        /// Scans the column from the top row down and returns the first row whose block is solid or
        /// fluid, looked up by id in the shared Tiles.Instance.TempTiles table rather than in
        /// TileMap. A column whose only such block is at row 0, and an empty column, both return 0;
        /// a localX outside 0..ChunkWidth-1 returns -1. For example, grass at row 40 with air above
        /// it gives 40.
        /// </summary>
        public int GetHeightAt(int localX)
        {
            if (localX >= 0 && localX < GConst.ChunkWidth)
            {
                for (var y = GConst.ChunkHeight - 1; y >= 0; y--)
                {
                    var blockId = map[y * GConst.ChunkWidth + localX];
                    var tile = Tiles.Instance.TempTiles[blockId];
                    if (tile.IsSolid || tile.IsFluid)
                    {
                        return y;
                    }
                }

                return 0;
            }

            return -1;
        }

        /// <summary>
        /// One-shot flags with private setters; each is set by the first run of its pass, which
        /// makes later calls to that pass no-ops.
        /// </summary>
        public bool InitialFluidsFill { get; private set; }
        public bool InitialTreasuresAdded { get; private set; }
        public bool InitialUndergroundStuffAdded { get; private set; }
        public bool InitialFlowersGrowthDone { get; private set; }

        /// <summary>
        /// Holds the black rectangle drawn behind the chunk; Initialize adds it with z-order -1000
        /// so it sits behind the node's other children.
        /// </summary>
        [NonSerialized] private CCDrawNode drawNode;
        /// <summary>
        /// Set once the rectangle is drawn, so repeated calls to CreateUnderBottomBackground do not
        /// draw it again on the same draw node.
        /// </summary>
        [NonSerialized] private bool underBottomCreated;
        public bool IsInitialized;
        /// <summary>
        /// Frequency applied to noise coordinates; it stays 0 until GenerateChunk sets 0.02, so
        /// noise asked for before generation sees the same input on every cell.
        /// </summary>
        protected float scale;

        /// <summary>
        /// Declared async void, so callers cannot await it: with async true it returns at the await
        /// while the generator is still filling map on a thread-pool thread. Any exception,
        /// including one thrown inside the generator, is caught here, logged, and leaves
        /// ChunkLoaded false. groundLevel and scale are set before the generator is created, and
        /// map is allocated before generation starts.
        /// </summary>
        public async void GenerateChunk(int seed, bool async = true)
        {
            try
            {
                groundLevel = GConst.GroundLevel;
                scale = 0.02f;

                var worldGenerator = new StandardWorldGenerator(this, seed);
                map = new byte[GConst.ChunkWidth * GConst.ChunkHeight];
                if (async)
                {
                    await Task.Run(() => { worldGenerator.GenerateProceduralWorld(); });
                }
                else
                {
                    worldGenerator.GenerateProceduralWorld();
                }

                CreateUnderBottomBackground();
            }
            catch (Exception e)
            {
                ChunkLoaded = false;
                MC.Curr.LogException(e);
            }
        }

        /// <summary>
        /// Runs 100 forced flora passes. A forced pass rescans the chunk and skips the light and
        /// random gates, so the first pass turns a sapling into a trunk with a leaf above, and each
        /// later pass adds one trunk block under a new top leaf until the height check in GrowTrees
        /// stops it; grass cells in the flower noise bands also get a plant on the first pass. The
        /// parameterless call reaches UpdateFlora(true), which in turn calls the private
        /// GrowTrees(bool) overload.
        /// </summary>
        public void GrowTrees()
        {
            for (int i = 0; i < 100; i++)
            {
                UpdateFlora(true);
            }

            InitialTreeGrowthDone = true;
        }

        /// <summary>
        /// Cached subsets of Entities. AddEntity and RemoveEntity keep them current right away, and
        /// each getter below replaces its list with a fresh filter of Entities at most once per
        /// second.
        /// </summary>
        private List<GameEntity> animals = new List<GameEntity>();
        public DateTime lastTimeAnimalsCounted = DateTime.Now.AddSeconds(-60);
        private List<GameEntity> ships = new List<GameEntity>();
        public DateTime lastTimeShipsCounted = DateTime.Now.AddSeconds(-60);
        private List<GameEntity> citizens = new List<GameEntity>();

        /// <summary>
        /// Filters Entities again only when more than a second has passed since the last filter,
        /// otherwise returns the cached list; two reads half a second apart return the same list
        /// instance.
        /// </summary>
        public List<GameEntity> Animals
        {
            get
            {
                var current = DateTime.Now;
                if ((current - lastTimeAnimalsCounted).TotalSeconds > 1)
                {
                    lastTimeAnimalsCounted = current;
                    animals = Entities.Where(x => x is FriendlyNPC && ((FriendlyNPC) x).IsAnimal).ToList();
                }

                return animals;
            }
        }

        /// <summary>
        /// Same one-second refresh as Animals, matching every Ship in Entities.
        /// </summary>
        public List<GameEntity> Ships
        {
            get
            {
                var current = DateTime.Now;
                if ((current - lastTimeShipsCounted).TotalSeconds > 1)
                {
                    lastTimeShipsCounted = current;
                    ships = Entities.Where(x => x is Ship).ToList();
                }

                return ships;
            }
        }

        public DateTime lastTimeCitizensCounted = DateTime.Now.AddSeconds(-60);
        private List<GameEntity> enemies = new List<GameEntity>();


        /// <summary>
        /// Same one-second refresh, matching every Citizen.
        /// </summary>
        public List<GameEntity> Citizens
        {
            get
            {
                var current = DateTime.Now;
                if ((current - lastTimeCitizensCounted).TotalSeconds > 1)
                {
                    lastTimeCitizensCounted = current;
                    citizens = Entities.Where(x => x is Citizen).ToList();
                }

                return citizens;
            }
        }

        public DateTime lastTimeEnemiesCounted = DateTime.Now.AddSeconds(-60);

        /// <summary>
        /// Same one-second refresh, matching every Enemy.
        /// </summary>
        public List<GameEntity> Enemies
        {
            get
            {
                var current = DateTime.Now;
                if ((current - lastTimeEnemiesCounted).TotalSeconds > 1)
                {
                    lastTimeEnemiesCounted = current;
                    enemies = Entities.Where(x => x is Enemy).ToList();
                }

                return enemies;
            }
        }

        /// <summary>
        /// Initialize runs here, before Entities exists, and schedules the per-frame Activity
        /// callback on the node. map stays null until GenerateChunk allocates it, while the
        /// solid/void grid and the tile cache are allocated here.
        /// </summary>
        public Chunk(int x)
        {
            X = x;
            solidVoidMap = new bool[GConst.ChunkWidth, GConst.ChunkHeight];

            Initialize();
            ChunkLoaded = false;
            Entities = new List<GameEntity>();
            TileMap = new Tile[GConst.ChunkWidth, GConst.ChunkHeight];
        }

        /// <summary>
        /// Rebuilds the solid/void grid from the world's tiles, asks MapCollisions to populate
        /// itself from this chunk up to ten times until it reports success, then refreshes the
        /// pathfinding map, which is a no-op if it was rebuilt within the last five seconds. Only
        /// after those steps is ChunkLoaded set, and an exception along the way is logged and
        /// leaves the flag unchanged.
        /// </summary>
        internal void UpdateCollisions()
        {
            try
            {
                if (Collisions == null)
                {
                    Collisions = new MapCollisions();
                }

                Collisions.Chunk = this;
                UpdateSolidVoidMap();
                var populated = false;
                for (var i = 0; i < 10 && !populated; i++)
                {
                    populated = Collisions.PopulateFrom(this);
                }

                UpdatePathfindingMap();

                ChunkLoaded = true;
            }
            catch (Exception e)
            {
                MC.Curr.LogException(e);
            }
        }

        /// <summary>
        /// Does nothing without a light map or while the flag is set; otherwise it runs at most
        /// once a second unless forced, and an unforced call also waits for ChunkLoaded. The light
        /// work goes to the thread pool, and the calling thread goes on to the neighbour updates
        /// and the flag reset without waiting for it.
        /// </summary>
        public void UpdateLightmap(bool force = false)
        {
            try
            {
                if (lightMap == null)
                {
                    return;
                }

                if (lightmapUpdating)
                {
                    return;
                }

                var current = DateTime.Now;

                if ((ChunkLoaded && ((current - LastTimeLightMapUpdate).TotalSeconds >= 1)) || force)
                {
                    if (lockObj == null)
                    {
                        lockObj = new object();
                    }

                    lightmapUpdating = true;
                    LastTimeLightMapUpdate = current;
                    // The worker, under lockObj, zeroes the light, lays sunlight down each column,
                    // stamps entity emitters, then runs two passes over a band of rows 11 above
                    // and below the player: one left to right and bottom to top, one right to left
                    // and top to bottom, so light spreads in both directions. With the player at
                    // row 5, startY is clamped from -6 to 0 and endY is 16; the first pass covers
                    // rows 0 to 15 and the second rows 16 down to 0.
                    ThreadPool.QueueUserWorkItem(o =>
                    {
                        try
                        {
                            lock (lockObj)
                            {
                                ResetLight();
                                ApplySunLight();
                                ApplyLightEmiters();

                                var radius = 11;
                                var startY = MC.Curr.World.Player.LocationY - radius;
                                var endY = MC.Curr.World.Player.LocationY + radius;

                                if (startY < 0)
                                {
                                    startY = 0;
                                }

                                if (endY >= GConst.ChunkHeight)
                                {
                                    endY = GConst.ChunkHeight - 1;
                                }

                                for (var x = 0; x < GConst.ChunkWidth; x++)
                                {
                                    for (var y = startY; y < endY; y++)
                                    {
                                        UpdateLightmapAt(x, y);
                                    }
                                }

                                for (var x = GConst.ChunkWidth - 1; x >= 0; x--)
                                {
                                    for (var y = endY; y >= startY; y--)
                                    {
                                        UpdateLightmapAt(x, y);
                                    }
                                }

                                LightmapAtLeastOnceCalculated = true;
                            }
                        }
                        catch (Exception e)
                        {
                            MC.Curr.ShowException(e);
                        }
                    });

                    // Only the chunk the world treats as current asks its neighbours to update;
                    // they go through the same throttle and are not the current chunk, so the
                    // request does not spread further.
                    if (this == MC.Curr.World.CurrentChunk)
                    {
                        if (LeftChunk != null)
                        {
                            LeftChunk.UpdateLightmap();
                        }

                        if (RightChunk != null)
                        {
                            RightChunk.UpdateLightmap();
                        }
                    }

                    lightmapUpdating = false;
                }
            }
            catch (Exception e)
            {
                MC.Curr.LogException(e);
            }
        }

        /// <summary>
        /// Accepts a world or local x, since GetLocalX leaves 0..ChunkWidth-1 unchanged; y is used
        /// as given.
        /// </summary>
        internal void MakeVoid(int x, int y)
        {
            solidVoidMap[GetLocalX(x), y] = false;
        }

        internal void MakeSolid(int x, int y)
        {
            solidVoidMap[GetLocalX(x), y] = true;
        }

        /// <summary>
        /// Builds a fixed 64 by 64 grid whose columns 0 to 31 come from map1 and columns 32 to 63
        /// from map2 at x % 32; column 40, for example, reads map2[8, y]. Both inputs must
        /// therefore be at least 32 columns by 64 rows.
        /// </summary>
        internal static bool[,] MergePathFinderMaps(bool[,] map1, bool[,] map2)
        {
            var res = new bool[64, 64];

            for (var y = 0; y < 64; y++)
            {
                for (var x = 0; x < 64; x++)
                {
                    if (x < 32)
                    {
                        res[x, y] = map1[x, y];
                    }
                    else
                    {
                        res[x, y] = map2[x % 32, y];
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// Refreshes the local path grid, subject to its five-second throttle, then copies it into
        /// globalMap shifted right by startX.
        /// </summary>
        internal void GetMapForPathFinder(ref bool[,] globalMap, int startX, int startWorldX)
        {
            UpdatePathfindingMap();
            if (localPathMap == null)
            {
                for (var i = 0; i < 5; i++)
                {
                    if (localPathMap != null)
                    {
                        break;
                    }

                    Task.Delay(25);
                }
            }

            // Copies every row; globalMap must be at least startX + ChunkWidth columns wide and
            // ChunkHeight rows high, so passing startX = ChunkWidth places this chunk in the
            // second block of columns.
            for (int y = 0; y < GConst.ChunkHeight; y++)
            {
                for (int x = startX; x < startX + GConst.ChunkWidth; x++)
                {
                    globalMap[x, y] = localPathMap[x - startX, y];
                }
            }
        }

        /// <summary>
        /// A cell counts as solid only when its tile exists, is neither of the Background type nor
        /// flagged background, and is itself solid or has a solid first attached entity; a missing
        /// tile, or a Background-type tile even with IsSolid set, leaves the cell void. Tiles are
        /// fetched through the world by world X.
        /// </summary>
        private void UpdateSolidVoidMap()
        {
            try
            {
                for (int y = 0; y < GConst.ChunkHeight; y++)
                {
                    for (int x = 0; x < GConst.ChunkWidth; x++)
                    {
                        var tile = MC.Curr.World.GetTileAt(GetWorldX(x), y);
                        if (tile != null)
                        {
                            if ((tile.TileType != Blocks.Background && !tile.IsBackground) &&
                                (tile.IsSolid || (tile.Entities.Count > 0 && tile.Entities[0].IsSolid)))
                            {
                                solidVoidMap[x, y] = true;
                                continue;
                            }
                        }

                        solidVoidMap[x, y] = false;
                    }
                }

                return;
            }
            catch (Exception e)
            {
                MC.Curr.LogException(e);
            }
        }

        /// <summary>
        /// Throttled to once every five seconds. A fresh all-false grid is filled by calling
        /// CanPass on each cell, row by row from the bottom; because CanPass also marks cells above
        /// and below the one it checks, and skips cells already marked, the visiting order affects
        /// which rules get applied to each cell.
        /// </summary>
        internal void UpdatePathfindingMap()
        {
            try
            {
                var current = DateTime.Now;
                if ((current - LastTimePathfindingMapUpdate).TotalSeconds >= 5)
                {
                    LastTimePathfindingMapUpdate = current;
                    if (solidVoidMap == null)
                    {
                        UpdateSolidVoidMap();
                    }

                    localPathMap = new bool[GConst.ChunkWidth, GConst.ChunkHeight];
                    for (var y = 0; y < GConst.ChunkHeight; y++)
                    {
                        for (var x = 0; x < GConst.ChunkWidth; x++)
                        {
                            CanPass(x, y);
                        }
                    }
                }

                return;
            }
            catch (Exception e)
            {
                MC.Curr.LogException(e);
            }
        }

        internal void Save()
        {

            for (var i = Entities.Count - 1; i >= 0; i--)
            {
                var entity = Entities[i];
                var x = entity.LocationX;
                var y = entity.LocationY;
            }
        }

        /// <summary>
        /// True when the cell and the one above are both free; IsSolid treats anything outside this
        /// chunk's grid as free, so the top row always has free space above it.
        /// </summary>
        public bool CanFitIn(int worldX, int worldY)
        {
            var localX = GetLocalX(worldX);
            var localY = worldY;
            var aboveSolid = IsSolid(localX, localY + 1);
            var current = IsSolid(localX, localY);
            return !current && !aboveSolid;
        }

        /// <summary>
        /// A cell is standable with solid ground below and free space at the cell and above it.
        /// Failing that, water directly below, looked up through the world, also counts. At row 0
        /// the cell below is outside the grid and reads as not solid, so only the water case can
        /// make it standable.
        /// </summary>
        public bool CanStandIn(int worldX, int worldY)
        {
            var localX = GetLocalX(worldX);
            var localY = worldY;
            var aboveSolid = IsSolid(localX, localY + 1);
            var current = IsSolid(localX, localY);
            var belowSolid = IsSolid(localX, localY - 1);
            var res = (belowSolid && !current && !aboveSolid);

            if (!res)
            {
                var tile = MC.Curr.World.GetTileAt(worldX, worldY - 1);
                if (tile != null && tile.TileType == Blocks.Water)
                {
                    res = true;
                }
            }

            return res;
        }

        /// <summary>
        /// Bounds-checked read of the solid/void grid; out-of-range coordinates return false rather
        /// than throwing.
        /// </summary>
        public bool IsSolid(int localX, int localY)
        {
            return (localX >= 0) && (localX < GConst.ChunkWidth) && (localY >= 0) && (localY < GConst.ChunkHeight) &&
                   (solidVoidMap[localX, localY]);
        }

        /// <summary>
        /// Marks walkable cells in localPathMap. A standable cell marks itself and the one above
        /// (clamped to the top row). A non-standable cell that has room, with a standable neighbour
        /// one column left or right at the same row, one above or one below, marks itself and the
        /// one above, then looks down up to six rows for the first solid block and marks the run of
        /// cells above it. With localY 10 and a solid block at row 6, that run covers rows 7 and 8.
        /// </summary>
        public void CanPass(int x, int y)
        {
            if (localPathMap[x, y])
            {
                return;
            }

            var worldX = GetWorldX(x);
            var localY = y;
            var res = CanStandIn(worldX, localY);
            localPathMap[x, y] = res;

            if (res)
            {
                localPathMap[x, System.Math.Min(GConst.ChunkHeight - 1, y + 1)] = true;
            }

            // Without the guard this cell could be reached from a non-standable start; the else
            // branch belongs to the standable case.
            if (!res)
            {
                if (CanFitIn(worldX, localY) &&
                    (CanStandIn(worldX - 1, localY + 1) || CanStandIn(worldX + 1, localY + 1) ||
                     CanStandIn(worldX - 1, localY) ||
                     CanStandIn(worldX + 1, localY) || CanStandIn(worldX - 1, localY - 1) ||
                     CanStandIn(worldX + 1, localY - 1)))
                {
                    localPathMap[x, System.Math.Min(y + 1, GConst.ChunkHeight - 1)] = true;
                    localPathMap[x, y] = true;
                    for (var i = System.Math.Min(localY - 1, GConst.ChunkHeight - 1); i >= System.Math.Max(localY - 6, 0); i--)
                    {
                        if (IsSolid(x, i))
                        {
                            for (var j = i + 1; j < System.Math.Min(localY - 1, GConst.ChunkHeight - 1); j++)
                            {
                                localPathMap[x, j] = true;
                            }

                            break;
                        }
                    }
                }
            }
            else
            {
                // For a standable cell below row 62, the cell two rows up is also marked when it
                // is not solid.
                if (y < 62 && !IsSolid(x, y + 2))
                {
                    localPathMap[x, y + 2] = true;
                }
            }
        }

        /// <summary>
        /// Creates any missing Light object before zeroing it, so the sun and emitter passes that
        /// follow can write values without null checks.
        /// </summary>
        private void ResetLight()
        {
            if (lightMap != null)
            {
                for (var i = 0; i < lightMap.Length; i++)
                {
                    if (lightMap[i] == null)
                    {
                        lightMap[i] = new Light();
                    }

                    lightMap[i].LightValue = 0;
                }
            }
        }

        /// <summary>
        /// Iterates a copy of Entities, so the frame thread can add or remove entities while this
        /// runs on the worker. An emitter inside the row range replaces the cell's light with a
        /// copy of its own only when its value is higher.
        /// </summary>
        private void ApplyLightEmiters()
        {
            var ents = Entities.ToList();
            foreach (var ent in ents)
            {
                if (ent.LightEmitting != null && ent.LightEmitting.LightValue > 0)
                {
                    var locationY = ent.LocationY;
                    if (locationY >= 0 && locationY < GConst.ChunkHeight)
                    {
                        var locationX = GetLocalX(ent.LocationX);

                        var idx = locationY * GConst.ChunkWidth + locationX;

                        var lightHere = lightMap[idx];

                        if (ent.LightEmitting.LightValue > lightHere.LightValue)
                        {
                            lightMap[idx] = new Light(ent.LightEmitting);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Walks each column from the top row down, starting from the world's sun value and
        /// subtracting 64 per solid non-background block, 5 for the first leaf block, 50 per water
        /// block and 0.1 otherwise, plus 5 more in every row below 35. For a sun value of 255, an
        /// air cell leaves 254.9; the stone below it leaves 190.9, and three more stones take it to
        /// -1.1, which ends the column, so lower cells keep the zero from ResetLight.
        /// </summary>
        private void ApplySunLight()
        {
            if (!IsInitialized || lightMap == null)
            {
                return;
            }

            for (var x = 0; x < GConst.ChunkWidth; x++)
            {
                float lightValue = MC.Curr.World.SunLightValue;
                var hitLeafes = false;

                for (var y = GConst.ChunkHeight - 1; y >= 0; y--)
                {
                    var idx = y * GConst.ChunkWidth + x;

                    var tmp = (Blocks) map[idx];

                    var tile = Tiles.Instance.TempTiles[(int) tmp];

                    if (tile.IsSolid && !tile.IsBackground)
                    {
                        lightValue -= 64;
                    }
                    else if (!hitLeafes && tmp == Blocks.Leafes)
                    {
                        hitLeafes = true;
                        lightValue -= 5;
                    }
                    else if (tmp == Blocks.Water)
                    {
                        lightValue -= 50;
                    }
                    else
                    {
                        lightValue -= 0.1f;
                    }

                    if (y < 35)
                    {
                        lightValue -= 5;
                    }

                    if (lightValue > 255 || lightValue < 0)
                    {
                        break;
                    }

                    var light = lightMap[idx];
                    if (light == null)
                    {
                        light = new Light();
                    }

                    // Without a sky the cell's light is stored as it is, and the value computed
                    // for that cell is not written into it.
                    if (MC.Curr.World.Sky != null)
                    {
                        var sunColor = MC.Curr.World.Sky.Sun.SunColor;
                        if (light != null)
                        {
                            light.SetLight(MC.Curr.World.Sky.Sun.SunColor, (int) lightValue);
                        }
                        else
                        {
                            light = new Light(MC.Curr.World.Sky.Sun.SunColor, (int) lightValue);
                        }


                        light.Fix();
                    }

                    lightMap[idx] = light;
                }
            }
        }

        /// <summary>
        /// Restores a loaded or reused chunk: rebuilds render and light state, reloads each cached
        /// tile while showing but skipping any that fail, and re-adds every non-player entity to
        /// the world after resetting it. Null entries are collected and removed after the loop
        /// because the list cannot change during foreach. UpdateCollisions follows, and ChunkLoaded
        /// is set even if it failed.
        /// </summary>
        internal void Reload(bool fromSave)
        {
            Initialize();
            for (var x = 0; x < GConst.ChunkWidth; x++)
            {
                for (var y = 0; y < GConst.ChunkHeight; y++)
                {
                    var tile = TileMap[x, y];
                    if (tile != null)
                    {
                        try
                        {
                            tile.Reload();
                        }
                        catch (Exception e)
                        {
                            MC.Curr.ShowException(e);
                        }
                    }
                }
            }

            var toRemove = new List<GameEntity>();
            foreach (var e in Entities)
            {
                if (e == null)
                {
                    toRemove.Add(e);
                    continue;
                }

                // The player is marked uninitialized like the others but is not initialized or
                // re-added here.
                e.IsInitialized = false;

                if (e is Player)
                {
                    continue;
                }

                e.Initialize();

                MC.Curr.World.AddEntity(e, e.locationX, e.locationY, true, true);

                if (!(e is Player))
                {
                    // A saved sprite position of (0, 0) is treated as unset and leaves the
                    // position that AddEntity gave the sprite.
                    if (e.SpritePositionX != 0 || e.SpritePositionY != 0)
                    {
                        e.Sprite.PositionX = e.SpritePositionX;
                        e.Sprite.PositionY = e.SpritePositionY;
                    }
                }
            }

            for (var i = toRemove.Count - 1; i >= 0; i--)
            {
                Entities.Remove(toRemove[i]);
            }

            UpdateCollisions();

            ChunkLoaded = true;
        }

        /// <summary>
        /// Recreates the non-serialized collisions, light map and draw node, zeroes the light,
        /// draws the background rectangle and schedules Activity on the node. Because Node creates
        /// itself on demand, this works on a freshly deserialized chunk too.
        /// </summary>
        private void Initialize()
        {
            Collisions = new MapCollisions();
            lightMap = new Light[GConst.ChunkWidth * GConst.ChunkHeight];
            ResetLight();
            drawNode = new CCDrawNode();
            Node.AddChild(drawNode, -1000);
            IsInitialized = true;
            CreateUnderBottomBackground();
            Node.Schedule(Activity);
        }

        /// <summary>
        /// Per-frame callback; an exception from either step is shown and the callback stays
        /// scheduled.
        /// </summary>
        private void Activity(float seconds)
        {
            try
            {
                UpdateFlora(seconds);
                DisposeIfNecessary(seconds);
            }
            catch (Exception e)
            {
                MC.Curr.ShowException(e);
            }
        }

        /// <summary>
        /// Every five seconds of accumulated frame time, disposes listed tiles whose node exists
        /// and is hidden; a null list, as after deserialization, is recreated under the shared lock
        /// first.
        /// </summary>
        private void DisposeIfNecessary(float seconds)
        {
            disposeIfNecessaryTimer += seconds;
            if (disposeIfNecessaryTimer > 5)
            {
                if (TilesToDispose == null)
                {
                    lock (MC.LockObj)
                    {
                        TilesToDispose = new List<Tile>();
                    }
                }

                disposeIfNecessaryTimer = 0;
                foreach (var tile in TilesToDispose)
                {
                    if (tile != null && tile.Node != null && !tile.Node.Visible)
                    {
                        tile.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Converts local x to world x and asks the world for the tile; when the world returns no
        /// tile the result is Darkstone, a type the flora passes ignore.
        /// </summary>
        public Blocks GetBlockType(int x, int y)
        {
            var worldX = GetWorldX(x);
            var tile = MC.Curr.World.GetTileAt(worldX, y);
            if (tile != null)
            {
                return tile.TileType;
            }

            return Blocks.Darkstone;
        }

        private void UpdateFlora(float seconds)
        {
            // Every 10 seconds a flora pass runs here, on the frame thread, which is the one that
            // reads and draws the map, tiles and nodes the pass changes.
            updateTreesTimer += seconds;
            // The timer resets to zero rather than subtracting the threshold, so any overshoot
            // past the growth rate is dropped.
            if (updateTreesTimer > GConst.TreeGrowthRate)
            {
                updateTreesTimer = 0;

                try
                {
                    UpdateFlora(false);
                }
                catch (Exception e)
                {
                    MC.Curr.LogException(e);
                }
            }
        }


        /// <summary>
        /// Rescans the whole chunk when forced, when the last scan is older than 15 seconds, or
        /// when the tree list is null or empty, so a chunk without trees rescans on every call.
        /// Dirt is kept only with air directly above; grass is always kept; trunks and saplings go
        /// to the tree list. Growth then runs on these lists, which may be up to 15 seconds old, so
        /// each step re-checks the block it finds.
        /// </summary>
        private void UpdateFlora(bool force = false)
        {
            var current = DateTime.Now;
            if (force || (current - lastTimeTreeLocationUpdated).TotalSeconds > 15 || treeLocations == null ||
                treeLocations.Count == 0)
            {
                treeLocations = new List<Location>();
                dirtLocations = new List<Location>();
                grassLocations = new List<Location>();
                for (var x = 0; x < GConst.ChunkWidth; x++)
                {
                    for (var y = 0; y < GConst.ChunkHeight; y++)
                    {
                        var block = GetBlockType(x, y);
                        if (block != Blocks.Trunk && block != Blocks.TreeSapling && block != Blocks.Dirt &&
                            block != Blocks.Grass)
                        {
                            continue;
                        }

                        if (block == Blocks.Dirt)
                        {
                            var upperBlockType = GetBlockType(x, y + 1);
                            if (upperBlockType == Blocks.Air)
                            {
                                var loc = new Location(x, y);
                                dirtLocations.Add(loc);
                            }
                        }
                        else if (block == Blocks.Grass)
                        {
                            var loc = new Location(x, y);
                            grassLocations.Add(loc);
                        }
                        else
                        {
                            var loc = new Location(x, y);
                            treeLocations.Add(loc);
                        }
                    }
                }

                lastTimeTreeLocationUpdated = DateTime.Now;
            }

            GrowTrees(force);
            GrowFlowers(force);
            GrowOrDecayGrass();
        }

        /// <summary>
        /// Uses 1D noise of the world column, so plants appear in runs of neighbouring columns
        /// whose noise falls in one of the listed bands. Outside a forced pass, a grass cell gets a
        /// plant only when the draw from 0 to 2000 is 0. The tile must still be grass with no
        /// attached entity and air above, so a cell never holds two plants.
        /// </summary>
        private void GrowFlowers(bool force)
        {
            var i = 0;
            foreach (var grassLocation in grassLocations)
            {
                if (grassLocation == null)
                {
                    continue;
                }

                var localX = grassLocation.X;
                var localY = grassLocation.Y;
                var worldX = GetWorldX(localX);

                var noise = GetNoise1D(worldX);
                if ((noise > 20 && noise < 40) || (noise > 60 && noise < 80) ||
                    (noise > 100 && noise < 120) ||
                    (noise > 150 && noise < 170) || (noise > 190 && noise < 220))
                {
                    if ((CCRandom.GetRandomInt(0, 2000) == 0) || force)
                    {
                        var tile = GetTileAt(GetWorldX(localX), localY);
                        if (tile != null)
                        {
                            if (tile.TileType == Blocks.Grass && tile.Entities.Count == 0)
                            {
                                var tileUpper = GetTileAt(GetWorldX(localX), localY + 1);
                                if (tileUpper != null && tileUpper.TileType == Blocks.Air)
                                {
                                    // Draws below 50 attach Grass; the bands above attach red,
                                    // yellow and blue flowers.
                                    var flowerType = CCRandom.GetRandomInt(0, 100);
                                    if (flowerType < 50)
                                    {
                                        new Grass().Attach(tile, Direction.Top);
                                    }
                                    else if ((flowerType > 50 && flowerType < 66))
                                    {
                                        new RedFlower().Attach(tile, Direction.Top);
                                    }
                                    else if (flowerType > 66 && flowerType < 82)
                                    {
                                        new YellowFlower().Attach(tile, Direction.Top);
                                    }
                                    else if ((flowerType > 82 && flowerType < 100))
                                    {
                                        new BlueFlower().Attach(tile, Direction.Top);
                                    }
                                }
                            }
                        }
                    }
                }

                i++;
            }
        }

        /// <summary>
        /// Points the entity at this chunk and stores it in Entities unless it is a Particle, then
        /// adds it to the matching cached list at once so the getters include it before their next
        /// refresh. The animal test comes first, so a FriendlyNPC that is an animal goes only to
        /// the animal list.
        /// </summary>
        internal void AddEntity(GameEntity entity)
        {
            entity.CurrentChunk = this;
            if ((!(entity is Particle)))
            {
                Entities.Add(entity);
            }

            if (entity is FriendlyNPC)
            {
                if ((entity as FriendlyNPC).IsAnimal)
                {
                    animals.Add(entity);
                }
                else if (entity is Citizen)
                {
                    citizens.Add(entity);
                }
                else if (entity is Ship)
                {
                    ships.Add(entity);
                }
            }
            else if (entity is Enemy)
            {
                enemies.Add(entity);
            }
        }

        /// <summary>
        /// Mirror of AddEntity with the same type order; removing an entity that is not in a list
        /// leaves that list unchanged.
        /// </summary>
        internal void RemoveEntity(GameEntity entity)
        {
            if (!(entity is Particle))
            {
                Entities.Remove(entity);
            }

            if (entity is FriendlyNPC)
            {
                if ((entity as FriendlyNPC).IsAnimal)
                {
                    animals.Remove(entity);
                }
                else if (entity is Citizen)
                {
                    citizens.Remove(entity);
                }
                else if (entity is Ship)
                {
                    ships.Remove(entity);
                }
            }
            else if (entity is Enemy)
            {
                enemies.Remove(entity);
            }
        }

        /// <summary>
        /// For a trunk cell: skip a missing or burning tile; unless forced, require light above 90;
        /// count trunk blocks from the cell downward. Trunks at rows 20, 21 and 22 give height 3
        /// for the cell at row 22. Trees at GConst.MaxTreeSize stop growing. Only the top trunk,
        /// with leaf or air above, can grow, adding a trunk above it, a leaf two above if air, and
        /// side leaves when taller than 2.
        /// </summary>
        private void GrowTrees(bool force)
        {
            for (var i = 0; treeLocations != null && i < treeLocations.Count; i++)
            {
                var tl = treeLocations[i];
                if (tl == null)
                {
                    continue;
                }

                var localX = tl.X;
                var localY = tl.Y;
                var worldX = GetWorldX(localX);

                var blockType = GetBlockType(localX, localY);
                switch (blockType)
                {
                    case Blocks.Trunk:
                        var height = 1;
                        var tileRes = MC.Curr.World.GetTileAt(worldX, localY);
                        if (tileRes == null || tileRes.IsOnFire)
                        {
                            continue;
                        }

                        var lightAtRes = MC.Curr.World.GetLightAt(worldX, localY);
                        if (!force && (lightAtRes == null || !(lightAtRes.LightValue > 90)))
                        {
                            continue;
                        }

                        while (GetBlockType(localX, localY - height) == Blocks.Trunk)
                        {
                            height++;
                        }

                        if (height >= GConst.MaxTreeSize)
                        {
                            continue;
                        }

                        // A tree taller than 3 may also grow a leaf cluster: for height 7 the walk
                        // gets size 7 - 7/2 = 4.
                        if (CCRandom.GetRandomInt(0, 3) == 0 && height > 3)
                        {
                            AddLeaf(worldX, localY, System.Math.Abs(height - height / 2));
                        }

                        if (!force && CCRandom.GetRandomInt(0, 15) != 0)
                        {
                            continue;
                        }

                        if (GetBlockType(localX, localY + 1) != Blocks.Leafes &&
                            GetBlockType(localX, localY + 1) != Blocks.Air)
                        {
                            continue;
                        }

                        AddTile(Blocks.Trunk, localX, localY + 1);

                        if (GetBlockType(localX, localY + 2) != Blocks.Air)
                        {
                            continue;
                        }

                        AddTile(Blocks.Leafes, localX, localY + 2);
                        if (height <= 2)
                        {
                            continue;
                        }

                        var tileLeft = MC.Curr.World.GetTileAt(worldX - 1, localY + 1);
                        var tileRight = MC.Curr.World.GetTileAt(worldX + 1, localY + 1);
                        if (tileLeft != null && tileLeft.TileType == Blocks.Air)
                        {
                            AddTile(Blocks.Leafes, localX - 1, localY + 1);
                        }

                        if (tileRight != null && tileRight.TileType == Blocks.Air)
                        {
                            AddTile(Blocks.Leafes, localX + 1, localY + 1);
                        }


                        break;
                    case Blocks.TreeSapling:
                        // A sapling becomes a trunk with a leaf above; outside a forced pass only
                        // when the draw from 0 to 15 is 0.
                        if (!force && CCRandom.GetRandomInt(0, 15) != 0)
                        {
                            continue;
                        }

                        var tile = GetTileAt(GetWorldX(localX), localY);
                        if (tile != null && tile.TileType == Blocks.TreeSapling)
                        {
                            RemoveTile(tile);
                            AddTile(Blocks.Trunk, localX, localY);
                            AddTile(Blocks.Leafes, localX, localY + 1);
                        }

                        break;
                    default:
                        continue;
                }
            }
        }

        /// <summary>
        /// Works from the lists of the last scan and re-checks each tile's current type. Dirt that
        /// has a non-solid tile above turns to grass only when the draw from 0 to 15 is 0, and
        /// grass under a solid tile turns to dirt when the draw from 0 to 3 is 0. A change made
        /// here is picked up by the next rescan.
        /// </summary>
        private void GrowOrDecayGrass()
        {
            for (var i = 0; i < dirtLocations.Count; i++)
            {
                var tl = dirtLocations[i];
                if (tl == null)
                {
                    continue;
                }

                var localX = tl.X;
                var localY = tl.Y;
                var worldX = GetWorldX(localX);

                if (CCRandom.GetRandomInt(0, 15) != 0)
                {
                    continue;
                }

                {
                    var tile = GetTileAt(GetWorldX(localX), localY);
                    if (tile != null)
                    {
                        if (!tile.IsBackground && tile.TileType == Blocks.Dirt)
                        {
                            var tileUpper = GetTileAt(GetWorldX(localX), localY + 1);
                            if (tileUpper != null && (!tileUpper.IsSolid))
                            {
                                AddTile(Blocks.Grass, localX, localY);
                            }
                        }
                    }
                }
            }

            for (var i = 0; i < grassLocations.Count; i++)
            {
                var tl = grassLocations[i];
                if (tl == null)
                {
                    continue;
                }

                var localX = tl.X;
                var localY = tl.Y;
                var worldX = GetWorldX(localX);

                if (CCRandom.GetRandomInt(0, 3) != 0)
                {
                    continue;
                }

                {
                    var tile = GetTileAt(GetWorldX(localX), localY);
                    if (tile != null)
                    {
                        if (!tile.IsBackground && tile.TileType == Blocks.Grass)
                        {
                            var tileUpper = GetTileAt(GetWorldX(localX), localY + 1);
                            if (tileUpper != null && (tileUpper.IsSolid))
                            {
                                AddTile(Blocks.Dirt, localX, localY);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Random walk of at most size steps that places one leaf: at each position, if the cell is
        /// air and a trunk or leaf sits directly left or right, a leaf goes there and the walk
        /// ends; otherwise it moves sideways by the x offset, or down by the y offset, and stops
        /// when both offsets are zero. The owning chunk is looked up per step, so the walk can
        /// cross into a neighbour.
        /// </summary>
        private void AddLeaf(int worldX, int y, int size)
        {
            if (size <= 0)
            {
                return;
            }

            var offsetX = CCRandom.GetRandomInt(-1, 1);
            var offsetY = CCRandom.GetRandomInt(0, 1);

            var chunk = MC.Curr.World.GetChunkAt(worldX);
            if (chunk != null)
            {
                var crt = chunk.GetTileAt(worldX, y);
                var left = chunk.GetTileAt(worldX - 1, y);
                var right = chunk.GetTileAt(worldX + 1, y);
                if ((left != null && (left.TileType == Blocks.Trunk || left.TileType == Blocks.Leafes)) ||
                    (right != null && (right.TileType == Blocks.Trunk || right.TileType == Blocks.Leafes)))
                {
                    if (crt != null && (crt.TileType == Blocks.Air))
                    {
                        chunk.AddTile(Blocks.Leafes, worldX, y);
                        return;
                    }
                }
            }

            if (offsetX != 0)
            {
                AddLeaf(worldX + offsetX, y, size - 1);
            }
            else if (offsetY != 0)
            {
                AddLeaf(worldX, y - offsetY, size - 1);
            }
        }

        /// <summary>
        /// Only in-range local coordinates are written, and the bounds check runs before GetLocalX,
        /// so world x values outside 0..ChunkWidth-1 are ignored. A missing Light is created with
        /// the value.
        /// </summary>
        public void SetLight(int x, int y, byte lightValue)
        {
            if (x >= 0 && x < GConst.ChunkWidth && y >= 0 && y < GConst.ChunkHeight)
            {
                var idx = y * GConst.ChunkWidth + GetLocalX(x);

                if (lightMap[idx] != null)
                {
                    lightMap[idx].LightValue = lightValue;
                }
                else
                {
                    lightMap[idx] = new Light() {LightValue = lightValue};
                }
            }
        }

        /// <summary>
        /// A light-emitting block in map replaces the cell's light first. The brightest of the
        /// eight neighbours is then found through GetLight, which also reads the adjacent chunks at
        /// the left and right edges; if it is brighter than this cell, Blend is called with it and
        /// the world tile at this cell. The cell is fixed and stored back.
        /// </summary>
        private void UpdateLightmapAt(int x, int y)
        {
            if (!IsInitialized || lightMap == null)
            {
                return;
            }

            var idx = y * GConst.ChunkWidth + x;

            var tile = Tiles.Instance.TempTiles[map[idx]];
            if (tile != null && tile.LightEmitting != null && tile.LightEmitting.LightValue > 0)
            {
                lightMap[idx] = new Light(tile.LightEmitting);
            }

            Light newValue = null;
            for (var _x = x - 1; _x <= x + 1; _x++)
            {
                for (var _y = y - 1; _y <= y + 1; _y++)
                {
                    if (_x != x || _y != y)
                    {
                        var hState = GetLight(_x, _y, this);
                        if (hState != null)
                        {
                            if (newValue == null || hState.LightValue > newValue.LightValue)
                            {
                                newValue = hState;
                            }
                        }
                    }
                }
            }

            var lightHere = GetLight(x, y, this);

            if (newValue.LightValue > lightHere.LightValue)
            {
                var snd = MC.Curr.World.GetTileAt(GetWorldX(x), y);
                lightHere.Blend(newValue, snd);
            }

            lightHere.Fix();
            lightMap[idx] = lightHere;
        }

        /// <summary>
        /// Builds a visible rectangle around the camera centre, shifted by how far the player has
        /// moved from its starting position and sized by the zoom's share of the screen width,
        /// padded by 288 horizontally and 128 vertically. The same width term sets the vertical
        /// extent. Entities are shown or hidden against it, then tiles.
        /// </summary>
        internal void ShowTiles(CCCamera camera)
        {
            try
            {
                var deltaX = MC.Curr.World.PlayerInitialPositionX - MC.Curr.World.Player.Node.PositionX;
                var deltaY = MC.Curr.World.PlayerInitialPositionY - MC.Curr.World.Player.Node.PositionY;

                var percentageZoomVisibleArea = GConst.ScreenWidth * (MC.Curr.TouchScreen.CurrentZoom / GConst.MaxZoom);

                var startX = ((-deltaX + camera.CenterInWorldspace.X) -
                              percentageZoomVisibleArea / 2) -
                             288;
                var endX = (-deltaX + camera.CenterInWorldspace.X) +
                           percentageZoomVisibleArea / 2 +
                           288;
                var startY = ((-deltaY + camera.CenterInWorldspace.Y) -
                              percentageZoomVisibleArea / 2) -
                             128;
                var endY = (-deltaY + camera.CenterInWorldspace.Y) +
                           percentageZoomVisibleArea / 2 +
                           128;

                // Walks backward and re-checks the count, because running or stopping an activity
                // can shrink Entities during the loop.
                for (var i = Entities.Count - 1; i >= 0; i--)
                {
                    if (i >= Entities.Count)
                    {
                        continue;
                    }

                    var entity = Entities[i];
                    entity.UpdateVisibility(startX, endX, startY, endY);
                    // An entity that becomes visible with no running actions starts its activity,
                    // and one that becomes hidden while actions run has them stopped.
                    if (entity.Node.Visible && entity.Node.NumberOfRunningActions == 0)
                    {
                        entity.RunActivity();
                    }
                    else if (!entity.Node.Visible && entity.Node.NumberOfRunningActions > 0)
                    {
                        entity.StopActivity();
                    }
                }

                // Columns are the outer loop; each tile is wrapped in its own try so one failing
                // tile is logged without stopping the rest.
                Tile t = null;
                for (var x = 0; x < GConst.ChunkWidth; x++)
                {
                    for (var y = 0; y < GConst.ChunkHeight; y++)
                    {
                        try
                        {
                            t = TileMap[x, y];

                            if (t != null)
                            {
                                //custom eval to stop evaluating the entire tilemap
                                //break if outside of the visible area
                                if ((t.PositionX > endX) && (t.PositionY > endY))
                                {
                                    return;
                                }

                                // Tiles flagged for removal that still have a node are removed
                                // first, before any visibility test.
                                if (t.ToRemove && t.Node != null)
                                {
                                    RemoveTile(t, true);
                                }
                                else if ((t.PositionX > startX) && (t.PositionX < endX) && (t.PositionY > startY) &&
                                         (t.PositionY < endY))
                                {
                                    if (t.TileType == Blocks.Air)
                                    {
                                        continue;
                                    }

                                    // A visible tile whose sprite or node is missing, or that was
                                    // disposed, is drawn and positioned again before being shown.
                                    if (t.IsDisposed || t.Sprite == null || t.Node == null)
                                    {
                                        t.Draw();
                                        t.UpdatePosition();
                                    }

                                    t.Node.Visible = true;

                                    t.Update();
                                    ApplyLight(t);

                                    if (t.Node.Visible)
                                    {
                                        t.LastTimeVisible = DateTime.Now;
                                    }
                                }
                                else if (t.Node != null && t.Node.Visible && !t.IsFluid)
                                {
                                    t.Node.Visible = false;
                                }

                                // Non-fluid tiles outside the rectangle are offered for disposal,
                                // while fluid tiles keep their nodes and stay visible.
                                if (!t.IsFluid)
                                {
                                    if (t.PositionX < startX || t.PositionX > endX || t.PositionY < startY ||
                                        t.PositionY > endY)
                                    {
                                        t.DisposeIfNecessary();
                                    }
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            MC.Curr.LogException(e);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                MC.Curr.LogException(e);
            }
        }

        /// <summary>
        /// Looks up the light by the tile's local coordinates and does nothing when there is none
        /// or its value is negative; otherwise it shows the tile's node and passes the light to the
        /// tile.
        /// </summary>
        public void ApplyLight(Tile tile)
        {
            if (tile == null)
            {
                return;
            }

            var light = GetLight(tile.LocalX, tile.LocalY, this);
            //get the light of current chunk or next one

            if (light == null || !(light.LightValue >= 0))
            {
                return;
            }

            if (tile.Node != null)
            {
                tile.Node.Visible = true;
            }

            if (tile.Sprite != null && tile != null)
            {
                tile.ApplyLight(light);
            }
        }

        /// <summary>
        /// Floors rather than truncates, so negative positions land in negative indices: -1 gives
        /// -1 and 1500 gives 1.
        /// </summary>
        internal static int GetIndexByPositionX(float x)
        {
            return Convert.ToInt32(System.Math.Floor(x / 1024));
        }

        /// <summary>
        /// Shifts negative positions up in steps of 1024, then returns the position within its
        /// 1024-wide span as 0 to 100. For -300: pos becomes 724 and the result is 70.703125.
        /// </summary>
        public static float GetPositionPercentage(float positionX)
        {
            var pos = positionX;
            while (pos < 0)
            {
                pos += 1024;
            }

            return ((pos / 1024 * 100)) % 100;
        }


        /// <summary>
        /// Returns null before initialization and for rows outside the chunk. Columns past either
        /// edge are forwarded one hop: only when checkFromChunk is this chunk does it ask the
        /// matching neighbour, converting x to local and passing itself as checkFromChunk, so the
        /// neighbour answers from its own grid and never forwards again. With GetLocalX, x =
        /// ChunkWidth reads the right neighbour's column 0 and x = -1 the left neighbour's last
        /// column.
        /// </summary>
        public Light GetLight(int x, int y, Chunk checkFromChunk)
        {
            if (!IsInitialized || lightMap == null)
            {
                return null;
            }

            if (x >= 0 && x < GConst.ChunkWidth && y >= 0 && y < GConst.ChunkHeight)
            {
                var idx = y * GConst.ChunkWidth + GetLocalX(x);
                if (lightMap[idx] != null)
                {
                    return lightMap[idx];
                }

                return null;
            }
            else if (x >= GConst.ChunkWidth)
            {
                if (checkFromChunk == this && RightChunk != null)
                {
                    x = GetLocalX(x);
                    return RightChunk.GetLight(x, y, this);
                }

                return null;
            }
            else if (x < 0)
            {
                if (checkFromChunk == this && LeftChunk != null)
                {
                    x = GetLocalX(x);
                    return LeftChunk.GetLight(x, y, this);
                }

                return null;
            }

            return null;
        }

        /// <summary>
        /// Uses the same one-hop forwarding as GetLight; an in-range lookup first rebuilds
        /// collisions through UpdateCollisions when the collision map is missing.
        /// </summary>
        public Collision GetCollisionAt(int x, int y, Chunk checkFromChunk)
        {
            GetLocalX(x);
            if (x >= 0 && x < GConst.ChunkWidth && y >= 0 && y < GConst.ChunkHeight)
            {
                var idx = GetIndex(x, y);
                if (Collisions == null || Collisions.collisionsMap == null)
                {
                    UpdateCollisions();
                }

                if (Collisions.collisionsMap[idx] != null)
                {
                    return Collisions.collisionsMap[idx];
                }

                return null;
            }
            else if (x >= GConst.ChunkWidth)
            {
                if (checkFromChunk == this && RightChunk != null)
                {
                    x = GetLocalX(x);
                    return RightChunk.GetCollisionAt(x, y, this);
                }

                return null;
            }
            else if (x < 0)
            {
                if (checkFromChunk == this && LeftChunk != null)
                {
                    x = GetLocalX(x);
                    return LeftChunk.GetCollisionAt(x, y, this);
                }

                return null;
            }

            return null;
        }

        /// <summary>
        /// Converts x to local and accepts the cell when its flat index lies inside map. The new
        /// tile is built and counted in the world's total before the old tile is removed, then map
        /// and TileMap point to it. Returns null when the index is out of range or anything throws,
        /// after the exception is shown.
        /// </summary>
        public Tile AddTile(Blocks tileID, int x, int y)
        {
            Tile tileRes = null;
            try
            {
                x = GetLocalX(x);
                var idxMap = y * GConst.ChunkWidth + x;
                if (idxMap >= 0 && idxMap < map.Length)
                {
                    var toRemove = TileMap[x, y];

                    tileRes = new Tile(tileID, this);

                    MC.Curr.World.TilesCount++;
                    var localPosition = GetLocalPosition(x, y);
                    tileRes.LocalX = localPosition.X;
                    tileRes.LocalY = localPosition.Y;
                    tileRes.SetLocation(localPosition.X + X * GConst.ChunkWidth, y);
                    // A fluid placed above a water tile turns that water tile into a full, non-top
                    // block, resetting its sprite and first visual node to full height.
                    if (tileRes.IsFluid)
                    {
                        //if tile below is fluid, reset the current filled state
                        tileRes.SetFluidFillLevel(0, null, false);
                        var below = MC.Curr.World.GetTileAt(tileRes.worldX, tileRes.worldY - 1);
                        if (below != null)
                        {
                            if (below.TileType == Blocks.Water)
                            {
                                below.IsTopFluid = false;
                                below.FilledState = 1;

                                below.Sprite.ScaleY = 1;
                                below.Sprite.PositionY = 0;

                                if (below.VisualNodes != null && below.VisualNodes.Count > 0)
                                {
                                    below.VisualNodes[0].Sprite.ScaleY = 1;
                                    below.VisualNodes[0].Sprite.PositionY = 0;
                                }

                                below.UpdatePosition();
                            }
                        }
                    }


                    // The block id is written after the old tile is removed, so whatever that
                    // removal does to this cell, map ends holding the new id.
                    if (toRemove != null)
                    {
                        MC.Curr.World.RemoveTile(this, toRemove, true);
                        toRemove = null;
                    }

                    map[idxMap] = (byte) tileID;
                    TileMap[tileRes.LocalX, tileRes.LocalY] = tileRes;
                }
            }
            catch (Exception e)
            {
                MC.Curr.ShowException(e);
            }

            return tileRes;
        }

        /// <summary>
        /// Returns local x with the row unchanged; accepts world or local x.
        /// </summary>
        private Location GetLocalPosition(int x, int y)
        {
            return new Location() {Y = y, X = GetLocalX(x)};
        }

        /// <summary>
        /// Materializes a Tile from the byte map on first access and caches it, so later calls
        /// return the same object. A cached tile flagged for removal that still has a node gets its
        /// node detached and the tile disposed, but it is still returned. Out-of-range indices
        /// return null.
        /// </summary>
        internal Tile GetTileAt(int worldX, int worldY)
        {
            if (TileMap == null)
            {
                return null;
            }

            var x = GetLocalX(worldX);
            var y = worldY;

            Tile tileRes = null;
            var idx = GetIndex(x, y);
            if (idx >= 0 && idx < map.Length)
            {
                var tmpBlockType = map[idx];
                tileRes = TileMap[x, y];
                if (tileRes == null)
                {
                    tileRes = new Tile((Blocks) tmpBlockType, this);
                    var localPosition = GetLocalPosition(worldX, worldY);
                    tileRes.LocalX = localPosition.X;
                    tileRes.LocalY = localPosition.Y;
                    tileRes.SetLocation(worldX, worldY);
                    TileMap[x, y] = tileRes;
                }
            }

            if (tileRes != null && tileRes.ToRemove && tileRes.Node != null)
            {
                tileRes.Node.RemoveAllChildren();
                Node.RemoveChild(tileRes.Node, true);
                tileRes.Dispose();
            }

            return tileRes;
        }

        /// <summary>
        /// Flat index into map and lightMap; accepts world or local x because of GetLocalX.
        /// </summary>
        public int GetIndex(int x, int y)
        {
            return GConst.ChunkWidth * y + GetLocalX(x);
        }

        /// <summary>
        /// Decrements the world's tile count, zeroes the block id, marks the cell void and the tile
        /// non-solid, and clears the cache entry so the next GetTileAt rebuilds it from map. A
        /// background tile keeps its type and removal flag unless force is set; every other tile
        /// becomes Void and is flagged for removal.
        /// </summary>
        internal void RemoveTile(Tile tile, bool force = false)
        {
            MC.Curr.World.TilesCount--;
            var idx = tile.LocalY * GConst.ChunkWidth + tile.LocalX;
            if (idx >= 0 && idx < map.Length)
            {
                map[idx] = 0;
            }

            MakeVoid(tile.LocalX, tile.LocalY);
            tile.IsSolid = false;
            if (!tile.IsBackground || force)
            {
                tile.ToRemove = true;
                tile.TileType = Blocks.Void;
            }

            TileMap[tile.LocalX, tile.LocalY] = null;
            tile.RemoveNode();
        }

        /// <summary>
        /// Runs once per chunk: vines first, then diamonds.
        /// </summary>
        internal void AddUnderegroundStuff()
        {
            if (InitialUndergroundStuffAdded)
            {
                return;
            }

            InitialUndergroundStuffAdded = true;
            AddVines();
            AddDiamonds();
        }

        /// <summary>
        /// For each non-background stone tile from DiamondsLevel down, a noise value between 0 and
        /// 30 attaches a diamond on every face that borders a Background tile, so one stone can
        /// carry up to four. The noise uses scale on x and 0.1 on y.
        /// </summary>
        private void AddDiamonds()
        {
            for (var x = 0; x < GConst.ChunkWidth; x++)
            {
                for (var y = GConst.DiamondsLevel; y >= 0; y--)
                {
                    var worldX = GetWorldX(x);
                    var tile = MC.Curr.World.GetTileAt(worldX, y);
                    if (tile == null || tile.IsBackground || tile.TileType != Blocks.Stone)
                    {
                        continue;
                    }

                    var noise = GetNoise2D(x, y, 0.1f);
                    if (noise > 0 && noise < 30)
                    {
                        var tileLeft = MC.Curr.World.GetTileAt(worldX - 1, y);
                        var tileRight = MC.Curr.World.GetTileAt(worldX + 1, y);
                        var tileTop = MC.Curr.World.GetTileAt(worldX, y + 1);
                        var tileDown = MC.Curr.World.GetTileAt(worldX, y - 1);
                        if (tileLeft != null && tileLeft.TileType == Blocks.Background)
                        {
                            new Diamond().Attach(tile, Direction.Left);
                        }

                        if (tileRight != null && tileRight.TileType == Blocks.Background)
                        {
                            new Diamond().Attach(tile, Direction.Right);
                        }

                        if (tileTop != null && tileTop.TileType == Blocks.Background)
                        {
                            new Diamond().Attach(tile, Direction.Top);
                        }

                        if (tileDown != null && tileDown.TileType == Blocks.Background)
                        {
                            new Diamond().Attach(tile, Direction.Bottom);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// From row 35 down, background tiles with noise between 0 and 70 start vines when a draw
        /// from 0 to 100 is below 30.
        /// </summary>
        private void AddVines()
        {
            for (var x = 0; x < GConst.ChunkWidth; x++)
            {
                for (var y = 35; y >= 0; y--)
                {
                    var worldX = GetWorldX(x);
                    var tile = MC.Curr.World.GetTileAt(worldX, y);
                    if (tile == null || !tile.IsBackground)
                    {
                        continue;
                    }

                    var noise = GetNoise2D(x, y, 0.1f);
                    if (noise > 0 && noise < 70 && CCRandom.GetRandomInt(0, 100) < 30)
                    {
                        GenerateVines(x, y);
                    }
                }
            }
        }

        /// <summary>
        /// Adds ChunkWidth for each chunk index; local 5 in chunk 3 gives 5 + 3 * ChunkWidth.
        /// </summary>
        public int GetWorldX(int localX)
        {
            return localX + X * GConst.ChunkWidth;
        }

        /// <summary>
        /// Non-negative values are reduced modulo ChunkWidth, so 3 * ChunkWidth + 5 gives 5 and
        /// values already local are unchanged. A negative value gets ceil(-worldX *
        /// MC.Curr.DivisionByChunkWidth) whole chunk widths added. Any input is mapped into this
        /// chunk's columns whichever chunk owns it.
        /// </summary>
        public int GetLocalX(int worldX)
        {
            if (worldX >= 0)
            {
                return worldX % GConst.ChunkWidth;
            }

            if (worldX < 0)
            {
                worldX += (int) System.Math.Ceiling(-(worldX * MC.Curr.DivisionByChunkWidth)) * GConst.ChunkWidth;
            }

            return worldX;
        }

        /// <summary>
        /// Draws an opaque black rectangle on the draw node, offset horizontally by the chunk index
        /// times 1024, once per flag reset.
        /// </summary>
        private void CreateUnderBottomBackground()
        {
            if (!underBottomCreated)
            {
                drawNode.AnchorPoint = new CCPoint(0, 0);
                drawNode.DrawRect
                (
                    new CCRect(-16 + 1024 * this.X, -2048, 1024, 3184),
                    new CCColor4B(0, 0, 0, 255)
                );

                underBottomCreated = true;
            }
        }

        /// <summary>
        /// Shifts x to the world column plus 100000 and scales it by scale. y uses customScale when
        /// one is given, else the same scale. The generator result is mapped by * 128 + 128.
        /// </summary>
        public float GetNoise2D(float x, float y, float? customScale = null)
        {
            x = 100000 + X * GConst.ChunkWidth + x;
            if (customScale != null)
            {
                return (SimplexNoise.Generate(x * scale, y * (float) customScale) * 128f + 128f);
            }

            return (SimplexNoise.Generate(x * scale, y * scale) * 128f + 128f);
        }

        /// <summary>
        /// Same world shift and scaling as GetNoise2D, on one axis.
        /// </summary>
        public float GetNoise1D(float x)
        {
            x = 100000 + X * GConst.ChunkWidth + x;
            return (SimplexNoise.Generate(x * scale) * 128f + 128f);
        }

        /// <summary>
        /// Places a square of CobbleStone of side 2 * size + 1 (5 by 5 by default) through the
        /// world, all marked natural. Inner cells become non-solid background, are voided, and
        /// trigger a collision rebuild each. Torches go left and right of the centre, a chest with
        /// coins below it, then one creature: a draw below 50 gives Bones, 50 to 74 a Skeleton, the
        /// rest a Zombie.
        /// </summary>
        private void AddSimpleDungeon(int x, int y, int size = 2)
        {
            for (var localX = x - size; localX <= x + size; localX++)
            {
                for (var localy = y - size; localy <= y + size; localy++)
                {
                    var tmp = MC.Curr.World.AddTileAt(GetWorldX(localX), localy, Blocks.CobbleStone);
                    if (tmp != null)
                    {
                        tmp.IsNatural = true;
                        if (localX != x - size && localX != x + size && localy != y - size &&
                            localy != y + size && tmp != null)
                        {
                            var c = MC.Curr.World.GetChunkAt(GetWorldX(localX));
                            tmp.IsBackground = true;
                            tmp.IsSolid = false;
                            c.MakeVoid(c.GetLocalX(localX), localy);
                            c.UpdateCollisions();
                        }
                    }
                }
            }

            var left = MC.Curr.World.GetTileAt(GetWorldX(x - 1), y);
            if (left != null)
            {
                new Torch().Attach(left, Direction.Center);
            }

            var right = MC.Curr.World.GetTileAt(GetWorldX(x + 1), y);
            if (right != null)
            {
                new Torch().Attach(right, Direction.Center);
            }

            var below = MC.Curr.World.GetTileAt(GetWorldX(x), y - 1);
            if (below != null)
            {
                var chest = new Chest();
                chest.AddGoldenCoins();
                chest.Attach(below, Direction.Center);
            }

            var rnd = CCRandom.GetRandomInt(0, 100);
            if (rnd < 50)
            {
                var res = new Bones();
                MC.Curr.World.AddEntity(res, GetWorldX(x + 1), y);
            }
            else if (rnd < 75)
            {
                var res = new Skeleton();
                MC.Curr.World.AddEntity(res, GetWorldX(x), y);
            }
            else
            {
                var res = new Zombie();
                MC.Curr.World.AddEntity(res, GetWorldX(x), y);
            }
        }

        /// <summary>
        /// Runs once per chunk, and only when a draw from 0 to 100 is below
        /// GConst.DungeonProbability. Columns are scanned from the left and rows from DungeonsLevel
        /// down; the first cell with noise between 0 and 180 while the chunk has no Chest entity
        /// gets the dungeon, and the method returns, so at most one dungeon is added.
        /// </summary>
        internal void AddDungeonsWithTreasures()
        {
            if (InitialTreasuresAdded)
            {
                return;
            }

            InitialTreasuresAdded = true;
            if (CCRandom.GetRandomInt(0, 100) < GConst.DungeonProbability)
            {
                for (var x = 0; x < GConst.ChunkWidth; x++)
                {
                    for (var y = GConst.DungeonsLevel; y >= 0; y--)
                    {
                        var noise = GetNoise2D(x, y, 0.05f);
                        if (noise > 0 && noise < 180)
                        {
                            if (Entities.Count(e => e is Chest) == 0)
                            {
                                AddSimpleDungeon(x, y);
                                return;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs once per chunk; water is placed before lava.
        /// </summary>
        internal void FillFluids()
        {
            if (InitialFluidsFill)
            {
                return;
            }

            InitialFluidsFill = true;
            FillWater();
            FillLava();
        }

        /// <summary>
        /// From LavaLevel down, every missing or non-solid cell in the column becomes full lava;
        /// unlike water, the scan continues through solid blocks to row 0. Each cell has its own
        /// try, so a failure is logged and the next cell is tried.
        /// </summary>
        private void FillLava()
        {
            for (var x = 0; x < GConst.ChunkWidth; x++)
            {
                for (var y = GConst.LavaLevel; y >= 0; y--)
                {
                    try
                    {
                        var worldX = GetWorldX(x);
                        var tile = GetTileAt(worldX, y);
                        if (tile == null || (!tile.IsSolid))
                        {
                            if (tile != null)
                            {
                                RemoveTile(tile, true);
                            }

                            var newTile = AddTile(Blocks.Lava, worldX, y);
                            newTile.FilledState = 1;
                        }
                    }
                    catch (Exception e)
                    {
                        MC.Curr.LogException(e);
                    }
                }
            }
        }

        /// <summary>
        /// From SeaLevel down, each missing or non-solid cell becomes full water after the world
        /// paints sand in a radius of 2 around it, passing Dirt and Grass in the list. The first
        /// solid cell ends the column, and a draw below 25 starts algae in the cell just above it.
        /// </summary>
        private void FillWater()
        {
            List<Blocks> noBeachTile = new List<Blocks>();
            noBeachTile.Add(Blocks.Dirt);
            noBeachTile.Add(Blocks.Grass);
            for (var x = 0; x < GConst.ChunkWidth; x++)
            {
                for (var y = GConst.SeaLevel; y >= 0; y--)
                {
                    try
                    {
                        var worldX = GetWorldX(x);
                        var tile = GetTileAt(worldX, y);
                        if (tile == null || (!tile.IsSolid))
                        {
                            if (tile != null)
                            {
                                RemoveTile(tile, true);
                            }

                            MC.Curr.World.PaintWithBlockRound(worldX, y, 2, Blocks.Sand, noBeachTile);
                            var newTile = AddTile(Blocks.Water, worldX, y);
                            newTile.FilledState = 1;
                        }
                        else
                        {
                            if (CCRandom.GetRandomInt(0, 100) < 25)
                            {
                                GenerateAlgae(x, y + 1);
                            }

                            break;
                        }
                    }
                    catch (Exception e)
                    {
                        MC.Curr.LogException(e);
                    }
                }
            }
        }

        /// <summary>
        /// Picks a height from 1 to GConst.MaxVinesHeight and walks upward from y, capped at the
        /// chunk top, attaching vines to empty Background tiles and passing over other tiles
        /// without stopping.
        /// </summary>
        private void GenerateVines(int x, int y)
        {
            var worldX = GetWorldX(x);
            var height = CCRandom.GetRandomInt(1, GConst.MaxVinesHeight);
            for (var dY = y; dY < System.Math.Min(y + height, GConst.ChunkHeight); dY++)
            {
                var tile = MC.Curr.World.GetTileAt(worldX, dY);
                if (tile != null && tile.TileType == Blocks.Background && tile.Entities.Count == 0)
                {
                    new Vines().Attach(tile, Direction.Center);
                }
            }
        }

        /// <summary>
        /// Walks upward through water for a random height from 1 to GConst.MaxAlgaeHeight, stopping
        /// at the first missing or non-water tile.
        /// </summary>
        private void GenerateAlgae(int x, int y)
        {
            var worldX = GetWorldX(x);
            var height = CCRandom.GetRandomInt(1, GConst.MaxAlgaeHeight);
            for (var dY = y; dY < System.Math.Min(y + height, GConst.ChunkHeight); dY++)
            {
                var tile = MC.Curr.World.GetTileAt(worldX, dY);
                if (tile == null || tile.TileType != Blocks.Water)
                {
                    break;
                }

                new Algae().Attach(tile, Direction.Center);
            }
        }

        /// <summary>
        /// Marks the chunk unloaded, disposes and clears the light of cached tiles in rows 0 to 31,
        /// disposes the node and collisions, then disposes every light entry still present; entries
        /// cleared in the first step are skipped. An exception is shown rather than rethrown.
        /// </summary>
        public void Dispose()
        {
            try
            {
                ChunkLoaded = false;

                if (lightMap != null)
                {
                    for (var x = 0; x < GConst.ChunkWidth; x++)
                    {
                        for (var y = 0; y < 32; y++)
                        {
                            if (TileMap[x, y] != null && lightMap[GetIndex(x, y)] != null)
                            {
                                lightMap[GetIndex(x, y)].Dispose();
                                lightMap[GetIndex(x, y)] = null;
                            }
                        }
                    }
                }

                Node.Dispose();

                if (Collisions != null)
                {
                    Collisions.Dispose();
                    Collisions.Node.Dispose();
                }

                for (var i = 0; i < GConst.ChunkWidth * GConst.ChunkHeight; i++)
                {
                    if (lightMap != null && lightMap[i] != null)
                    {
                        lightMap[i].Dispose();
                    }
                }
            }
            catch (Exception e)
            {
                MC.Curr.ShowException(e);
            }
        }
    }
}
