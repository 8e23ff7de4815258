/*
 * Tile kinds, one per block. Members from Air down are aliases for earlier members.
 */
namespace Minecolony.Entities
{
    public enum Blocks
    {
        Void,
        Dirt,
        Grass,
        Stone,
        Trunk,
        Leafes,
        Darkstone,
        Gold,
        Plank,
        Coal,
        Iron,
        Hedge,
        CobbleStone,
        Background,
        TreeSapling,
        Water,
        Sand,
        Lava,
        /// <summary>
        /// An alias has the same integer value as its target, so code cannot tell Air from Void.
        /// </summary>
        Air = Void,
        Cave = Background,
        DecorativeTree = TreeSapling,
        Silver = Iron,
        Bedrock = Darkstone,
        Wood = Trunk,
        Leaf = Leafes,
        Diamond = Stone,
    }
}
