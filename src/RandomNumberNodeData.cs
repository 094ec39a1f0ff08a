/*
 * Node that outputs one random int or float between Min and Max. UpdateValues draws RandomValue in
 * [0, 1) from the node's generator, and both outputs scale that same draw, so reading them does
 * not advance the sequence. ResetValues reseeds the generator, from Seed when OverrideSeed is on,
 * so seeded runs repeat, and takes the first draw.
 */
using System;
using UnityEngine;

[NodeWindow("Random Number")]
[Serializable]
public class RandomNumberNodeData : NodeData
{
    [NodeMemberToggle(HideOff = new string[] { "MinInt", "MaxInt", "RandomInt" }, HideOn = new string[] { "MinFloat", "MaxFloat", "RandomFloat" })]
    public bool Integer;
    [NodeMemberToggle(DisplayName = "Use Seed", HideOff = new string[] { "Seed" })]
    public bool OverrideSeed;
    [NodeInput]
    public int Seed;

    [NodeInput(DisplayName = "Min")]
    public int MinInt;
    [NodeInput(DisplayName = "Max")]
    public int MaxInt;
    [NodeInput(DisplayName = "Min")]
    public float MinFloat;
    [NodeInput(DisplayName = "Max")]
    public float MaxFloat;

    /// <summary>
    /// Last draw from random; the outputs are derived from it on every read.
    /// </summary>
    public double RandomValue;
    /// <summary>
    /// Seeded from the shared static Randomizer so each instance starts from a different seed.
    /// </summary>
    System.Random random = new System.Random(Randomizer.Next());

    public static System.Random Randomizer = new System.Random();

    [NodeOutput(DisplayName = "Random Int")]
    public int RandomInt
    {
        get
        {
            // Floors RandomValue times Max - Min + 1 and adds Min, so both ends are inclusive;
            // e.g. 0.999 with -100..100 gives floor(200.8) - 100 = 100.
            return (int)Mathf.Floor((float)(RandomValue * (MaxInt - MinInt + 1))) + MinInt;
        }
        set { }
    }

    [NodeOutput(DisplayName = "Random Float")]
    public float RandomFloat
    {
        get
        {
            // Linear map onto Min..Max; e.g. RandomValue 0.75 with -100..100 gives 50.
            return (float)(RandomValue * (MaxFloat - MinFloat) + MinFloat);
        }
        set { }
    }

    /// <summary>
    /// Advances the generator once, moving both outputs to a new value.
    /// </summary>
    public override void UpdateValues()
    {
        RandomValue = random.NextDouble();
    }

    public override void ResetValues(System.Random systemRandom)
    {
        // Seed mode restarts from Seed; otherwise a seed is taken from the given generator, or
        // from Randomizer when that is null. The first value is drawn at once.
        random = !OverrideSeed ? new System.Random((systemRandom ?? Randomizer).Next()) : new System.Random(Seed);
        UpdateValues();
    }

    /// <summary>
    /// Parameterless overload used by Test; passes null so the static Randomizer supplies the seed
    /// when unseeded.
    /// </summary>
    void ResetValues()
    {
        ResetValues(null);
    }

    /// <summary>
    /// Seeded runs of 100 draws must match and unseeded runs must differ; every value must stay
    /// within Min..Max. Pass is reported only if no check fails.
    /// </summary>
    public override void Test()
    {
        bool fail = false;
        int max = 100;
        int[] seed1Int = new int[max];
        int[] seed2Int = new int[max];
        float[] seed1Float = new float[max];
        float[] seed2Float = new float[max];


        // Integer seeding
        Integer = true;
        MaxInt = 100;
        MinInt = -100;
        OverrideSeed = true;
        Seed = 1;
        ResetValues();
        // Each value is read before UpdateValues, so the first entry is the draw ResetValues made.
        for (int i = 0; i < max; i++)
        {
            seed1Int[i] = RandomInt;
            UpdateValues();
        }
        ResetValues();
        for (int i = 0; i < max; i++)
        {
            seed2Int[i] = RandomInt;
            UpdateValues();
        }

        if (!TestArrayEquals(seed1Int, seed2Int))
        {
            IntegrationTest.Fail("Float Seeded consitancy");
            fail = true;
        }

        // Every stored int must lie in MinInt..MaxInt.
        for (int i = 0; i < max; i++)
        {
            if (seed1Int[i] < MinInt || seed1Int[i] > MaxInt)
            {
                IntegrationTest.Fail("Float Seeded outOfBounds");
                fail = true;
            }
        }


        // Integer randomness
        OverrideSeed = false;
        // Unseeded, two runs of 100 draws from differently seeded generators are expected to
        // differ.
        ResetValues();
        for (int i = 0; i < max; i++)
        {
            seed1Int[i] = RandomInt;
            UpdateValues();
        }
        ResetValues();
        for (int i = 0; i < max; i++)
        {
            seed2Int[i] = RandomInt;
            UpdateValues();
        }

        if (TestArrayEquals(seed1Int, seed2Int))
        {
            IntegrationTest.Fail("Float Random randomness");
            fail = true;
        }

        for (int i = 0; i < max; i++)
        {
            if (seed1Int[i] < MinInt || seed1Int[i] > MaxInt)
            {
                IntegrationTest.Fail("Float Random outOfBounds");
                fail = true;
            }
        }

        // Float seeding
        Integer = false;
        MaxFloat = 100;
        MinFloat = -100;
        OverrideSeed = true;
        Seed = 1;
        ResetValues();
        // The same checks are repeated for RandomFloat with -100..100.
        for (int i = 0; i < max; i++)
        {
            seed1Float[i] = RandomFloat;
            UpdateValues();
        }
        ResetValues();
        for (int i = 0; i < max; i++)
        {
            seed2Float[i] = RandomFloat;
            UpdateValues();
        }

        if (!TestArrayEquals(seed1Float, seed2Float))
        {
            IntegrationTest.Fail("Float Seeded consitancy");
            fail = true;
        }

        for (int i = 0; i < max; i++)
        {
            if (seed1Float[i] < MinFloat || seed1Float[i] > MaxFloat)
            {
                IntegrationTest.Fail("Float Seeded outOfBounds");
                fail = true;
            }
        }


        // Float randomness
        OverrideSeed = false;
        ResetValues();
        for (int i = 0; i < max; i++)
        {
            seed1Float[i] = RandomFloat;
            UpdateValues();
        }
        ResetValues();
        for (int i = 0; i < max; i++)
        {
            seed2Float[i] = RandomFloat;
            UpdateValues();
        }

        if (TestArrayEquals(seed1Float, seed2Float))
        {
            IntegrationTest.Fail("Float Random randomness");
            fail = true;
        }

        for (int i = 0; i < max; i++)
        {
            if (seed1Float[i] < MinFloat || seed1Float[i] > MaxFloat)
            {
                IntegrationTest.Fail("Float Random outOfBounds");
                fail = true;
            }
        }


        if (!fail)
        {
            IntegrationTest.Pass();
        }
    }
}
