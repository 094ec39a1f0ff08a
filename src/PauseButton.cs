/*
 * Pauses the game through the inherited game controller when its button is pressed.
 */
#region

#endregion

public class PauseButton : GameMenuController
{
    public void Pause()
    {
        GameController.Paused = true;
    }
}
