/*
 * Names the two kinds of block action: digging one out, or placing one.
 */
namespace Minecolony.Entities
{
    public enum ActionTypes
    {
        Dig,
        Place,
    }
}
