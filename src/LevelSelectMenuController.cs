/*
 * Runs a level select overlay that advances the tutorial to its levels-displayed step each time
 * the overlay appears.
 */
using UnityEngine.UI;

public class LevelSelectMenuController : SceneOverlay
{
    public Button BackButton;

    protected override void DidAppear()
    {
        SaveGame.Tutorials.Step(TutorialStep.NextLevelLevelsDisplayed);
    }

    public override void NavigateBack()
    {
        base.NavigateBack();
    }
}
