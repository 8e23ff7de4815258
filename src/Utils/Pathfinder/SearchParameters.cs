using Microsoft.Xna.Framework;

namespace Minecolony.Utils.Pathfinder
{
    /// <summary>
    /// Search parameters
    /// </summary>
    public class SearchParameters
    {
        public Point StartLocation { get; set; }

        public Point EndLocation { get; set; }

        public bool[,] Map { get; set; }

        /// <summary>
        /// Map column 0 sits at this world X, so adding a column index gives that column's world X,
        /// e.g. 40 + 3 = 43.
        /// </summary>
        public int MapStartWorldX;

        /// <summary>
        /// Creates the search parameters
        /// </summary>
        /// <param name="startLocation">The start Location</param>
        /// <param name="endLocation">The end Location</param>
        /// <param name="map">The map.</param>
        /// <param name="mapStartWorldX">The world X at which the map starts.</param>
        public SearchParameters(Point startLocation, Point endLocation, bool[,] map, int mapStartWorldX)
        {
            StartLocation = startLocation;
            EndLocation = endLocation;
            MapStartWorldX = mapStartWorldX;
            Map = map;
        }
    }
}
