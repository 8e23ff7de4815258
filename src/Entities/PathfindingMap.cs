using CocosSharp;
using System;

namespace Minecolony.Entities
{
    /// <summary>
    /// Walkability grid of one world chunk and its two neighbours, stamped with the time it was built.
    /// </summary>
    public class PathfindingMap
    {
        public int ChunkX;
        public bool[,] Map;
        public int MapStartWorldX;
        public DateTime GeneratedTime;
    }
}
