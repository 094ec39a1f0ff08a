using System.Globalization;
using Rebar.Config;

/// <summary>
/// The game's currencies. Premium is the coin the player earns and buys, "Cat Cash".
/// </summary>
public enum CurrencyType
{
	Premium,
}

public static class CurrencyTypeExtensions
{
	static readonly CurrencyConfiguration PremiumConfiguration = new CurrencyConfiguration(CurrencyType.Premium, "prm", "¢")
	{
		Tapjoy = true,
	};

	public static CurrencyConfiguration GetConfiguration(this CurrencyType type)
	{
		return PremiumConfiguration;
	}

	/// <summary>
	/// The amount as shown to the player, e.g. 250 gives "250", or "¢250" with the symbol.
	/// </summary>
	public static string ToString(this CurrencyType type, int amount, bool withSymbol)
	{
		string text = amount.ToString(CultureInfo.InvariantCulture);
		return withSymbol ? type.GetConfiguration().Symbol + text : text;
	}
}
