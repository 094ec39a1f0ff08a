/// <summary>
/// What the music follows. The first member means no music, so the first change to Menu starts it.
/// </summary>
public enum MusicSituation
{
    None,
    Menu,
    SubMenu,
    GamePlay,
    GameOver,
}
