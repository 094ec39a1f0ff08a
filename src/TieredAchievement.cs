/*
 * Builds an achievement's tiers from parallel lists in its catalog dictionary, one
 * AchievementCompletionInfo per entry of amounts. The per-tier lists for variables, game-services
 * variables and descriptions are optional and fall back to achievement-wide values. Mismatched
 * list lengths throw ArgumentException before any tier is built.
 */
using Rebar.Config;
using Rebar.Util;
using System;
using System.Collections.Generic;

public class TieredAchievement : Item
{
    public string Variable;
    public string GameServicesVariable;

    public AchievementCompletionInfo[] Tiers;

    public bool Repeats;
    public bool Restarts;

    public TieredAchievement(Dictionary<string, object> dict, int sortOrder)
        : base(dict, sortOrder)
    {
        Variable = dict.Get("variable", string.Empty);
        // The game-services variable defaults to the local variable when gsVariable is absent.
        GameServicesVariable = dict.Get("gsVariable", Variable);
        Repeats = dict.Get("repeats", true);
        Restarts = dict.Get("restarts", true);

        var amounts = dict.GetList("amounts");
        // Without gsAmounts, the game-services thresholds equal the local amounts.
        var gsAmounts = dict.GetList("gsAmounts") ?? amounts;
        var ids = dict.GetList("ids");
        var rewards = dict.GetList("rewards");
        var indices = dict.GetList("indices");
        var variables = dict.GetList("variables");
        var gsVariables = dict.GetList("gsVariables");
        var descriptions = dict.GetList("descriptions");

        if (amounts == null ||
            ids == null ||
            rewards == null ||
            amounts.Count != ids.Count ||
            amounts.Count != rewards.Count ||
            amounts.Count != gsAmounts.Count ||
            variables != null && amounts.Count != variables.Count ||
            gsVariables != null && amounts.Count != gsVariables.Count ||
            descriptions != null && amounts.Count != descriptions.Count)
        {
            throw new ArgumentException("Invalid achievement data");
        }

        Tiers = new AchievementCompletionInfo[amounts.Count];
        for (int i = 0; i < Tiers.Length; i++)
        {
            var id = ids[i].ToString();
            // Amounts and indices go through Convert.ToInt32 with the invariant culture, so
            // numbers stored as strings or as other numeric types both become ints.
            var amount = Convert.ToInt32(amounts[i], System.Globalization.CultureInfo.InvariantCulture);
            var gsAmount = Convert.ToInt32(gsAmounts[i], System.Globalization.CultureInfo.InvariantCulture);
            var award = (Dictionary<string, object>)rewards[i];
            var index = Convert.ToInt32(indices[i], System.Globalization.CultureInfo.InvariantCulture);
            var variable = variables != null ? variables[i].ToStringInvariant() : Variable;
            // Fallback order: this tier's gsVariables entry, else this tier's variable when
            // per-tier variables exist, else GameServicesVariable.
            var gsVariable = gsVariables != null ? gsVariables[i].ToStringInvariant() : (variables == null ? GameServicesVariable : variable);
            var description = descriptions != null ? descriptions[i].ToStringInvariant() : this.Description;

            // Only the final tier can repeat: with three tiers, Repeats holds for i = 2 alone and
            // only if the achievement's Repeats is set, while Restarts is copied to every tier.
            Tiers[i] = new AchievementCompletionInfo()
            {
                AchievementID = id,
                Amount = amount,
                GameServicesAmount = gsAmount,
                Award = award,
                UniqueIndex = index,
                Variable = variable,
                GameServiceVariable = gsVariable,
                Repeats = Repeats && i + 1 == Tiers.Length,
                Restarts = Restarts,
                Description = description,
            };
        }
    }

    /// <summary>
    /// One tier's threshold, reward dictionary and variables, as filled in by the TieredAchievement
    /// constructor.
    /// </summary>
    public class AchievementCompletionInfo
    {
        public string AchievementID;
        public string Variable;
        public string GameServiceVariable;
        public int Amount;
        public int GameServicesAmount;
        public Dictionary<string, object> Award;
        public int UniqueIndex;
        public bool Repeats;
        public bool Restarts;
        public string Description;
    }
}
