using System.Collections.Generic;
using UnityEngine;
using Rebar.Saving;
using Rebar.Util;

namespace Rebar.Config
{
	/// <summary>
	/// A game configuration read from one dictionary. Root keys: "inventory", "store",
	/// "inAppPurchases", "expirables" and "universalCodes" (lists of items), and "values" (nested
	/// dictionaries of expressions, read by dotted key: "AdRibbon.Timeout" is values.AdRibbon.Timeout).
	/// </summary>
	public class ConfigurationFile
	{
		static ConfigurationFile instance;

		/// <summary>
		/// The configuration the game runs on. Its inventory's defaults become what a new save starts
		/// with.
		/// </summary>
		public static ConfigurationFile Instance
		{
			get { return instance; }
			set
			{
				instance = value;
				if (value != null)
				{
					InventoryData.DefaultItems = value.Inventory.GetDefaultItems();
				}
			}
		}

		readonly Dictionary<string, EvaluatorExpression> parsedValues = new Dictionary<string, EvaluatorExpression>();

		public ConfigurationFile(Dictionary<string, object> root)
		{
			Load(root);
		}

		public InventoryItemDatabase Inventory { get; private set; }
		public StoreItemDatabase Store { get; private set; }
		public InAppPurchaseDatabase InAppPurchases { get; private set; }
		public ExpirableItemDatabase Expirables { get; private set; }
		public PromoCodeDatabase UniversalCodes { get; private set; }

		/// <summary>
		/// The "values" dictionary as written in the file.
		/// </summary>
		public Dictionary<string, object> RawValues { get; private set; }

		/// <summary>
		/// Products and expirables are read before the store, whose items refer to them.
		/// </summary>
		protected virtual void Load(Dictionary<string, object> root)
		{
			RawValues = root.Get("values", (Dictionary<string, object>)null) ?? new Dictionary<string, object>();
			InAppPurchases = new InAppPurchaseDatabase(root.Get<List<object>, string, object>("inAppPurchases", null));
			Expirables = new ExpirableItemDatabase(root.Get<List<object>, string, object>("expirables", null), this);
			Inventory = new InventoryItemDatabase(root.Get<List<object>, string, object>("inventory", null), this);
			Store = new StoreItemDatabase(root.Get<List<object>, string, object>("store", null), this);
			UniversalCodes = new PromoCodeDatabase(root.Get<List<object>, string, object>("universalCodes", null), this);
		}

		public virtual void Unload()
		{
			InAppPurchases.Unload();
			Expirables.Unload();
			Inventory.Unload();
			Store.Unload();
			UniversalCodes.Unload();
		}

		/// <summary>
		/// Evaluates the value's expression in the context. A variable of that name in the
		/// evaluator (a gear or boost override) comes first; a value the file lacks gives the default.
		/// </summary>
		public double GetValue(string key, EvaluatorVariables context, double defaultValue = 0)
		{
			if (EvaluatorVariables.Instance.HasVariable(key))
			{
				return EvaluatorVariables.Instance.GetValue(key, ref context);
			}
			EvaluatorExpression expression = GetExpression(key);
			return expression != null ? expression.GetValue(context) : defaultValue;
		}

		public int GetIntValue(string key, EvaluatorVariables context, int defaultValue = 0)
		{
			return (int)GetValue(key, context, defaultValue);
		}

		public bool GetBoolValue(string key, EvaluatorVariables context, bool defaultValue = false)
		{
			return NumberUtil.IsNonZero(GetValue(key, context, defaultValue ? 1 : 0));
		}

		/// <summary>
		/// The parsed expression of a value, kept after the first use; null when the file has no such
		/// value or its text does not parse.
		/// </summary>
		EvaluatorExpression GetExpression(string key)
		{
			lock (parsedValues)
			{
				EvaluatorExpression expression;
				if (!parsedValues.TryGetValue(key, out expression))
				{
					object raw = FindRawValue(key);
					if (raw != null)
					{
						expression = ExpressionParser.ParseInfixToExpression(raw.ToStringInvariant());
						if (expression == null)
						{
							Debug.LogError("Configuration value " + key + " does not parse: " + raw);
						}
					}
					parsedValues[key] = expression;
				}
				return expression;
			}
		}

		object FindRawValue(string key)
		{
			Dictionary<string, object> values = RawValues;
			string[] parts = key.Split('.');
			for (int i = 0; i < parts.Length - 1 && values != null; i++)
			{
				values = values.Get(parts[i], (Dictionary<string, object>)null);
			}
			return values != null ? values.Get(parts[parts.Length - 1], (object)null) : null;
		}
	}
}
