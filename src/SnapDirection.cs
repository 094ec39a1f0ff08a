/// <summary>
/// Two axes a snap can follow: horizontal or vertical.
/// </summary>
public enum SnapDirection
{
    Horizontal,
    Vertical
}
