/*
 * Lumberjack task stages: get an axe, find a tree, chop.
 */
namespace Minecolony.Entities.GameEntities
{
    public enum LumberjackState
    {
        FindAxe,
        FindTree,
        ChopTree
    }
}
