using Rebar.Util;

namespace Rebar.Saving {
	/// <summary>
	/// A null context reads the instance without a null check, unlike the non-null path, which
	/// passes null as the fallback when no instance exists.
	/// </summary>
	public static class SaveGameExtensions {

		/// <summary>
		/// Get the save game represented by the specified context or the default game
		/// </summary>
		public static ISaveGameBase GetSaveGame(this EvaluatorVariables context) {
			// Default to active game
			if(context == null)
				return AbstractSaveManager.AbstractInstance.CurrentSaveGameBase;

			// Specified context will override default
			return context.GetContextValue("SaveGame", AbstractSaveManager.AbstractInstance == null ? null : AbstractSaveManager.AbstractInstance.CurrentSaveGameBase);
		}
	}
}
