namespace Minecolony.Utils.Pathfinder
{
    /// <summary>
    /// Pathfinder node status: not yet reached, in the open set, or in the closed set.
    /// </summary>
    public enum NodeState
    {
        Untested,
        Open,
        Closed
    }
}
