/// <summary>
/// Picking a level here pushes a completed-challenge data screen for that location, using the save
/// game captured when this screen was built.
/// </summary>
public class DesignConsoleBrowseCompletedChallengeLevelSelectDataScreen : DesignConsoleLevelSelectScreen {
	public DesignConsoleBrowseCompletedChallengeLevelSelectDataScreen (SaveGame saveGame) :
		base ("Browse Active Challenges - Select Level", (location, parameters) => {
			parameters.Displayer.PushScreen(new DesignConsoleBrowseCompletedChallengeDataScreen (saveGame, location));
		}) {}
}
