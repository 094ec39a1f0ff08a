/// <summary>
/// Implemented by components spawned at game start that need the scene's controller; it is
/// handed to them right after they are instantiated.
/// </summary>
public interface IAcceptsGameSceneController
{
    void SetGameSceneController(GameSceneController controller);
}
