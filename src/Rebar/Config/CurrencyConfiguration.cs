using System;
using Rebar.Util;

namespace Rebar.Config
{
	/// <summary>
	/// How one currency is named in configuration files and reported to quests and offer walls.
	/// </summary>
	public class CurrencyConfiguration
	{
		public readonly CurrencyType Type;
		/// <summary>
		/// The key of the currency in award contents, e.g. "prm".
		/// </summary>
		public readonly string Code;
		/// <summary>
		/// The mark that opens a price in this currency, e.g. "¢250".
		/// </summary>
		public readonly string Symbol;

		/// <summary>
		/// Quest event per Currency.CurrencySourceType, indexed by the source's value; null for none.
		/// </summary>
		public string[] SourceEvents;
		public string SpentEvent;
		/// <summary>
		/// True for the currency that Tapjoy's offer wall pays.
		/// </summary>
		public bool Tapjoy;

		public CurrencyConfiguration(CurrencyType type, string code, string symbol)
		{
			Type = type;
			Code = code;
			Symbol = symbol;
		}

		/// <summary>
		/// Reads a price such as "¢250" or "¢(100*2)": a currency's symbol followed by an expression.
		/// Returns false when the text names no currency or the expression does not parse.
		/// shouldPreloadPrice is true when the price is a constant, so it can be evaluated once.
		/// </summary>
		public static bool ParseCurrency(string price, out CurrencyType type, out EvaluatorFunc priceFunction, out bool shouldPreloadPrice)
		{
			type = default(CurrencyType);
			priceFunction = null;
			shouldPreloadPrice = false;
			if (String.IsNullOrEmpty(price))
			{
				return false;
			}

			price = price.Trim();
			foreach (CurrencyType candidate in Enum.GetValues(typeof(CurrencyType)))
			{
				var configuration = candidate.GetConfiguration();
				if (price.StartsWith(configuration.Symbol, StringComparison.Ordinal))
				{
					EvaluatorExpression expression = ExpressionParser.ParseInfixToExpression(price.Substring(configuration.Symbol.Length));
					if (expression == null)
					{
						return false;
					}
					type = candidate;
					priceFunction = context => expression.GetValue(context);
					shouldPreloadPrice = expression.IsConstant;
					return true;
				}
			}
			return false;
		}
	}
}
