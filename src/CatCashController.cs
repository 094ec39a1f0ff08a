using UnityEngine;
using System.Collections.Generic;
using Rebar.Util;

public class CatCashController : OneTimeCollectibleController 
{
    private static CatCashController instance;

    /// <summary>
    /// This instancce of random starts from the saved state.
    /// </summary>
    private System.Random baseRandom;

    /// <summary>
    /// This instance of random starts from the baseRandom.
    /// </summary>
    private System.Random random;

    /// <summary>
    /// We interleave different sequences of random numbers
    /// to preserve the CatCash of a chunk when the world
    /// of CatCash changes.
    /// </summary>
    private List<int> chunkRandomSeeds = new List<int>();


    public static CatCashController Instance
    {
        get
        {
            if (instance == null)
            { 
                instance = new CatCashController();
            }
            return instance;
        }
    }

    #region Overrides
    public override void Reset(LocationData locationData)
    {
        base.Reset(locationData);
        collected = locationData.CoinsCollected;

        // Seeding with PersistenceSeed gives the same chunk seeds for the same location on every
        // run.
        baseRandom = new System.Random(locationData.PersistenceSeed);
    }
    #endregion

    public override void StartChunk(int chunkIndex)
    {
        // Seeds are drawn from baseRandom in chunk order. Starting chunk 2 first draws the seeds
        // for chunks 0, 1 and 2, so each chunk's layout does not depend on visit order.
        if (chunkIndex >= chunkCounts.Count)
        {
            int previousCount = chunkCounts.Count;
            int toAdd = chunkIndex + 1 - previousCount;

            // Add 0s to pad
            chunkRandomSeeds.AddRange(new int[toAdd]);
            
            // Fill in the 0s with real numbers.
            for (int i = previousCount; i <= chunkIndex; ++i)
            {
                chunkRandomSeeds[i] = baseRandom.Next();
            }
        }

        // Hold new random chunk
        random = new System.Random(chunkRandomSeeds[chunkIndex]);

        // The base call runs after this chunk's random has been chosen.
        base.StartChunk(chunkIndex);
    }

    #region CatCash state queries

    // Answers the question of whether the coin with `index` in the
    // current chunk should be shown.
    public bool ShouldBeActive(int index)
    {
        EvaluatorVariables missingVars = null;

        // A coin is hidden only if the roll is at or above CoinPersistencePercent, it was
        // collected before, and ShowAll is zero. With the default 0.25, collected coins reappear
        // about one time in four.
        bool shouldHide =
            random.NextDouble() >=
            Catalog.Instance.GetValue("CoinPersistencePercent", null, 0.25);

        if (shouldHide &&
            BitSetUtil.IsBitSet(collected, index) &&
            !NumberUtil.IsNonZero(Rebar.Util.EvaluatorVariables.Instance.GetValue("Decorations.CatCash.ShowAll", ref missingVars)))
        {
            return false;
        }

        return true;
    }

    public bool ShouldBeSuperCoin(int index)
    {
        float density = (float)Catalog.Instance.GetValue("Gameplay.SuperCoinDensity", null, 0);
        // A coin is super when the floor of density × index steps up from the previous index. With
        // density 0.1 that gives indexes 10, 20 and so on, and with 0 it gives none.
        return (int)(density * index) != (int)(density * (index - 1));
    }
    #endregion
}
