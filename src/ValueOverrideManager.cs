/*
 * Layers prioritized expression overrides onto catalog values and publishes the result as
 * evaluator variables while the owning game is current. The manager keeps one `ValueOverrideSet`
 * per key. Each set reads the original expression from the catalog's raw values by walking the
 * dotted key, then wraps it with each override's format string in priority order.
 * `BecomeCurrentGame` pushes every set into `EvaluatorVariables`; `ResignCurrentGame` restores
 * each variable's earlier value or removes it. When a key's last override is removed, its set is
 * dropped.
 */
using UnityEngine;
using UnityEngine.Analytics;
using System;
using System.Collections.Generic;
using System.Linq;
using Rebar;
using Rebar.Util;

public class ValueOverrideManager
{
    private class ValueOverrideSet
    {
        public readonly string Key;

        private string originalExpressionString;
        private VariableValue originalValue;

        private string expression;
        private List<ValueOverride> overrides = new List<ValueOverride>();
        private bool addedToContext;

        public ValueOverrideSet(string key)
        {
            Key = key;
            Dictionary<string, object> values = Catalog.Instance.RawValues;
            string partialKey;

            // Walks the dotted key: for "a.b.c" it descends into "a" and then "b", leaving
            // `partialKey` as "c" to look up in the final dictionary, with "0" used when that
            // entry is absent.
            int index = -1;
            int dotIndex;
            for (;;)
            {
                dotIndex = key.IndexOf('.', index + 1);
                if (dotIndex < 0)
                {
                    partialKey = key.Substring(index + 1);
                    break;
                }
                partialKey = key.Substring(index + 1, dotIndex - index - 1);
                values = values.Get(partialKey);
                if (values == null)
                {
                    break;
                }
                index = dotIndex;
            }

            originalExpressionString = values.Get(partialKey, "0");
        }

        public void AddOverride(ValueOverride value)
        {
            if (overrides.Any((v) => v.Priority == value.Priority))
            {
                Debug.LogWarning("Value with duplicate priority added. Evaluation order is undefined.");
                Debug.LogWarning("New value: " + value.Key + "=" + value.Expression);
                foreach (var existing in overrides.Where(v => v.Priority == value.Priority))
                {
                    Debug.LogWarning("Existing value: " + existing.Key + "=" + existing.Expression);
                }
            }

            overrides.Add(value);
            // Sorts by ascending priority, so lower priorities wrap the original first and end up
            // innermost; the order among equal priorities is not fixed.
            overrides.Sort(((ValueOverride v1, ValueOverride v2) => v1.Priority >= v2.Priority ? (v1.Priority ==  v2.Priority ? 0 : 1) : -1));
            RebuildExpression();
        }

        public void RemoveOverride(ValueOverride value)
        {
            if (!overrides.Remove(value))
            {
                Debug.LogError("Removing value not added. This likely means that the value was recreated and will not be removed.");
                Debug.LogWarning("Attempted to remove: " + value.Key + "=" + value.Expression);
                foreach (var existing in overrides)
                {
                    Debug.LogWarning("Existing override: " + existing.Key + "=" + existing.Expression);
                }
            }
            else
            {
                RebuildExpression();
            }
        }

        public bool HasOverrides { get { return overrides.Count > 0; } }

        private void RebuildExpression()
        {
            expression = "(" + originalExpressionString + ")";
            foreach (var value in overrides)
            {
                // Each override's expression is a format string whose {0} receives everything
                // built so far. For example, original "5" with "{0}*2" at priority 1 and "{0}+1"
                // at priority 2 gives "(((5)*2)+1)".
                expression = "(" + string.Format(value.Expression, expression) + ")";
            }

            if (addedToContext)
            {
                // While the set is out of context, the rebuilt expression is only stored until
                // `AddToContext` publishes it.
                EvaluatorVariables.Instance.SetVariable(Key, expression);
            }
        }

        public void AddToContext()
        {
            if (!addedToContext)
            {
                // The prior value is captured once, on entering context, so that
                // `RemoveFromContext` can restore it.
                originalValue = EvaluatorVariables.Instance.GetVariable(Key);

                // For a new set, the manager enters context before the first override arrives, so
                // the expression is built here from the original value alone.
                if (expression == null)
                {
                    RebuildExpression(); // May have been delayed to when it was first added to the game
                }
                EvaluatorVariables.Instance.SetVariable(Key, expression);
                addedToContext = true;
            }
        }

        public void RemoveFromContext()
        {
            if (addedToContext)
            {
                if (originalValue != null)
                {
                    EvaluatorVariables.Instance.SetVariable(Key, originalValue);
                }
                else
                {
                    EvaluatorVariables.Instance.RemoveVariable(Key);
                }
                addedToContext = false;
            }
        }
    }

    /// <summary>
    /// Tells whether sets belong in the evaluator context right now; new sets join immediately only
    /// while this is true.
    /// </summary>
    private bool currentGame;
    Dictionary<string, ValueOverrideSet> existingOverrides = new Dictionary<string, ValueOverrideSet>();

    public ValueOverrideManager(SaveGame saveGame)
    {
    }

    public void BecomeCurrentGame()
    {
        currentGame = true;

        foreach (var varOverride in existingOverrides.Values)
        {
            varOverride.AddToContext();
        }
    }

    public void ResignCurrentGame()
    {
        currentGame = false;

        foreach (var varOverride in existingOverrides.Values)
        {
            varOverride.RemoveFromContext();
        }
    }

    public void AddOverride(ValueOverride value)
    {
        var varOverride = existingOverrides.Get(value.Key);
        if (varOverride == null)
        {
            varOverride = new ValueOverrideSet(value.Key);
            existingOverrides[value.Key] = varOverride;
            if (currentGame)
            {
                varOverride.AddToContext();
            }
        }

        varOverride.AddOverride(value);
    }

    public void RemoveOverride(ValueOverride value)
    {
        var varOverride = existingOverrides.Get(value.Key);
        if (varOverride != null)
        {
            varOverride.RemoveOverride(value);
            // Once empty, the set leaves the evaluator and is discarded, so a later override for
            // the same key re-reads the catalog value.
            if (!varOverride.HasOverrides)
            {
                if (currentGame)
                {
                    varOverride.RemoveFromContext();
                }
                existingOverrides.Remove(value.Key);
            }
        }
    }
}
