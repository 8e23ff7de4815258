using CocosSharp;
using Minecolony.Entities.GameEntities;
using Minecolony.Entities.GameEntities.Tools;
using Minecolony.Entities.UI;
using Minecolony.Shared.Entities;
using Minecolony.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Minecolony.Entities
{
    [Serializable]
    public class World : IDisposable
    {
        public const int CHUNK_SIZE_X = GConst.ChunkWidth;
        public const int CHUNK_SIZE_Y = GConst.ChunkHeight;

        #region Public Properties

        [NonSerialized]
        public PlayerUI PlayerUI;
        public float TimeHour;
        public Inventory Inventory;
        public Player Player;
        [NonSerialized]
        public CCNode PlayerNode;
        public float PlayerInitialPositionX;
        public float PlayerInitialPositionY;
        [NonSerialized]
        public Sky Sky;

        [NonSerialized]
        private List<PathfindingMap> pathFindingMaps;
        [NonSerialized]
        CCNode node;
        [NonSerialized]
        CCNode particleNode;
        [NonSerialized]
        public CCLayer GameplayLayer;
        [NonSerialized]
        public CCLayer BackgroundLayer;
        public Chunk CurrentChunk;
        [NonSerialized]
        public bool CollisionsLoaded;
        public CCNode Node
        {
            get
            {
                if (node == null)
                {
                    node = new CCNode();
                    node.ZOrder = 300;
                }
                return node;
            }
        }
        public CCNode ParticleNode
        {
            get
            {
                if (particleNode == null)
                {
                    particleNode = new CCNode();
                }
                return particleNode;
            }
        }

        [NonSerialized]
        ObjectPool<CCNode> ccNodePool = new ObjectPool<CCNode>(() => new CCNode());
        [NonSerialized]
        List<CCSprite> ccSpritePool = new List<CCSprite>();
        public CCSprite GetSprite(string fileName)
        {
            if (ccSpritePool == null)
            {
                ccSpritePool = new List<CCSprite>();
            }
            CCSprite ccSprite = ccSpritePool.FirstOrDefault(s => s.Name == fileName && s.Tag == -1);
            if (ccSprite is null)
            {
                var spriteFrame = Tiles.CreateOrGetSpriteFrame(fileName);
                if (spriteFrame != null)
                {
                    ccSprite = new CCSprite(spriteFrame);
                    ccSprite.Name = fileName;
                    ccSprite.BlendFunc = CCBlendFunc.NonPremultiplied;
                    ccSprite.AnchorPoint = CCPoint.AnchorMiddle;
                    ccSprite.IsAntialiased = false;
                    spriteCount += 1;
                }
            }
            ccSprite.Tag = 1;
            ccSprite.Opacity = 255;
            ccSprite.PositionX = 0;
            ccSprite.PositionY = 0;
            ccSprite.ZOrder = 0;
            ccSprite.Scale = 1f;
            ccSprite.Color = new CCColor3B(255, 255, 255);
            ccSprite.Visible = true;
            ccSpritePool.Remove(ccSprite);
            return ccSprite;
        }

        public int Seed { get; set; }
        private List<GameEntity> globalEntities = new List<GameEntity>();
        public List<GameEntity> CurrentEntities
        {
            get
            {
                List<GameEntity> gameEntities = new List<GameEntity>();
                foreach (var chunk in ActiveChunks)
                {
                    var list = chunk.Entities.ToList();
                    if (list != null)
                    {
                        gameEntities.AddRange(list);
                    }
                }
                if (globalEntities != null)
                {
                    gameEntities.AddRange(globalEntities);
                }
                return gameEntities;
            }
        }
        public List<GameEntity> Animals
        {
            get
            {
                var values = chunks.Values.ToList();
                List<GameEntity> gameEntities = new List<GameEntity>();
                foreach (var chunk in values)
                {
                    var list = chunk.Animals.ToList();
                    if (list != null)
                    {
                        gameEntities.AddRange(list);
                    }
                }
                return gameEntities;
            }
        }
        public List<GameEntity> Ships
        {
            get
            {
                var values = chunks.Values.ToList();
                List<GameEntity> gameEntities = new List<GameEntity>();
                foreach (var chunk in values)
                {
                    var list = chunk.Ships.ToList();
                    if (list != null)
                    {
                        gameEntities.AddRange(list);
                    }
                }
                return gameEntities;
            }
        }
        public List<GameEntity> Citizens
        {
            get
            {
                var values = chunks.Values.ToList();
                List<GameEntity> gameEntities = new List<GameEntity>();
                foreach (var chunk in values)
                {
                    var list = chunk.Citizens.ToList();
                    if (list != null)
                    {
                        gameEntities.AddRange(list);
                    }
                }
                return gameEntities;
            }
        }
        public List<GameEntity> Enemies
        {
            get
            {
                var values = chunks.Values.ToList();
                List<GameEntity> gameEntities = new List<GameEntity>();
                foreach (var chunk in values)
                {
                    var list = chunk.Enemies.ToList();
                    if (list != null)
                    {
                        gameEntities.AddRange(list);
                    }
                }
                return gameEntities;
            }
        }

        public List<Chunk> ActiveChunks
        {
            get
            {
                var chunk = CurrentChunk;
                List<Chunk> chunks = new List<Chunk>();
                chunks.Add(chunk);
                if (chunk.LeftChunk != null)
                {
                    chunks.Add(chunk.LeftChunk);
                }
                if (chunk.RightChunk != null)
                {
                    chunks.Add(chunk.RightChunk);
                }
                return chunks;
            }
        }
        public byte SunLightValue { get; internal set; }
        public int TilesCount { get; internal set; }

        #endregion

        #region Fields

        [NonSerialized]
        private Dictionary<int, int> dctChunkIndexes;

        // storage of X coords of chunk which are positions into the world
        // and their chunks
        private Dictionary<int, Chunk> chunks;

        int failedTries;

        #endregion

        #region Chunks

        public void SetChunkByX(int x)
        {
            Chunk chunk = null;
            chunks.TryGetValue(x, out chunk);
            if (chunk != null)
            {
                CurrentChunk = chunk;
            }
            else
            {
                chunks.TryGetValue(0, out chunk);
                CurrentChunk = chunk;
            }

            if (!chunk.ChunkLoaded)
            {
                chunk.Reload(false);
                Node.AddChild(chunk.Node, -1000);
            }
            if (chunk.LeftChunk != null && !chunk.LeftChunk.ChunkLoaded)
            {
                chunk.LeftChunk.Reload(false);
                Node.AddChild(chunk.LeftChunk.Node, -1000);
            }
            if (chunk.RightChunk != null && !chunk.RightChunk.ChunkLoaded)
            {
                chunk.RightChunk.Reload(false);
                Node.AddChild(chunk.RightChunk.Node, -1000);
            }
            UnloadUnusedChunks();
        }

        private void UnloadUnusedChunks()
        {
            if (chunks == null)
            {
                return;
            }
            for (int i = chunks.Count - 1; i >= 0; i--)
            {
                var chunk = chunks.Values.ElementAt(i);
                if (chunk.X < CurrentChunk.X - GConst.UnLoadChunkRange || chunk.X > CurrentChunk.X + GConst.UnLoadChunkRange)
                {
                    chunk.ChunkLoaded = false;
                }
            }
        }

        public Chunk GetChunkAtChunkX(int x)
        {
            Chunk chunk = null;
            chunks.TryGetValue(x, out chunk);
            return chunk;
        }

        public Chunk GetChunkAt(int x)
        {
            int chunkX = (int)Math.Floor(x * MC.Curr.DivisionByChunkWidth);
            return GetChunkAtChunkX(chunkX);
        }

        public PathfindingMap GetPathfindingmap(int worldX)
        {
            Chunk chunk = MC.Curr.World.GetChunkAt(worldX);
            PathfindingMap map = null;
            if (pathFindingMaps != null)
            {
                try
                {
                    map = pathFindingMaps.FirstOrDefault(m => m.ChunkX == chunk.X);
                }
                catch
                {
                    map = null;
                }
            }
            else
            {
                pathFindingMaps = new List<PathfindingMap>();
            }

            if (map != null && (DateTime.Now - map.GeneratedTime).TotalSeconds < 10)
            {
                return map;
            }

            if (chunk != null)
            {
                if (map != null)
                {
                    pathFindingMaps.Remove(map);
                    map.Map = null;
                }

                // three chunks side by side: left, current and right
                bool[,] grid = new bool[3 * GConst.ChunkWidth, GConst.ChunkHeight];
                int mapStartWorldX = chunk.GetWorldX(0) - GConst.ChunkWidth;

                chunk.GetMapForPathFinder(ref grid, GConst.ChunkWidth, mapStartWorldX);
                if (chunk.LeftChunk != null)
                {
                    chunk.LeftChunk.GetMapForPathFinder(ref grid, 0, mapStartWorldX);
                }
                if (chunk.RightChunk != null)
                {
                    chunk.RightChunk.GetMapForPathFinder(ref grid, 2 * GConst.ChunkWidth, mapStartWorldX);
                }

                map = new PathfindingMap();
                map.ChunkX = chunk.X;
                map.Map = grid;
                map.GeneratedTime = DateTime.Now;
                map.MapStartWorldX = mapStartWorldX;
                pathFindingMaps.Add(map);
                return map;
            }
            return null;
        }

        public void PutCCNode(CCNode node)
        {
            if (node == null)
            {
                return;
            }
            node.Cleanup();
            if (ccNodePool == null)
            {
                lock (MC.Curr)
                {
                    ccNodePool = new ObjectPool<CCNode>(() => new CCNode());
                }
            }
            nodesCount--;
            node.Visible = false;
            node.Tag = -1;
            if (node.ChildrenCount < 5 && !(node is CCSprite) && !(node is CCDrawNode))
            {
                node.ZOrder = 0;
                node.Opacity = 255;
                node.RemoveAllChildren(true);
                node.Scale = 1f;
                node.Visible = false;
                node.Position = CCPoint.Zero;
                node.Opacity = 255;
                ccNodePool.PutObject(node);
                return;
            }
            node.Visible = false;
        }

        public CCNode GetCCNode(CCNode parentNode, int zOrder = 0)
        {
            if (ccNodePool == null)
            {
                lock (MC.Curr)
                {
                    ccNodePool = new ObjectPool<CCNode>(() => new CCNode());
                }
            }
            CCNode pooledNode = ccNodePool.GetObject();
            nodesCount++;
            if (pooledNode.Tag == -1)
            {
                pooledNode.Tag = 1;
                if (pooledNode.Parent != null)
                {
                    pooledNode.RemoveFromParent(true);
                }
                if (parentNode != null)
                {
                    parentNode.AddChild(pooledNode, 0);
                }
                pooledNode.Position = CCPoint.Zero;
                pooledNode.Opacity = 255;
                pooledNode.ZOrder = 0;
                pooledNode.Scale = 1f;
                pooledNode.Visible = true;
                pooledNode.RemoveAllChildren(true);
                return pooledNode;
            }

            pooledNode = new CCNode();
            if (parentNode != null)
            {
                parentNode.AddChild(pooledNode, 0);
            }
            return pooledNode;
        }

        #endregion

        #region Constructors

        public World()
        {
            Initialize();
            SunLightValue = 255;
            TimeHour = 10;

            Seed = (int)DateTime.Now.Ticks;

            chunks = new Dictionary<int, Chunk>();

            Node.Schedule(ScheduledTasks);
        }

        #endregion

        #region Act

        private float playWolfSoundsTimer = 1;
        private float playWolfSoundsInitTime = 0;

        private float playOwlSoundsTimer = 1;
        private float playOwlSoundsInitTime = 0;

        private float playRoosterSoundsTimer = 1;
        private float playRoosterSoundsInitTime = 0;

        private float playCricketSoundsTimer = 1;
        private float playCricketSoundsInitTime = 0;


        private float playBirdsSoundsTimer = 1;
        private float playBirdsSoundsInitTime = 0;

        private float timeSinceLastSpawn = 22;
        private int spriteCount;
        private int nodesCount;

        public void ScheduledTasks(float seconds)
        {
            try
            {
                if (GameController.Scene.GamePlaying)
                {
                    SpawnEntities(seconds);
                    Time(seconds);
                    UpdateMusic(seconds);
                }
            }
            catch (Exception ex)
            {
                MC.Curr.ShowException(ex);
            }
        }
        private void UpdateMusic(float seconds)
        {
            PlayMusic();
        }

        /// <summary>
        /// Update world time
        /// </summary>
        private void Time(float seconds)
        {
            TimeHour += seconds / MC.Curr.TimeScale;
            if (TimeHour > 24)
            {
                TimeHour = 0;
            }

            UpdateSky(seconds);
            UpdateSounds(seconds);
        }

        private void UpdateSounds(float seconds)
        {
            var volume = 1 + (MC.Curr.World.Player.LocationY - 35) / 10f;


            if (volume > 0)
            {
                if (TimeHour > 19)
                {
                    if (playCricketSoundsTimer > playCricketSoundsInitTime)
                    {
                        playCricketSoundsInitTime = 32 + CCRandom.GetRandomFloat(15, 30);
                        playCricketSoundsTimer = 0;
                        MC.Curr.PlaySound("97788__cgeffex__cricket-chirping", volume);
                    }
                    else
                    {
                        playCricketSoundsTimer += seconds;
                    }
                }
                if (TimeHour >= 23 || TimeHour < 1)
                {
                    if (playWolfSoundsTimer > playWolfSoundsInitTime)
                    {
                        playWolfSoundsInitTime = CCRandom.GetRandomFloat(40, 60);
                        playWolfSoundsTimer = 0;
                        MC.Curr.PlaySound("66258__viorelvio__sunetul-de-lup-27386", volume - 0.4f);
                    }
                    else
                    {
                        playWolfSoundsTimer += seconds;
                    }
                }
                if (TimeHour >= 22 && TimeHour <= 24 || TimeHour >= 0 && TimeHour < 3)
                {
                    if (playOwlSoundsTimer > playOwlSoundsInitTime)
                    {
                        playOwlSoundsInitTime = CCRandom.GetRandomFloat(60, 120);
                        playOwlSoundsTimer = 0;
                        MC.Curr.PlaySound("202917__sean-townsend__tawny-owl-male", volume - 0.4f);
                    }
                    else
                    {
                        playOwlSoundsTimer += seconds;
                    }
                }
                if ((TimeHour >= 5.5 && TimeHour < 6))
                {
                    if (playRoosterSoundsTimer > playRoosterSoundsInitTime)
                    {
                        playRoosterSoundsInitTime = CCRandom.GetRandomFloat(40, 60);
                        playRoosterSoundsTimer = 0;
                        if (CCRandom.GetRandomInt(0, 100) < 50)
                        {
                            MC.Curr.PlaySound("134049__setuniman__cock-and-hen", volume - 0.2f);
                        }
                        else
                        {
                            MC.Curr.PlaySound("43382__agfx__rooster-chicken-calls-2", volume - 0.2f);
                        }
                    }
                    else
                    {
                        playRoosterSoundsTimer += seconds;
                    }
                }
                if (TimeHour > 7 && TimeHour < 10)
                {
                    if (playBirdsSoundsTimer > playBirdsSoundsInitTime)
                    {
                        playBirdsSoundsInitTime = 32 + CCRandom.GetRandomFloat(15, 30);
                        playBirdsSoundsTimer = 0;
                        MC.Curr.PlaySound("birds", volume);
                    }
                    else
                    {
                        playBirdsSoundsTimer += seconds;
                    }
                }
            }
        }
        internal void Save()
        {
            try
            {
                for (int i = chunks.Values.Count - 1; i >= 0; i--)
                {
                    chunks.ElementAt(i).Value.Save();
                }
                MC.Curr.World.Player.Save();
                GameController.SaveObject(MC.Curr.World, GConst.SavegameFile);
            }
            catch (Exception ex)
            {
                MC.Curr.ShowException(ex);
            }
        }
        private void UpdateSky(float seconds, bool reload = false)
        {
            if (Sky == null || reload)
            {
                Sky = new Sky();
                BackgroundLayer.RemoveAllChildren();
                BackgroundLayer.AddChild(Sky.Node);
            }
            Sky.Update(TimeHour, seconds);
        }

        #endregion
        #region Generate

        public void GenerateNew()
        {
            // Generate first chunks
            CurrentChunk = GenerateNewChunk(0, null, null, false);
            Initialize();
        }

        public Tile GetTileAt(int x, int y)
        {
            Chunk chunk = GetChunkAt(x);
            if (chunk != null)
            {
                return chunk.GetTileAt(x, y);
            }
            return null;
        }

        public Tile AddTileAt(int x,int y, Blocks blockType)
        {
            Chunk chunk = null;
            chunk = GetChunkAt(x);
            if (chunk != null)
            {
                return chunk.AddTile(blockType, x, y);
            }
            return null;
        }

        public Tile GetTile(int x, int y)
        {
            Chunk chunk = GetChunkAt(x);
            if (chunk != null)
            {
                return chunk.GetTileAt(x, y);
            }
            return null;
        }

        public bool IsThereSomeTile(int x, int y, bool skipBackgroundTiles = false)
        {
            Tile tile = GetTile(x, y);
            if (tile != null && !tile.IsBackground)
            {
                if (tile.TileType != Blocks.Void && !skipBackgroundTiles)
                {
                    if (tile.TileType != Blocks.Trunk && tile.TileType != Blocks.Leafes)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        internal int GetHeightAt(int x)
        {
            Chunk chunk = GetChunkAt(x);
            if (chunk != null)
            {
                return chunk.GetHeightAt(chunk.GetLocalX(x));
            }
            return 0;
        }

        internal Chunk GenerateNewChunk(int x, Chunk leftChunk, Chunk rightChunk, bool async = true)
        {
            Chunk chunk = null;
            try
            {
                chunk = GenerateChunk(x, leftChunk, rightChunk, async);
            }
            catch (Exception ex)
            {
                MC.Curr.LogException(ex);
            }
            return chunk;
        }
        private Chunk GenerateChunk(int x, Chunk leftChunk, Chunk rightChunk, bool async = true)
        {
            // remove previous chunk
            lock (MC.LockObj)
            {
                if (chunks.ContainsKey(x))
                {
                    chunks.Remove(x);
                }
            }

            // create a new chunk
            Chunk chunk = new Chunk(x);

            chunk.LeftChunk = leftChunk;
            chunk.RightChunk = rightChunk;

            // generate this chunk
            chunk.GenerateChunk(Seed, async);

            lock (MC.LockObj)
            {
                chunks.Add(x, chunk);
            }

            Node.AddChild(chunk.Node, -1000);

            // return created chunk
            return chunk;
        }

        /// <summary>
        /// Load a new instance of the chunks for faster reload - upon returning from the main menus
        /// </summary>
        public void Reload()
        {
            Initialize();
            pathFindingMaps = new List<PathfindingMap>();
            for (int i = chunks.Values.Count - 1; i >= 0; i--)
            {
                chunks.ElementAt(i).Value.ChunkLoaded = false;
            }

            //restore core of update order

            GameplayLayer.AddChild(Node, 225); //update order of chunk children
            GameplayLayer.AddChild(ParticleNode, 257); //on top of chunk children

            ReloadOnlyNeccesaryChunks(CurrentChunk);

            bool playerIsAlreadyInitialyzed = false;
            foreach (var entity in CurrentEntities)
            {
                if (entity is Player && !playerIsAlreadyInitialyzed)
                {
                    entity.Initialize();
                    if (entity.locationX != 0 || entity.locationY != 0)
                    {
                        AddEntity(entity, entity.locationX, entity.locationY, true, true);
                    }
                    else
                    {
                        AddEntity(entity, 16, GetHeightAt(16) + 1, true, true);
                    }
                    entity.UpdatePosition();
                    playerIsAlreadyInitialyzed = true;
                }
            }

            CurrentChunk.UpdateLightmap(true);

            Inventory.Initialize();
            // Every item is made again: the world kept after Back has its items off the new strip.
            Inventory.UpdateInventory(true, true);
            Inventory.ShowInv = true;
            Inventory.Owner = MC.Curr.World.Player;

            Node.Schedule(ScheduledTasks);
        }

        public void PlayMusic(bool force = false)
        {
            bool isPlayingMusic = false;
#if !__IOS__
            isPlayingMusic = CCAudioEngine.SharedEngine.BackgroundMusicPlaying;
#endif
            //If we're not playing any music, and the background music isn't off, start playing background music
            if (force || !isPlayingMusic)
            {
                if (TimeHour >= 6 && TimeHour < 18)
                {
                    MC.Curr.PlayMusic("Jahzzar_-_10_-_Vanlig", 0.6f, false);
                }
                if ((TimeHour > 18 && TimeHour < 24) || (TimeHour >= 0 && TimeHour < 6))
                {
                    MC.Curr.PlayMusic("Jahzzar_-_07_-_Solitude", 0.4f, false);
                }
            }
        }

        /// <summary>
        /// Set up initial entites
        /// initialize managers into starting value
        /// </summary>
        private void Initialize()
        {
            dctChunkIndexes = new Dictionary<int, int>();
            pathFindingMaps = new List<PathfindingMap>();
        }


        internal void ReloadOnlyNeccesaryChunks(Chunk chunk)
        {
            if (chunk != null)
            {
                for (int i = chunks.Values.Count - 1; i >= 0; i--)
                {
                    chunks.ElementAt(i).Value.IsInitialized = false;
                }
                foreach (var item in ActiveChunks)
                {
                    item.Reload(true);
                    Node.AddChild(item.Node, -1000);
                }
            }
        }
        internal void ReloadAllChunks(Chunk chunk, int dirX)
        {
            if (chunk != null)
            {
                chunk.Reload(true);
                Node.AddChild(chunk.Node, -1000);
                if (chunk.LeftChunk != null)
                {
                    if (dirX <= 0)
                    {
                        ReloadAllChunks(chunk.LeftChunk, -1);
                    }
                }
                if (chunk.RightChunk != null)
                {
                    if (dirX >= 0)
                    {
                        ReloadAllChunks(chunk.RightChunk, 1);
                    }
                }
            }
        }

        /// <summary>
        /// Returns entities available at x tile
        /// </summary>
        /// <param name="x"></param>
        /// <returns></returns>
        internal List<GameEntity> GetEntitiesAt(int x, int y)
        {
            return GetChunkAt(x).Entities.Where(e => e.LocationX == x && e.LocationY == y).ToList();
        }
        public GameEntity GetFirstEntityAt(int x, int y, Type type)
        {
            return GetEntitiesAt(x, y).FirstOrDefault(e => e.GetType().ToString() == type.ToString());
        }

        #endregion
        #region Draw

        internal void ShowTiles(CCCamera camera)
        {
            float playerPos = Chunk.GetPositionPercentage(MC.Curr.World.Player.Node.PositionX);
            CurrentChunk.ShowTiles(camera);
            CurrentChunk.Node.Visible = true;

            if (playerPos < 50 && CurrentChunk.LeftChunk != null)
            {
                if (CurrentChunk.RightChunk != null)
                {
                    CurrentChunk.RightChunk.Node.Visible = false;
                }
                CurrentChunk.LeftChunk.Node.Visible = true;

                if (!CurrentChunk.LeftChunk.ChunkLoaded)
                {
                    CurrentChunk.LeftChunk.Reload(false);
                }

                CurrentChunk.LeftChunk.ShowTiles(camera);
            }
            else
            if (CurrentChunk.RightChunk != null)
            {
                if (CurrentChunk.LeftChunk != null)
                {
                    CurrentChunk.LeftChunk.Node.Visible = false;
                }
                CurrentChunk.RightChunk.Node.Visible = true;
                if (!CurrentChunk.RightChunk.ChunkLoaded)
                {
                    CurrentChunk.RightChunk.Reload(false);
                }

                CurrentChunk.RightChunk.ShowTiles(camera);
            }

            if (!GameplayLayer.Visible)
            {
                GameplayLayer.Visible = true;
            }
        }

        internal void AddEntity(GameEntity entity, int x, int y, bool reload = false, bool setLocation = true)
        {
            try
            {
                entity.GameplayLayer = GameplayLayer;

                var chunk = GetChunkAt(x);
                if (setLocation)
                {
                    entity.SetLoc(x, y);
                }

                if (!reload)
                {
                    if (entity is Player)
                    {
                        globalEntities.Add(entity);
                    }
                    else
                    {
                        if (chunk != null)
                        {
                            chunk.AddEntity(entity);
                        }
                    }
                }
                if (entity.Sprite != null && Sky != null)
                {
                    var color = Sky.SkyColor;
                    entity.ApplyLight(new Light(Sky.SkyColor, byte.MaxValue));
                }

                if (reload)
                {
                    var light = GetLightAt(entity.Node.Position);
                    entity.ApplyLight(light);
                }
                if (entity is Player)
                {
                    if (PlayerNode == null)
                    {
                        PlayerNode = new CCNode();
                    }
                    GameplayLayer.AddChild(PlayerNode, entity.Node.ZOrder, 220);
                    PlayerNode.AddChild(entity.Node, entity.Node.ZOrder);
                }
                else if (entity is Particle)
                {
                    ParticleNode.AddChild(entity.Node, entity.Node.ZOrder);
                }
                else
                {
                    Node.AddChild(entity.Node, entity.Node.ZOrder);
                }
            }
            catch (Exception ex)
            {
                MC.Curr.LogException(ex);
            }
        }
        public void RemoveEntity(GameEntity entity)
        {
            try
            {
                if (entity == null)
                {
                    return;
                }

                var chunk = GetChunkAt(entity.LocationX);

                if (entity is Player)
                {
                    globalEntities.Remove(entity);
                }
                else
                {
                    foreach (var item in ActiveChunks)
                    {
                        item.RemoveEntity(entity);
                    }
                }

                if (!(entity is Particle))
                {
                    if (entity != null && entity.LightEmitting != null && entity.LightEmitting.LightValue > 0)
                    {
                        if (chunk != null)
                        {
                            chunk.UpdateLightmap(false);
                        }
                    }
                }

                if (entity.AttachedToTile != null)
                {
                    if (entity.AttachedToTile.CurrentChunk != null)
                    {
                        entity.AttachedToTile.CurrentChunk.Node.RemoveChild(entity.Node, true);
                    }
                }

                if (entity is Particle)
                {
                    ParticleNode.RemoveChild(entity.Node, true);
                }
                if (entity is Ship)
                {
                    Node.RemoveChild(entity.Node, true);
                    MC.Curr.World.PutCCNode(entity.Node);
                }
                else
                {
                    if (CurrentChunk != null)
                    {
                        CurrentChunk.Node.RemoveChild(entity.Node, true);
                    }
                    MC.Curr.World.PutCCNode(entity.Node);
                }
            }
            catch (Exception ex)
            {
                MC.Curr.LogException(ex);
            }

        }

        /// <summary>
        /// Query the lightmap and get light value of given point of tile
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public Light GetLightAt(CCPoint p)
        {
            var locX = Location.GetLocX(p.X);

            var chunk = GetChunkAt(locX);
            var localX = chunk.GetLocalX(locX);

            var locY = Location.GetLocY(p.Y);

            if (locY < 0)
                locY = 0;
            else if (locY >= GConst.ChunkHeight)
                locY = GConst.ChunkHeight - 1;
            return chunk.GetLight(localX, locY, chunk);
        }

        public Light GetLightAt(int worldX, int worldY)
        {
            var chunk = GetChunkAt(worldX);
            var localX = chunk.GetLocalX(worldX);

            int locY = worldY;

            if (locY < 0)
                locY = 0;
            else if (locY >= GConst.ChunkHeight)
                locY = GConst.ChunkHeight - 1;
            return chunk.GetLight(localX, locY, chunk);
        }

        #endregion

        #region Actions

        internal ActionResult DoAction(LivingEntity livingEntity, ActionTypes currentAction, CCPoint p, InventoryItem usedInventoryItem)
        {

            if (livingEntity is Player)
            {
                //if the player is moving, then dont do action (like breaking or placing the block)
                if (MC.Curr.TouchScreen.DPadLeft.IsHolding || MC.Curr.TouchScreen.DPadLeft.IsHolding)
                {
                    return new ActionResult();
                }
            }

            float distance = 0;
            if (livingEntity is Player)
            {
                var diffX = MC.Curr.World.PlayerInitialPositionX - MC.Curr.World.Player.Node.PositionX;
                var diffY = MC.Curr.World.PlayerInitialPositionY - MC.Curr.World.Player.Node.PositionY;

                var offset = new CCPoint(diffX, diffY);

                if (currentAction == ActionTypes.Place)
                {
                    p -= offset;
                }

                distance = CCPoint.Distance(p, livingEntity.Node.Position);
            }
            else
            {
                distance = CCPoint.Distance(p, livingEntity.Node.Position);
            }

            var result = new ActionResult();

            if (distance > GConst.ActionMaxRange)
            {
                return result;
            }

            var actionPoint = new Location(p);
            var chunk = GetChunkAt(actionPoint.X);
            var tile = GetTileAt(actionPoint.X, actionPoint.Y);

            result.AffectedTile = tile;
            if (currentAction == ActionTypes.Place)
            {
                ActivateNearbyEntities(livingEntity, actionPoint, usedInventoryItem);
            }
            if (livingEntity.IsClimbing)
            {
                livingEntity.Climb(actionPoint);
            }
            if (currentAction == ActionTypes.Dig)
            {
                DoDamageToNearbyEnemies(livingEntity, actionPoint, usedInventoryItem);
                var entities = this.GetEntitiesAt(actionPoint.X, actionPoint.Y);//Hit attachable entity first, then block

                if (usedInventoryItem != null && usedInventoryItem.Entity != null && usedInventoryItem.Entity is Tool && entities.Count > 0 && entities[0].IsAttached)
                {
                    entities[0].Hit(livingEntity, usedInventoryItem.Entity, true);
                }
                else if (tile != null && tile.IsDestroyable && (!tile.IsBackground || (tile.IsBackground && !(tile.IsNatural))))
                {
                    if (usedInventoryItem != null && usedInventoryItem.Entity is Tool)
                    {
                        Tool tool = (Tool)usedInventoryItem.Entity;
                        tile.HitWithTool(usedInventoryItem.Entity);
                        livingEntity.Inventory.UseCurrentItem();
                    }
                    else
                    {
                        tile.HitWithHand();
                    }

                    if (tile.IsFlammable && usedInventoryItem != null && usedInventoryItem.Entity is Torch)
                    {
                        Fire fire = new Fire();
                        fire.Attach(tile, true);
                    }

                    CCColor3B color = tile.PunchColor;
                    Particles particle = new Particles(
                        tile.Node.Position,
                        color,
                        color, //end color
                        CCRandom.GetRandomInt(3, 10), //how many
                        new CCPoint(0, 150), //speed
                        1, //min size
                        4, //max size
                        50, //deviation
                        0.2f, //lifetime
                        true, //died on floor
                        0, //fade
                        nameof(Particle));

                    particle.Start();

                    if (tile.HP <= 0)
                    {
                        result.Success = true;
                        if (tile.TileType == Blocks.Trunk)
                        {
                            CutTree(chunk, tile);
                            MC.Curr.Tutorial.CompleteStep(TutorialStepName.Chopping);
                        }
                        else
                        {
                            MC.Curr.Tutorial.CompleteStep(TutorialStepName.Digging);


                            int amount = 1;

                            if (tile.TileType == Blocks.Coal)
                            {
                                amount = CCRandom.GetRandomInt(1, 5);
                            }
                            else if (tile.TileType == Blocks.Iron)
                            {
                                amount = CCRandom.GetRandomInt(1, 3);
                            }

                            for (int i = 0; i < amount; i++)
                            {
                                PhysicsEntity item = null;
                                if (tile.TileType == Blocks.Grass || tile.TileType == Blocks.Dirt)
                                {
                                    item = new DirtBlock();
                                }
                                else if (tile.TileType == Blocks.Stone)
                                {
                                    item = new CobbleStone();
                                }
                                else if (tile.TileType == Blocks.Sand)
                                {
                                    item = new Sand();
                                }
                                else if (tile.TileType == Blocks.Gold)
                                {
                                    item = new GoldenNugget();
                                }
                                else if (tile.TileType == Blocks.Coal)
                                {
                                    item = new CoalIngot();
                                }
                                else if (tile.TileType == Blocks.Iron)
                                {
                                    item = new IronNugget();
                                }
                                else if (tile.TileType == Blocks.Plank)
                                {
                                    item = new Plank();
                                }
                                else if (tile.TileType == Blocks.CobbleStone)
                                {
                                    item = new CobbleStone();

                                }
                                if (item != null)
                                {
                                    AddEntity(item, actionPoint.X, actionPoint.Y);
                                    item.Node.PositionX += CCRandom.GetRandomFloat(-8, 8);
                                }
                            }

                            MC.Curr.PlaySound("326407__mornedelport__shovel-shovel-digging-into-dry-dirt-sfx");

                            //cleanup the chunk
                            RemoveTile(chunk, tile);
                            chunk.ApplyLight(tile);
                            chunk.UpdateCollisions();
                            chunk.UpdateLightmap();
                        }
                    }
                    else
                    {
                        MC.Curr.PlaySound(tile.HitSound, MC.Curr.GetVolumeRelatedToPlayer(livingEntity.Node.Position));
                    }
                }
                else
                {
                    result.StopAction = true;
                    return result;
                }
            }
            else if (currentAction == ActionTypes.Place && usedInventoryItem != null && usedInventoryItem.Entity != null)
            {
                if (tile != null)
                {
                    var direction = livingEntity.GetDirectionRelativeTo(tile.worldX, tile.worldY);
                    if (usedInventoryItem.Entity is Torch)
                    {
                        Torch torch = new Torch();
                        result.ItemPlaced = torch.Attach(tile, direction.Item1, true);
                        MC.Curr.Tutorial.CompleteStep(TutorialStepName.Attach);
                    }
                    else if (usedInventoryItem.Entity is Door)
                    {
                        Door door = new Door();
                        result.ItemPlaced = door.Attach(tile, direction.Item1, true);
                    }
                    else if (usedInventoryItem.Entity is Ladder)
                    {
                        Ladder ladder = new Ladder();
                        result.ItemPlaced = ladder.Attach(tile, direction.Item1, true);
                    }
                    else if (usedInventoryItem.Entity is LumberjackFrame)
                    {
                        LumberjackFrame lumberjackFrame = new LumberjackFrame();
                        result.ItemPlaced = lumberjackFrame.Attach(tile, direction.Item1, true);
                    }
                    else if (usedInventoryItem.Entity is Stove)
                    {
                        Stove stove = new Stove();
                        result.ItemPlaced = stove.Attach(tile, direction.Item1, true);
                    }
                    else if (usedInventoryItem.Entity is Chest)
                    {
                        Chest chest = new Chest();
                        result.ItemPlaced = chest.Attach(tile, direction.Item1, true);
                    }
                    else if (usedInventoryItem.Entity is RedFlower)
                    {
                        RedFlower redFlower = new RedFlower();
                        result.ItemPlaced = redFlower.Attach(tile, Direction.Top, true);
                    }
                    else if (usedInventoryItem.Entity is YellowFlower)
                    {
                        YellowFlower yellowFlower = new YellowFlower();
                        result.ItemPlaced = yellowFlower.Attach(tile, Direction.Top, true);
                    }
                    else if (usedInventoryItem.Entity is BlueFlower)
                    {
                        BlueFlower blueFlower = new BlueFlower();
                        result.ItemPlaced = blueFlower.Attach(tile, Direction.Top, true);
                    }
                    else if (usedInventoryItem.Entity is Grass)
                    {
                        Grass grass = new Grass();
                        result.ItemPlaced = grass.Attach(tile, Direction.Top, true);
                    }
                }

                if (usedInventoryItem.Entity.IsSolid)
                {
                    //don't place a solid block into the entity's head
                    if (actionPoint.X == livingEntity.LocationX && actionPoint.Y == livingEntity.LocationY + 1)
                    {
                        return result;
                    }
                    //placing under the feet lifts the entity up, if there is room above
                    if (actionPoint.X == livingEntity.LocationX && actionPoint.Y == livingEntity.LocationY)
                    {
                        var tileAboveHead = GetTileAt(actionPoint.X, actionPoint.Y + 2);
                        if (tileAboveHead != null && tileAboveHead.IsSolid)
                        {
                            return result;
                        }
                        livingEntity.SetLoc(livingEntity.LocationX, livingEntity.LocationY + 1);
                    }
                }

                if (usedInventoryItem.Entity.IsAttachable)
                {
                    if (!GetSurroundingTiles(actionPoint.X, actionPoint.Y).Exists(t => t.IsAttachable))
                    {
                        return result;
                    }
                    if (GetEntitiesAt(actionPoint.X, actionPoint.Y).Count > 0)
                    {
                        return result;
                    }
                    foreach (var leftEntity in GetEntitiesAt(actionPoint.X - 1, actionPoint.Y))
                    {
                        if (leftEntity.Direction == Direction.Right)
                        {
                            return result;
                        }
                    }
                    foreach (var rightEntity in GetEntitiesAt(actionPoint.X + 1, actionPoint.Y))
                    {
                        if (rightEntity.Direction == Direction.Left)
                        {
                            return result;
                        }
                    }
                }

                if (usedInventoryItem.Entity.IsPlaceable)
                {
                    if (tile == null || tile.IsVoid || tile.TileType == Blocks.Void || tile.TileType == Blocks.Water || (tile.IsNatural && tile.IsBackground) ||
                        tile == null || tile.TileType == usedInventoryItem.Entity.PlacedBlockType) //or if placement block type is the same as tile
                    {
                        if (IsThereSomeTileToAttach(actionPoint.X, actionPoint.Y))
                        {
                            result.Success = true;

                            var tileBelow = GetTileAt(actionPoint.X, actionPoint.Y - 1);

                            if (usedInventoryItem.Entity is TreeSapling)
                            {
                                // A sapling needs dirt or grass under it; no tile is neither.
                                if (tileBelow == null || (tileBelow.TileType != Blocks.Dirt && tileBelow.TileType != Blocks.Grass))
                                {
                                    result.Success = false;
                                    return result;
                                }
                            }

                            if (tileBelow != null && tileBelow.TileType == Blocks.Grass)
                            {
                                RemoveTile(chunk, tileBelow);
                                chunk.AddTile(Blocks.Dirt, actionPoint.X, actionPoint.Y - 1);
                            }

                            if (tile != null && !tile.IsNatural && tile.CanCreateBackgroundTile && tile.TileType == usedInventoryItem.Entity.PlacedBlockType)
                            {
                                var tileType = tile.TileType;
                                var tileIsBackground = tile.IsBackground;
                                var hitSound = tile.HitSound;
                                if (tile != null && tile.TileType != Blocks.Void)
                                {
                                    RemoveTile(chunk, tile);
                                }
                                if (!tileIsBackground)
                                {
                                    MC.Curr.Tutorial.CompleteStep(TutorialStepName.BuildInBackground);
                                    CreateBackgroundTile(chunk, tile, actionPoint.X, actionPoint.Y, true, tileType);
                                }
                                else
                                {
                                    chunk.AddTile(usedInventoryItem.Entity.PlacedBlockType, actionPoint.X, actionPoint.Y);
                                }

                                if (!string.IsNullOrEmpty(hitSound))
                                {
                                    MC.Curr.PlaySound(hitSound);
                                }

                                result.ItemReplaced = true;
                            }
                            else
                            {

                                if (tile != null && tile.TileType != Blocks.Void)
                                {
                                    RemoveTile(chunk, tile);
                                }

                                Tile putTile = chunk.AddTile(usedInventoryItem.Entity.PlacedBlockType, actionPoint.X, actionPoint.Y);

                                CreateBackgroundTiles(chunk, putTile);


                                if (putTile != null && !string.IsNullOrEmpty(putTile.HitSound))
                                {
                                    MC.Curr.PlaySound(putTile.HitSound, MC.Curr.GetVolumeRelatedToPlayer(livingEntity.Node.Position));
                                }
                                result.ItemPlaced = true;

                            }

                            chunk.UpdateCollisions();
                            chunk.UpdateLightmap();
                            if (result.Success)
                            {
                                MC.Curr.Tutorial.CompleteStep(TutorialStepName.Build);
                            }

                        }
                    }
                }
            }
            return result;
        }
        internal void PutSprite(CCSprite sprite)
        {
            sprite.Tag = -1;
            spriteCount--;
            ccSpritePool.Add(sprite);
        }

        internal void AddUndergroundStuff()
        {
            foreach (var chunk in ActiveChunks)
            {
                chunk.AddUnderegroundStuff();
            }
        }

        internal void FillFluids()
        {
            try
            {
                foreach (var chunk in ActiveChunks)
                {
                    chunk.FillFluids();
                }
            }
            catch (Exception ex)
            {
                MC.Curr.LogException(ex);
            }
        }
        internal void AddTreasures()
        {
            foreach (var chunk in ActiveChunks)
            {
                chunk.AddDungeonsWithTreasures();
            }
        }

        internal bool GrowTrees()
        {
            try
            {
                foreach (var chunk in ActiveChunks)
                {
                    if (!chunk.InitialTreeGrowthDone)
                    {
                        chunk.GrowTrees();
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                MC.Curr.ShowException(ex);
                return false;
            }
        }

        private bool IsThereSomeTileToAttach(int x, int y)
        {
            foreach (var tile in GetSurroundingTiles(x, y))
            {
                if (tile.IsAttachable && tile.TileType != Blocks.Water)
                {
                    return true;
                }
            }
            return false;
        }

        void DoDamageToNearbyEnemies(LivingEntity livingEntity, Location actionPoint, InventoryItem usedItem)
        {
            var nearbyEnemies = this.GetEntitiesAt(actionPoint.X, actionPoint.Y, GConst.AttackMaxRange);
            foreach (var enemy in nearbyEnemies.Where(e => !e.Equals(livingEntity) && e is PhysicsEntity).ToList())
            {
                var locX = Math.Abs((float)actionPoint.X - enemy.LocationX);
                var locY = Math.Abs((float)actionPoint.Y - enemy.LocationY);
                var rangeX = (enemy is LivingEntity) ? 1 : 0;
                if (locX <= rangeX && locY <= rangeX)
                {
                    PhysicsEntity enemyEntity = (PhysicsEntity)enemy;
                    if (usedItem != null && usedItem.Entity is Tool)
                    {
                        ((Tool)usedItem.Entity).Use();
                    }
                    if (enemy is Enemy || (usedItem != null && usedItem.Entity != null && usedItem.Entity.IsTool()))
                    {
                        enemyEntity.Hit(livingEntity, null, true);
                    }
                    livingEntity.IsPunching = true;
                    livingEntity.AssignAnimation(0);
                }
            }
        }

        internal void PaintWithBlockRound(int worldX, int worldY, int size, Blocks blockType, List<Blocks> replaceBlocks)
        {
            for (int xx = worldX - size; xx <= worldX + size; xx++)
            {
                for (int yy = worldY - size; yy <= worldY + size; yy++)
                {
                    if (Tools.Distance(xx, yy, worldX, worldY) <= size)
                    {
                        if (replaceBlocks == null)
                        {
                            MC.Curr.World.AddTileAt(xx, yy, blockType);
                        }
                        else
                        {
                            var tile = MC.Curr.World.GetTileAt(xx, yy);
                            if (tile != null && replaceBlocks.Contains(tile.TileType))
                            {
                                MC.Curr.World.AddTileAt(xx, yy, blockType);
                            }
                        }
                    }
                }
            }
        }

        internal void PaintWithBlock(int worldX, int worldY, int size, Blocks blockType, List<Blocks> replaceBlocks)
        {
            for (int xx = worldX - size; xx <= worldX + size; xx++)
            {
                for (int yy = worldY - size; yy <= worldY + size; yy++)
                {
                    if (replaceBlocks == null)
                    {
                        MC.Curr.World.AddTileAt(xx, yy, blockType);
                    }
                    else
                    {
                        var tile = MC.Curr.World.GetTileAt(xx, yy);
                        if (tile != null && replaceBlocks.Contains(tile.TileType))
                        {
                            MC.Curr.World.AddTileAt(xx, yy, blockType);
                        }
                    }
                }
            }
        }
        void ActivateNearbyEntities(LivingEntity entity, Location actionPoint, InventoryItem usedTool)
        {
            var actionPoint2 = new Location();
            actionPoint2.X = actionPoint.X;
            actionPoint2.Y = actionPoint.Y - 1; //this is attach point, we need a bit disorder to check besides

            List<GameEntity> entities = new List<GameEntity>();
            foreach (var item in GetSurroundingEntitiesDiagonal(actionPoint))
            {
                if (!entities.Contains(item))
                {
                    entities.Add(item);
                }
            }
            foreach (var item2 in GetSurroundingEntitiesDiagonal(actionPoint2))
            {
                if (!entities.Contains(item2))
                {
                    entities.Add(item2);
                }
            }

            GameEntity closestEntity = null;
            float distance2 = -1;
            foreach (var item in entities)
            {
                var xx = Math.Abs(item.Node.Position.X - (float)actionPoint.X * GConst.TileWidth);
                var yy = Math.Abs(item.Node.Position.Y - (float)actionPoint.Y * GConst.TileHeight);
                var dist = xx + yy;
                if (xx <= 32 && yy < 32)
                {
                    if (closestEntity == null)
                    {
                        distance2 = dist;
                        closestEntity = item;
                    }
                    else
                    {
                        if (dist < distance2)
                        {
                            distance2 = dist;
                            closestEntity = item;
                        }
                    }
                }
            }
            if (closestEntity != null)
            {
                if (closestEntity is Door)
                {
                    ((Door)closestEntity).Toggle();
                }
                else if (closestEntity is Ladder)
                {
                    entity.Climb(actionPoint);
                }
                else if (closestEntity is Stove)
                {
                    ((Stove)closestEntity).Use(entity);
                    CurrentChunk.UpdateLightmap(true);
                }
                else if (closestEntity is Chest)
                {
                    ((Chest)closestEntity).Use(entity);
                }
                entity.IsPunching = true;
                entity.AssignAnimation(0);
            }

            foreach (var ship in this.Ships)
            {
                if (CCPoint.Distance(entity.Node.Position, ship.Node.Position) < 100)
                {
                    entity.IsAttached = false;
                }
            }
        }

        public void RemoveTile(Chunk chunk, Tile tile, bool force = false)
        {
            try
            {
                tile.DetatchAllEntities();
                tile.RemoveDestroyingImage();
                if (tile.IsNatural)
                {
                    RemoveBackgroundTiles(chunk, tile);
                }
                else
                {
                    tile.Initialize(Blocks.Void);
                    tile.IsBackground = false;
                    tile.IsSolid = false;
                }
                if (tile.Node != null)
                {
                    tile.Node.Visible = false;
                }
                if (!tile.IsBackground || force)
                {
                    chunk.RemoveTile(tile, force);
                }

            }
            catch (Exception ex)
            {
                MC.Curr.LogException(ex);
            }
        }

        public void CreateBackgroundTiles(Chunk chunk, Tile tile)
        {
            if (tile != null && tile.CanCreateBackgroundTile && tile.IsNatural && tile.IsSolid)
            {
                var x = tile.worldX;
                var y = tile.worldY;

                var surroundingTilesFurther = GetSurroundingTiles(x, y, 2);
                var surroundingTilesNormal = GetSurroundingTiles(x, y, 1);
                foreach (var item in surroundingTilesNormal)
                {
                    surroundingTilesFurther.Remove(item);
                }

                foreach (var item in surroundingTilesFurther)
                {
                    if (tile.TileType == item.TileType)
                    {
                        if (item.worldX < x && item.worldY == y)
                        {
                            CreateBackgroundTile(chunk, tile, x - 1, y, false);
                        }
                        if (item.worldX > x && item.worldY == y)
                        {
                            CreateBackgroundTile(chunk, tile, x + 1, y, false);
                        }
                        if (item.worldY > y && item.worldX == x)
                        {
                            CreateBackgroundTile(chunk, tile, x, y + 1, false);
                        }
                        if (item.worldY < y && item.worldX == x)
                        {
                            CreateBackgroundTile(chunk, tile, x, y - 1, false);
                        }
                    }
                }

                var tileThreeBelow = GetTileAt(x, y - 3);
                if (tileThreeBelow != null)
                {
                    if (tileThreeBelow.IsSolid || tileThreeBelow.IsBackground)
                    {
                        for (int i = y - 1; i >= y - 2; i--)
                        {
                            CreateBackgroundTile(chunk, tile, x, i, false);
                        }
                    }
                }
            }
        }

        public bool CreateBackgroundTile(Chunk chunk, Tile tile, int wX, int wY, bool specifiedType = false, Blocks tileType = Blocks.Background)
        {
            bool addTile = false;
            bool result = false;
            var checkedTile = chunk.GetTileAt(wX, wY);
            if (checkedTile != null && (checkedTile.ToRemove || (!checkedTile.IsBackground && (checkedTile.TileType == Blocks.Void || checkedTile.TileType == Blocks.Background))))
            {
                result = true;
            }
            else if (checkedTile == tile)
            {
                result = true;
            }
            else if (checkedTile == null)
            {
                addTile = true;
                result = true;
            }
            if (result)
            {
                if (addTile)
                {
                    checkedTile = chunk.AddTile(Blocks.Void, wX, wY);
                }
                if (checkedTile.ToRemove)
                {
                    checkedTile.ToRemove = false;
                    checkedTile.Node.Visible = true;
                }
                if (!specifiedType)
                {
                    checkedTile.Initialize(tile.TileType);
                }
                else
                {
                    checkedTile.Initialize(tileType);
                }
                checkedTile.IsBackground = true;
                checkedTile.IsSolid = false;
                chunk.MakeVoid(checkedTile.LocalX, checkedTile.LocalY);
            }
            return result;
        }


        void RemoveBackgroundTiles(Chunk chunk, Tile tile)
        {
            if (tile.IsNatural && tile.IsSolid)
            {
                var x = tile.worldX;
                var y = tile.worldY;

                var surroundingTilesDiagonal = GetSurroundingTilesDiagonal(x, y);

                Tile tileAbove = null;
                foreach (var item in surroundingTilesDiagonal)
                {
                    if (!item.IsNatural && item.IsBackground)
                    {
                        if (tile.TileType == item.TileType)
                        {
                            if (!item.HasSimilarNeighbour(false, tile))
                            {
                                item.Initialize(Blocks.Void);
                                item.IsBackground = false;
                                item.IsSolid = false;
                                item.DetatchAllEntities();
                            }
                            else
                            {
                                tileAbove = chunk.GetTileAt(item.worldX, item.worldY + 1);
                                if (tileAbove != null && tileAbove.TileType == Blocks.Void)
                                {
                                    item.Initialize(Blocks.Void);
                                    item.IsBackground = false;
                                    item.IsSolid = false;
                                    item.DetatchAllEntities();
                                }
                            }
                        }
                    }
                }

                bool hasNaturalNeighbour = tile.HasNaturalNeighbour();
                bool hasSimilarNeighbour = tile.HasSimilarNeighbour(false, null);
                if (!tile.IsBackground)
                {
                    if (!tile.IsNatural && hasSimilarNeighbour)
                    {
                        tileAbove = chunk.GetTileAt(tile.worldX, tile.worldY + 1);
                        var leftTile = chunk.GetTileAt(tile.worldX - 1, tile.worldY);
                        var rightTile = chunk.GetTileAt(tile.worldX + 1, tile.worldY);
                        if (tileAbove == null || (tileAbove != null && tileAbove.TileType == Blocks.Void && !tileAbove.IsBackground))
                        {
                            if (leftTile.TileType != tile.TileType && rightTile.TileType != tile.TileType)
                            {
                                tile.Initialize(Blocks.Void);
                                tile.IsBackground = false;
                                tile.IsSolid = false;
                                return;
                            }
                        }
                        CreateBackgroundTile(chunk, tile, x, y, false, Blocks.Background);
                        return;
                    }
                    else if (tile.IsNatural && hasNaturalNeighbour)
                    {
                        tileAbove = chunk.GetTileAt(tile.worldX, tile.worldY + 1);
                        var leftTile = chunk.GetTileAt(tile.worldX - 1, tile.worldY);
                        var rightTile = chunk.GetTileAt(tile.worldX + 1, tile.worldY);
                        tile.IsBackground = false;
                        tile.IsSolid = false;
                        var leftIsSolid = leftTile != null && leftTile.IsSolid;
                        var rightIsSolid = rightTile != null && rightTile.IsSolid;
                        if (leftIsSolid==false || rightIsSolid==false)
                        {
                            if (tile.worldY > 45 && tileAbove != null && tileAbove.TileType == Blocks.Void && !tileAbove.IsBackground)
                            {
                                if (leftTile != null && leftTile.IsBackground && leftTile.TileType == tile.TileType)
                                {
                                    leftTile.Initialize(Blocks.Void);
                                    leftTile.IsBackground = false;
                                    leftTile.IsSolid = false;
                                }
                                if (rightTile != null && rightTile.IsBackground && rightTile.TileType == tile.TileType)
                                {
                                    rightTile.Initialize(Blocks.Void);
                                    rightTile.IsBackground = false;
                                    rightTile.IsSolid = false;
                                }
                                tile.Initialize(Blocks.Void);
                                return;
                            }
                        }
                        CreateBackgroundTile(chunk, tile, x, y, true, tile.TileType);
                        return;
                    }
                }
                else
                {
                    tile.Initialize(Blocks.Void);
                    tile.IsBackground = false;
                    tile.IsSolid = false;
                }
            }
        }


        public void CutTree(Chunk chunk, Tile tile)
        {
            try
            {
                if (tile != null)
                {
                    if (tile.TileType == Blocks.Trunk || tile.TileType == Blocks.Leafes)
                    {
                        int worldX = chunk.GetWorldX(tile.LocalX);
                        int locY = tile.LocalY;

                        var trunk = new Trunk();
                        trunk.IsOnFire = tile.IsOnFire;
                        AddEntity(trunk, worldX, locY);
                        trunk.Node.PositionX += CCRandom.GetRandomFloat(-16, 16);

                        RemoveTile(chunk, tile);


                        for (int y = locY; y <= locY + 3; y++)
                        {
                            var tileLeft = MC.Curr.World.GetTileAt(worldX - 1, y);
                            CheckLeafLife(tileLeft, -1);
                            var tileRight = MC.Curr.World.GetTileAt(worldX + 1, y);
                            CheckLeafLife(tileRight, 1);
                        }

                        var tileUp = MC.Curr.World.GetTileAt(worldX, locY + 1);
                        CutTree(chunk, tileUp);


                    }
                }
            }
            catch (Exception ex)
            {
                MC.Curr.LogException(ex);
            }
        }

        public void CheckLeafLife(Tile tile, int dirX)
        {
            if (tile != null && tile.TileType == Blocks.Leafes)
            {
                int worldX = tile.worldX;
                int locY = tile.worldY;
                bool lifeLeft = false;
                for (int xx = worldX; Math.Abs(worldX - xx) < 2; xx += dirX)
                {
                    var tile2 = MC.Curr.World.GetTileAt(xx, locY);
                    if (tile2 != null && tile2.TileType == Blocks.Trunk)
                    {
                        lifeLeft = true;
                        break;
                    }
                }
                if (lifeLeft == false)
                {
                    PhysicsEntity item = null;
                    if (CCRandom.GetRandomInt(0, 100) < GConst.SaplingProbability)
                    {
                        item = new TreeSapling();
                    }
                    else
                    {
                        item = new Leaf();
                    }
                    item.IsOnFire = tile.IsOnFire;
                    AddEntity(item, worldX, locY);
                    item.Node.PositionX += CCRandom.GetRandomFloat(-16, 16);
                    var chunk = MC.Curr.World.GetChunkAt(worldX);
                    RemoveTile(chunk, tile);
                    if (dirX != 0)
                    {
                        var nextTile = MC.Curr.World.GetTileAt(worldX + dirX, locY);
                        CheckLeafLife(nextTile, dirX);
                    }
                }
            }
        }
        void IsLeaveStillAlive(Chunk chunk, Tile tile)
        {
            if (tile == null)
                return;
            int worldX = tile.LocalX + chunk.X * GConst.ChunkWidth;
            int locY = tile.LocalY;
            var lifeIsLeft = false;
            for (int xx = worldX - 1; xx <= worldX + 1; xx++)
            {
                for (int yy = locY - 1; yy <= locY + 1; yy++)
                {
                    var tile2 = MC.Curr.World.GetTileAt(xx, yy);
                    if (tile2 != null && tile2.TileType == Blocks.Trunk)
                    {
                        lifeIsLeft = true;
                        break;
                    };
                }
            }
            if (lifeIsLeft == false)
            {
                PhysicsEntity item = null;
                if (CCRandom.GetRandomInt(0, 100) < GConst.SaplingProbability)
                {
                    item = new TreeSapling();
                }
                else
                {
                    item = new Leaf();
                }
                AddEntity(item, worldX, locY);
                item.Node.PositionX += CCRandom.GetRandomFloat(-16, 16);
                var targetChunk = MC.Curr.World.GetChunkAt(worldX);
                if (targetChunk != null)
                {
                    RemoveTile(targetChunk, tile);
                }
            }
            else
            {
                //update all surrounding leafes in above loop
                for (int xx = worldX - 1; xx <= worldX + 1; xx++)
                {
                    for (int yy = locY - 1; yy <= locY + 1; yy++)
                    {
                        if (xx != worldX || yy != locY)
                        {
                            var tile2 = MC.Curr.World.GetTileAt(xx, yy);
                            if (tile2 != null && tile2.TileType == Blocks.Leafes)
                            {
                                IsLeaveStillAlive(chunk, tile2);
                            }
                        }
                    }
                }
            }
        }


        int GetMapIndexAt(int x, int y)
        {
            var index = (y * GConst.ChunkWidth) + CurrentChunk.GetLocalX(x);
            if (index < 0)
            {
                index = 0;
            }
            else if (index > GConst.ChunkWidth * GConst.ChunkHeight - 1)
            {
                index = GConst.ChunkWidth * GConst.ChunkHeight - 1;
            }
            return index;
        }

        public List<Tile> GetSurroundingTiles(int x, int y, int radius = 1)
        {
            List<Tile> list = new List<Tile>();
            for (int xx = x - radius; xx <= x + radius; xx++)
            {
                if (xx != x)
                {
                    var tile = GetTileAt(xx, y);
                    if (tile != null)
                    {
                        list.Add(tile);
                    }
                }
            }
            for (int yy = y - radius; yy <= y + radius; yy++)
            {
                if (yy != y)
                {
                    var tile = GetTileAt(x, yy);
                    if (tile != null)
                    {
                        list.Add(tile);
                    }
                }
            }
            return list;
        }

        public List<Tile> GetLeftRightTiles(int x, int y)
        {
            List<Tile> list = new List<Tile>();
            var leftTile = GetTileAt(x - 1, y);

            if (leftTile != null)
            {
                list.Add(leftTile);
            }
            var rightTile = GetTileAt(x + 1, y);

            if (rightTile != null)
            {
                list.Add(rightTile);
            }

            return list;
        }

        public List<Tile> GetSurroundingTilesDiagonal(int x, int y, int radius = 1)
        {
            List<Tile> list = new List<Tile>();
            for (int xx = x - radius; xx <= x + radius; xx++)
            {
                for (int yy = y - radius; yy <= y + radius; yy++)
                {
                    if (xx != x || yy != y)
                    {
                        var tile = GetTileAt(xx, yy);
                        if (tile != null)
                        {
                            list.Add(tile);
                        }
                    }
                }
            }
            return list;
        }

        #endregion

        #region Spawning

        public void SpawnEntities(float seconds)
        {
            if (timeSinceLastSpawn > 20)
            {
                timeSinceLastSpawn = 0;
                CalculateMaxEntities();
                foreach (var chunk in ActiveChunks.ToList())
                {
                    if (this.Ships.Count < MaxShipsCount)
                    {
                        SpawnShips(chunk);
                    }
                    SpawnEnemies(chunk);
                    if (Animals.Count < MaxAnimalCount)
                    {
                        SpawnAnimals(chunk);
                    }
                    if (Citizens.Count < MaxCitizenCount)
                    {
                        SpawnCitizens(chunk);
                    }
                }
            }
            timeSinceLastSpawn += seconds;
        }

        int MaxAnimalCount;
        int MaxCitizenCount;
        int MaxShipsCount;

        private void CalculateMaxEntities()
        {
            try
            {
                MaxCitizenCount = 0;
                MaxAnimalCount = 0;
                foreach (var chunk in chunks.Values.ToList())
                {
                    MaxAnimalCount += GConst.MaxAnimalsPerChunk;
                    MaxCitizenCount += chunk.Entities.Count(e => (e is Door) && e.IsAttached);
                    this.MaxShipsCount += GConst.MaxShipsPerChunk;
                    if (this.MaxShipsCount >= GConst.MaxShipsPerWorld)
                    {
                        this.MaxShipsCount = GConst.MaxShipsPerWorld;
                    }
                }
            }
            catch
            {
            }
        }

        private void SpawnEnemies(Chunk chunk)
        {
            if (chunk.Enemies.Count < GConst.MaxEnemiesPerChunk)
            {
                for (int localX = 0; localX < GConst.ChunkWidth; localX++)
                {
                    for (int y = 0; y < GConst.ChunkHeight; y++)
                    {
                        var mapIndex = y * GConst.ChunkWidth + localX;
                        if (chunk.lightMap != null && chunk.lightMap[mapIndex] != null)
                        {
                            if (chunk.lightMap[mapIndex].LightValue > 1 || y <= 35)
                            {
                                if (chunk.lightMap[mapIndex].LightValue < GConst.EnemySpawnMaxLightValue && chunk.LightmapAtLeastOnceCalculated == true)
                                {
                                    var worldX = localX + chunk.X * GConst.ChunkWidth;
                                    if (CCRandom.GetRandomInt(0, 100) < 8)
                                    {

                                        if (CanSpawn(worldX, y))
                                        {
                                            Tile tileLower = MC.Curr.World.GetTileAt(worldX, y);
                                            if (tileLower == null || (!tileLower.IsFluid && !tileLower.IsSolid))
                                            {
                                                Tile tileUpper = MC.Curr.World.GetTileAt(worldX, y + 1);
                                                if (tileUpper == null || (!tileUpper.IsFluid && !tileUpper.IsSolid))
                                                {
                                                    if (!this.Enemies.Any(a => CCPoint.Distance(a.Node.Position, Location.GetLoc(worldX, y)) < GConst.EnemyMinimumSpawnDistance))
                                                    {
                                                        if (CCRandom.GetRandomInt(0, 100) < 50)
                                                        {
                                                            SpawnEntity(typeof(Minecolony.Entities.GameEntities.Zombie), worldX, y);
                                                        }
                                                        else
                                                        {
                                                            SpawnEntity(typeof(Minecolony.Entities.GameEntities.Skeleton), worldX, y);
                                                        }
                                                        if (chunk.Enemies.Count >= GConst.MaxEnemiesPerChunk)
                                                        {
                                                            return;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

      

        private void SpawnAnimals(Chunk chunk)
        {
            var animals = this.Animals.ToList();
            var chunkAnimals = chunk.Animals.ToList();
            for (int localX = 0; localX < GConst.ChunkWidth; localX++)
            {
                for (int y = 35; y < GConst.ChunkHeight; y++)
                {
                    var worldX = localX + chunk.X * GConst.ChunkWidth;
                    if (CCRandom.GetRandomInt(0, 100) < 8)
                    {
                        if (CanSpawn(worldX, y))
                        {
                            Tile tile = MC.Curr.World.GetTileAt(worldX, y);
                            if (tile == null || !tile.IsSolid)
                            {
                                Tile tileLower = MC.Curr.World.GetTileAt(worldX, y - 1);
                                var isWater = ((tile != null) && tile.TileType == Blocks.Water) || ((tileLower != null) && tileLower.TileType == Blocks.Water);

                                if (!Animals.Any(a => CCPoint.Distance(a.Node.Position, Location.GetLoc(worldX, y - 1)) < GConst.AnimalMinimumSpawnDistance))
                                {
                                    GameEntity entity = null;
                                    if (isWater)
                                    {
                                        entity = SpawnEntity(typeof(Minecolony.Entities.GameEntities.Fish), worldX, y, false);
                                    }
                                    else
                                    {
                                        entity = SpawnEntity(typeof(Minecolony.Entities.GameEntities.Chicken), worldX, y);
                                    }

                                    if (entity != null)
                                    {
                                        animals.Add(entity);
                                        chunkAnimals.Add(entity);
                                    }
                                }
                            }
                        }
                    }
                    if (chunkAnimals.Count >= GConst.MaxAnimalsPerChunk || animals.Count >= this.MaxAnimalCount)
                    {
                        return;
                    }
                }
            }
        }
        private void SpawnShips(Chunk chunk)
        {
            var items = this.Ships.ToList();
            var chunkItems = chunk.Ships.ToList();
            for (int localX = 0; localX < GConst.ChunkWidth; localX++)
            {
                for (int y = 35; y < GConst.ChunkHeight; y++)
                {
                    var worldX = localX + chunk.X * GConst.ChunkWidth;
                    if (CCRandom.GetRandomInt(0, 100) < 8)
                    {
                        if (CanSpawn(worldX, y))
                        {
                            Tile tile = MC.Curr.World.GetTileAt(worldX, y);
                            if (tile == null || !tile.IsSolid)
                            {
                                var possible = true;
                                for (int yy = y - 1; yy >= System.Math.Max(y - 3, 0); yy--)
                                {
                                    Tile tileLower = MC.Curr.World.GetTileAt(worldX, yy);
                                    if (tileLower == null || (tileLower != null && tileLower.TileType != Blocks.Water))
                                    {
                                        possible = false;
                                        break;
                                    }
                                }

                                if (possible)
                                {
                                    var locY = GetHeightAt(worldX);

                                    GameEntity entity = SpawnEntity(typeof(Minecolony.Entities.GameEntities.Ship), worldX, locY, false);

                                    chunkItems.Add(entity);
                                    items.Add(entity);
                                }
                            }
                        }
                    }
                    if (chunkItems.Count >= GConst.MaxShipsPerChunk || items.Count >= this.MaxShipsCount)
                    {
                        return;
                    }
                }
            }
        }

        private GameEntity SpawnEntity(Type type, int x, int y, bool isLandCreature = true)
        {
            if (isLandCreature)
            {
                //shouldn't spawn in the water
                Tile tileLower = MC.Curr.World.GetTileAt(x, y);
                if (tileLower != null && tileLower.TileType == Blocks.Water)
                {
                    return null;
                }
                Tile tileUpper = MC.Curr.World.GetTileAt(x, y + 1);
                if (tileUpper != null && tileUpper.TileType == Blocks.Water)
                {
                    return null;
                }
            }
            var entity = (GameEntity)Activator.CreateInstance(System.Reflection.Assembly.GetExecutingAssembly().GetName().Name, type.ToString()).Unwrap();
            if (entity != null)
            {
                AddEntity(entity, x, y);
                return entity;
            }
            return null;
        }

        private void SpawnCitizens(Chunk chunk)
        {
            for (int localX = 0; localX < GConst.ChunkWidth; localX++)
            {
                for (int y = 35; y < GConst.ChunkHeight; y++)
                {
                    var worldX = localX + chunk.X * GConst.ChunkWidth;
                    if (CCRandom.GetRandomInt(0, 100) < 8)
                    {
                        if (CanSpawn(worldX, y))
                        {
                            Tile tileLower = MC.Curr.World.GetTileAt(worldX, y);
                            if (tileLower != null && tileLower.TileType == Blocks.Water)
                            {
                                continue;
                            }
                            Tile tileUpper = MC.Curr.World.GetTileAt(worldX, y + 1);
                            if (tileUpper != null && tileUpper.TileType == Blocks.Water)
                            {
                                continue;
                            }
                            if (tileUpper != null && tileUpper.IsSolid)
                            {
                                continue;
                            }
                            if (!Citizens.Any(a => CCPoint.Distance(a.Node.Position, Location.GetLoc(worldX, y)) < GConst.CitizenMinimumSpawnDistance))
                            {
                                var agent = new Citizen();

                                AddEntity(agent, worldX, y);
                            }
                        }
                    }
                    if (chunk.Citizens.Count >= GConst.MaxCitizensPerChunk || Citizens.Count >= this.MaxCitizenCount)
                    {
                        return;
                    }
                }
            }
        }

        public List<GameEntity> GetEntitiesAt(int x, int y, float distance)
        {
            var list = new List<GameEntity>();
            var worldX = (float)(x * GConst.TileWidth);
            var worldY = (float)(y * GConst.TileHeight);
            foreach (var chunk in ActiveChunks)
            {
                var list2 = GetEntitiesAt(worldX, worldY, distance, chunk).ToList();
                if (list2 != null)
                {
                    list.AddRange(list2);
                }
            }
            return list;
        }
        public List<GameEntity> GetLivingEntitiesAt(int x, int y, float distance)
        {
            var list = this.GetEntitiesAt(x, y, distance);
            for (int i = list.Count - 1; i >= 0; i--)
            {
                if (!(list[i] is LivingEntity))
                {
                    list.Remove(list[i]);
                }
            }
            return list;
        }

        private IEnumerable<GameEntity> GetEntitiesAt(float xx, float yy, float distance, Chunk chunk)
        {
            var gameEntities = new List<GameEntity>();
            foreach (var item in chunk.Entities)
            {
                if (CCPoint.Distance(new CCPoint(xx, yy), item.Node.Position) < distance)
                {
                    gameEntities.Add(item);
                }
            }
            return gameEntities;
        }
        public List<GameEntity> GetSurroundingEntitiesDiagonal(Location actionPoint)
        {
            List<GameEntity> list = new List<GameEntity>();
            var surroundingTilesDiagonal = GetSurroundingTilesDiagonal(actionPoint.X, actionPoint.Y, 1);
            var currentTile = GetTileAt(actionPoint.X, actionPoint.Y);
            surroundingTilesDiagonal.Add(currentTile);
            foreach (var item in surroundingTilesDiagonal)
            {
                if (item != null)
                {
                    var list2 = item.Entities.ToList();
                    if (list2 != null)
                    {
                        list.AddRange(list2);
                    }
                }
            }
            return list;
        }
        public bool CanSpawn(int x, int y)
        {
            if (CCPoint.Distance(Player.Node.Position, new CCPoint(x * GConst.TileWidth, y * GConst.TileHeight)) > 320)
            {
                var chunk = GetChunkAt(x);
                if (chunk != null)
                {
                    return chunk.CanStandIn(x, y);
                }
            }
            return false;
        }

        #endregion

        #region Dispose

        public void Dispose()
        {
            Node.Dispose();
            for (int i = chunks.Values.Count - 1; i >= 0; i--)
            {
                chunks.ElementAt(i).Value.Dispose();
            }
        }

        #endregion

        #region Enums

        public class ActionResult
        {
            public bool StopAction;
            public bool Success { get; set; }
            public bool ItemReplaced { get; set; }
            public Tile AffectedTile { get; set; }
            public bool ItemPlaced { get; internal set; }

            public ActionResult()
            {
                Success = false;
                ItemReplaced = false;
                ItemPlaced = false;
            }
        }
        #endregion
    }
}
