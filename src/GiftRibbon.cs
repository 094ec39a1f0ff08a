/*
 * Counts down to the next gift time stored in the save game and drives the free gift tutorial: a
 * refresh after that time steps it to the available stage, and a click opens the gift overlay.
 */
using System;
using Rebar.Util;

public class GiftRibbon : CountdownRibbon 
{
    protected override DateTime CountdownTarget 
    { 
        get 
        { 
            return Controller.SaveGame.Gifts.NextGiftTime;
        } 
    }

    protected override void Refresh()
    {
        base.Refresh();
        // A gift ready to open starts the free gift tutorial.
        if (GameTime.Now > CountdownTarget)
        {
            Controller.SaveGame.Tutorials.Step(TutorialStep.FreeGiftAvailable);
        }
    }

    public void ClickButton()
    {
        Controller.OpenOverlay("Gift");
        // Steps the tutorial after the overlay is opened.
        Controller.SaveGame.Tutorials.Step(TutorialStep.FreeGiftOpened);
    }
}
