using System;

public class GiftRibbon : CountdownRibbon 
{
    protected override DateTime CountdownTarget 
    { 
        get 
        { 
            return Controller.SaveGame.Gifts.NextGiftTime;
        } 
    }

    public void ClickButton()
    {
        Controller.OpenOverlay("Gift");
        // Each time the gift overlay is opened, the free gift tutorial also advances.
        Controller.SaveGame.Tutorials.Step(TutorialStep.FreeGiftOpened);
    }
}
