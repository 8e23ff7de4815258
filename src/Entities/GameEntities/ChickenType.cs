/*
 * Chicken colour variants with fixed values 0 and 1.
 */
namespace Minecolony.Entities.GameEntities
{
    public enum ChickenType
    {
        White = 0,

        Black = 1
    }
}
