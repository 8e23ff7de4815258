namespace Minecolony.Entities
{
    /// <summary>
    /// Power-of-two values that combine bitwise. All is 1|2|4|8 = 15.
    /// </summary>
    public enum Directions
    {
        None = 0,
        Up = 1,
        Down = 2,
        Left = 4,
        Right = 8,
        All = 15,
    }
}
