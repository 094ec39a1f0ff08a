/// <summary>
/// A ribbon whose button opens the Gumball overlay.
/// </summary>
public class UnlockRibbon : Ribbon 
{
    public void ClickButton()
    {
        Controller.OpenOverlay("Gumball");
    }
}
