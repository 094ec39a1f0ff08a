/// <summary>
/// Highlights the sled store entry when the base rule does, or when the sled shop upgrades tutorial
/// can start.
/// </summary>
public class SledStoreItemPulseController : NewStoreItemPulseController
{
    protected override bool CheckShouldBeHighlighted()
    {
        return base.CheckShouldBeHighlighted() || Controller.SaveGame.Tutorials.CanStartTutorial(Tutorial.SledShopUpgrades);
    }
}
