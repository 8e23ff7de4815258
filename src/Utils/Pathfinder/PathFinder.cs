using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Minecolony.Utils.Pathfinder
{
    /// <summary>
    /// A* search over SearchParameters.Map, indexed [column, row] with true meaning passable and
    /// rows counting upwards. Moves go to the 8 neighbours. A diagonal move is refused only when
    /// both cells beside it are impassable; one of them may be solid, because that is the block
    /// a walker jumps onto or walks off (LivingEntity.PerformPathfinding jumps when the next
    /// node is higher and the tile beside it is solid).
    /// </summary>
    public class PathFinder
    {
        // Step costs: 10 straight, 14 diagonal (about 10 * sqrt(2)).
        private const int StraightCost = 10;
        private const int DiagonalCost = 14;

        private static readonly int[] StepX = { 1, -1, 0, 0, 1, 1, -1, -1 };
        private static readonly int[] StepY = { 0, 0, 1, -1, 1, -1, 1, -1 };

        private readonly SearchParameters searchParameters;

        public PathFinder(SearchParameters searchParameters)
        {
            this.searchParameters = searchParameters;
        }

        /// <summary>
        /// The path from StartLocation to EndLocation in world tile coordinates (map column plus
        /// MapStartWorldX, row unchanged), without the start and with the end. Empty when there
        /// is no path, when start and end are the same cell, when either lies outside the map,
        /// or when the end is impassable. The start itself need not be passable.
        /// </summary>
        public List<Point> FindPath()
        {
            var path = new List<Point>();
            var map = searchParameters == null ? null : searchParameters.Map;
            if (map == null)
            {
                return path;
            }

            int width = map.GetLength(0);
            int height = map.GetLength(1);
            Point start = searchParameters.StartLocation;
            Point end = searchParameters.EndLocation;

            if (!IsInside(start, width, height) || !IsInside(end, width, height) ||
                !map[end.X, end.Y] || start == end)
            {
                return path;
            }

            var states = new NodeState[width, height];
            var costs = new int[width, height];
            var parents = new Point[width, height];
            var open = new PriorityQueue<Point, long>();

            costs[start.X, start.Y] = 0;
            states[start.X, start.Y] = NodeState.Open;
            open.Enqueue(start, Priority(0, start, end));

            Point current;
            while (open.TryDequeue(out current, out _))
            {
                // A cell can be queued more than once when a cheaper way to it turns up; the
                // first time it comes out it is final, later copies are skipped.
                if (states[current.X, current.Y] == NodeState.Closed)
                {
                    continue;
                }

                if (current == end)
                {
                    BuildPath(path, parents, start, end);
                    return path;
                }

                states[current.X, current.Y] = NodeState.Closed;

                for (int i = 0; i < StepX.Length; i++)
                {
                    int nx = current.X + StepX[i];
                    int ny = current.Y + StepY[i];
                    if (nx < 0 || ny < 0 || nx >= width || ny >= height || !map[nx, ny])
                    {
                        continue;
                    }

                    if (states[nx, ny] == NodeState.Closed)
                    {
                        continue;
                    }

                    bool diagonal = StepX[i] != 0 && StepY[i] != 0;
                    if (diagonal && !map[nx, current.Y] && !map[current.X, ny])
                    {
                        continue;
                    }

                    int cost = costs[current.X, current.Y] + (diagonal ? DiagonalCost : StraightCost);
                    if (states[nx, ny] == NodeState.Untested || cost < costs[nx, ny])
                    {
                        var next = new Point(nx, ny);
                        costs[nx, ny] = cost;
                        parents[nx, ny] = current;
                        states[nx, ny] = NodeState.Open;
                        open.Enqueue(next, Priority(cost, next, end));
                    }
                }
            }

            return path;
        }

        private static bool IsInside(Point location, int width, int height)
        {
            return location.X >= 0 && location.Y >= 0 && location.X < width && location.Y < height;
        }

        /// <summary>
        /// Orders by estimated total cost, then by the remaining estimate, so that among equal
        /// totals the node nearer the end is taken first.
        /// </summary>
        private static long Priority(int cost, Point location, Point end)
        {
            int h = Heuristic(location, end);
            return ((long)(cost + h) << 32) | (uint)h;
        }

        /// <summary>
        /// Octile distance, which never overestimates with these step costs.
        /// </summary>
        private static int Heuristic(Point location, Point end)
        {
            int dx = Math.Abs(location.X - end.X);
            int dy = Math.Abs(location.Y - end.Y);
            return StraightCost * Math.Max(dx, dy) + (DiagonalCost - StraightCost) * Math.Min(dx, dy);
        }

        private void BuildPath(List<Point> path, Point[,] parents, Point start, Point end)
        {
            int offsetX = searchParameters.MapStartWorldX;
            Point node = end;
            while (node != start)
            {
                path.Add(new Point(node.X + offsetX, node.Y));
                node = parents[node.X, node.Y];
            }

            path.Reverse();
        }
    }
}
