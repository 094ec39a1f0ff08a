/*
 * Applies one boost at a time as a set of value overrides on the save game and records when the
 * last boost started. StartBoost ends any active boost first, so its overrides are removed before
 * the new ones are added. EndBoost removes exactly the overrides of the active boost. Available
 * evaluates the catalog value "BoostAvailable" against the save game's variables.
 */
using System.Collections.Generic;
using Rebar.Saving;
using Rebar.Util;

public class BoostManager
{
    private SaveGame SaveGame;

    private Boost ActiveBoost;

    public BoostManager(SaveGame saveGame)
    {
        SaveGame = saveGame;
    }

    public void StartBoost(Boost boost)
    {
        if (ActiveBoost != null)
        {
            EndBoost();
        }

        ActiveBoost = boost;
        // A boost without values has null ValueOverrides and overrides nothing.
        foreach (ValueOverride valueOverride in boost.ValueOverrides ?? new List<ValueOverride>())
        {
            SaveGame.ValueOverrideManager.AddOverride(valueOverride);
        }

        // Keep track of the last boost so player is not constantly prompted to buy a boost
        SaveGame.GameData.ScheduleData.LastBoostGameCount = SaveGame.Stats.Data.GamesPlayedCount + 1;
        SaveGame.GameData.ScheduleData.LastBoostGameStartTime = GameTime.Now;
    }

    public void EndBoost()
    {
        if (ActiveBoost != null)
        {
            foreach (ValueOverride valueOverride in ActiveBoost.ValueOverrides ?? new List<ValueOverride>())
            {
                SaveGame.ValueOverrideManager.RemoveOverride(valueOverride);
            }
            // Clearing the field turns a second EndBoost call into a no-op.
            ActiveBoost = null;
        }
    }

    public bool Available
    {
        get
        {
            EvaluatorVariables variables = new EvaluatorVariables();
            SaveGame.AddToContext(variables);

            return Catalog.Instance.GetValue("BoostAvailable", variables).IsNonZero();
        }
    }
}
