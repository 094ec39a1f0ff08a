using UnityEngine.UI;

/// <summary>
/// Only forwards to the base back navigation.
/// </summary>
public class LevelSelectMenuController : SceneOverlay
{
    public Button BackButton;

    public override void NavigateBack()
    {
        base.NavigateBack();
    }
}
