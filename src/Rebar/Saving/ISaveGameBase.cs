using Rebar.Util;

namespace Rebar.Saving
{
	/// <summary>
	/// A save game as the framework sees it, whatever the game's own data types.
	/// </summary>
	public interface ISaveGameBase
	{
		GameDataBase GameDataBase { get; }
		MergedTransactionDataBase TransactionsBase { get; }
		PromoCodeRedeemer PromoCodesBase { get; }
		CurrencyManager Currency { get; }
		ExpirablesManager Expirables { get; }
		InventoryManager Inventory { get; }
		void AddToContext(EvaluatorVariables context);
	}
}
