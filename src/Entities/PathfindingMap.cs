using CocosSharp;
using System;

namespace Minecolony.Entities
{
    /// <summary>
    /// Walkability grid for one world chunk, stamped with the time it was built.
    /// </summary>
    public class PathfindingMap
    {
        public int ChunkX;
        public bool[,] Map;
        public int MapStartWorldX;
        public DateTime GeneratedTime;
    }
}
