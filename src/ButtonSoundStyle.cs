/// <summary>
/// Which click sound a ButtonSound plays.
/// </summary>
public enum ButtonSoundStyle
{
    Normal,
    Back,
}
