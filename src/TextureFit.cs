/// <summary>
/// How a ground or snow texture is laid on its strip (see ChunkData.CreateCoordinates).
/// </summary>
public enum TextureFit
{
	Stretch,
	StretchY,
	FollowY,
	Follow
}
