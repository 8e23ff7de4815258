namespace Minecolony.Entities
{
    /// <summary>
    /// Nine positions numbered 1–9 like a numeric keypad, bottom row first.
    /// </summary>
    public enum Direction
    {
        BottomLeft = 1,
        Bottom = 2,
        BottomRight = 3,
        Left = 4,
        Center = 5,
        Right = 6,
        TopLeft = 7,
        Top = 8,
        TopRight = 9,
    }
}
