/*
 * Resumes the game through the inherited game controller when its button is pressed.
 */
#region

#endregion

public class ResumeButton : GameMenuController
{
    public void Resume()
    {
        GameController.Paused = false;
    }
}
