namespace Minecolony.Entities.UI
{
    /// <summary>
    /// Input scheme: the on-screen DPad (0) or Standard (1).
    /// </summary>
    public enum ControllerType
    {
        DPad = 0,
        Standard = 1,
    }
}
