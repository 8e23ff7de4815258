/*
 * The three states a chest can have.
 */
namespace Minecolony.Entities.GameEntities
{
    public enum ChestStates
    {
        Closed,
        Opened,
        Locked
    }
}
