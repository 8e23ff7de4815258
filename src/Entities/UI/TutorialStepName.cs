namespace Minecolony.Entities.UI
{
    /// <summary>
    /// Tutorial steps. Implicit values follow declaration order, from Start 0 to Attach 14.
    /// </summary>
    public enum TutorialStepName
    {
        Start,
        Moving,
        Jumping,
        Chopping,
        Digging,
        Crafting,
        Sticks,
        PickAxe,
        End,
        Build,
        Finish,
        Zooming,
        Inventory,
        BuildInBackground,
        Attach
    }
}
