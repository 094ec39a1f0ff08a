using Rebar.Util;

/// <summary>
/// The game's own GetSaveGame. Game code in the global namespace finds this one before the
/// imported Rebar.Saving.SaveGameExtensions.GetSaveGame, and gets the game's SaveGame from it.
/// </summary>
public static class EvaluatorVariablesExtensions
{
    public static SaveGame GetSaveGame(this EvaluatorVariables context)
    {
        return (SaveGame)Rebar.Saving.SaveGameExtensions.GetSaveGame(context);
    }
}
