namespace Minecolony.Entities
{
    /// <summary>
    /// Internal by default, since no access modifier is given; it declares no members.
    /// </summary>
    class CCSPriteframe
    {
    }
}
