namespace Minecolony
{
    /// <summary>
    /// Build-time settings shared by the game: world generation depths, lighting, physics, spawn
    /// limits, asset paths, save files and camera zoom. Each const is fixed into the code that
    /// reads it. Branches on a const bool such as ShowAds or TrailerMode are therefore settled when
    /// the game is built.
    /// </summary>
    public static class GConst
    {
        public const bool ShowAds = true;
        public const bool TrailerMode = false;

        public const string BackgroundImage = "background";

        // world

        /// <summary>
        /// The size of each tile 
        /// </summary>
        public const int TileWidth = 32;

        /// <summary>
        /// The size of each tile 
        /// </summary>
        public const int TileHeight = 32;

        public const int ChunkWidth = 32;

        public const int ChunkHeight = 64;

        /// <summary>
        /// GroundLevel, IronLevel and CavesLevel all share the value 35.
        /// </summary>
        public const int GroundLevel = 35;

        public const int GoldLevel = 20;

        public const int IronLevel = 35;

        public const int MinTreeDistance = 5;

        public const int MaxTreeSize = 8;

        public const int MaxMountainHeight = 25;

        /// <summary>
        /// Light values are bytes (0–255), like EnemySpawnMaxLightValue below.
        /// </summary>
        public const byte MinSunLightValue = 40;

        public const int StarsNumber = 60;

        public const int UnLoadChunkRange = 2;

        public const int CavesLevel = 35;

        public const int MaxCloudsNumber = 5;

        public const float TreeGrowthRate = 10;

        public const int SaplingProbability = 2;

        public const int DungeonsLevel = 30;

        public const int DungeonProbability = 33;

        public const bool ApplyLights = true;

        // Water

        public const int SeaLevel = 45;

        public const int LavaLevel = 5;

        public const int MaxAlgaeHeight = 7;

        public const int MaxVinesHeight = 7;

        // player

        public const float MaxPlayerSpeed = 10f;

        /// <summary>
        /// Negative because falling is negative Y here, as with GravityAcceleration (−720). From
        /// rest at −720 per second each second, a fall reaches −600 in about 0.83 s. JumpVelocity
        /// 300 against that gravity rises 300² / (2 × 720) = 62.5, about two 32-pixel tiles, if
        /// nothing else acts on the jump.
        /// </summary>
        public const float MaxFallingSpeed = -600;

        /// <summary>
        /// Gravitational acceleration in pixels per second 
        /// </summary>
        public const float GravityAcceleration = -720;

        public const float WaterAcceleration = 200f;

        public const float WaterUpAcceleration = 200f;

        public const float LavaAcceleration = 100f;

        public const float WaterMaxVelocity = 100;

        public const float LavaMaxVelocity = 75f;

        public const float MaxHorizontalSpeed = 120;

        /// <summary>
        /// Upwards velocity of the player during a jump 
        /// </summary>
        public const float JumpVelocity = 300;

        /// <summary>
        /// Measured in the same units as TileWidth, action, attack and activate reach are 2.5, 2
        /// and 1 tiles.
        /// </summary>
        public const float ActionMaxRange = 80f;

        public const float AttackMaxRange = 64f;

        public const float ActivateMaxRange = 32f;

        public const float MinJumpDistance = 45f;

        public const float MinPlayerDesiredLocation = 16f;

        public const int InitialPlayerHP = 10;

        // enemy

        public const float CanHearEnemyRange = 12.5f * 32;

        public const float EnemysAttackRange = 45f;

        public const byte EnemySpawnMaxLightValue = 70;

        public const int EnemyMinimumSpawnDistance = 100;

        // entity

        public const float EntityActionRate = .25f;

        public const int MinTileDistanceSpawn = 10;

        public const float EnemysActiveRange = 600f;

        public const int MaxEnemiesPerChunk = 8;

        public const float MinEnemyDesiredLocation = 4f;

        // animal

        public const int AnimalMinimumSpawnDistance = 100;

        public const float AnimalActiveRange = 600f;

        public const int MaxAnimalsPerChunk = 3;

        public const int MaxShipsPerChunk = 1;

        public const int MaxShipsPerWorld = 1;

        // citizen

        public const int CitizenMinimumSpawnDistance = 100;

        /// <summary>
        /// Citizens stay active out to 2000, more than three times the 600 used for enemies and
        /// animals.
        /// </summary>
        public const float CitizenActiveRange = 2000f;

        public const int MaxCitizensPerChunk = 2;

        // paths

        public const string SoundsPath = "Sounds/";
        /// <summary>
        /// Each folder path ends in a slash, so a file name can be appended directly. Only
        /// AnimationsPath starts with Content/.
        /// </summary>
        public const string MusicPath = "Music/";
        public const string FontsPath = "Fonts/";
        public const string ImagesPath = "Images/";
        public const string AnimationsPath = "Content/Animations/";
        public const string DataPath = "Data/";

        public const int DiamondsLevel = 15;

        // Screen

        /// <summary>
        /// The maximum width of the game screen 
        /// </summary>
        public const int ScreenWidth = 600;

        /// <summary>
        /// The maximum height of the game screen 
        /// </summary>
        public const int ScreenHeight = 360;

        public const string SavegameFile = "world1.sav";

        public const string OptionsFile = "options.cfg";

        public const float SavegameFrequency = 30f;

        public const float ScrollingSpeedMin = 140;

        public const float ScrollingSpeedMax = 200;

        /// <summary>
        /// InitialZoom 412 sits midway between MinZoom 312 and MaxZoom 512, 100 from each.
        /// </summary>
        public const float InitialZoom = 412f;

        public const float MinZoom = 312f;

        public const float MaxZoom = 512f;
    }
}
