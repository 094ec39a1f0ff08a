/*
 * Node that outputs an int or float array of Size random values between Min and Max, with the
 * Integer toggle choosing which set of members is shown. Each output getter rebuilds its array
 * from a fresh System.Random seeded with ArraySeed, so repeated reads return the same values until
 * UpdateValues draws a new ArraySeed from the node's own generator. ResetValues reseeds that
 * generator, from Seed when OverrideSeed is on, making the sequence of arrays repeat; Test checks
 * both modes.
 */
using System;
using UnityEngine;

[NodeWindow("Random Array")]
[Serializable]
public class RandomArrayNodeData : NodeData
{
    [SerializeField]
    int size;
    [NodeMemberToggle(HideOff = new string[] { "MinInt", "MaxInt", "RandomIntArray" }, HideOn = new string[] { "MinFloat", "MaxFloat", "RandomFloatArray" })]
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
    /// Each instance is seeded from the shared static Randomizer, so nodes created together still
    /// get different generators.
    /// </summary>
    System.Random random = new System.Random(Randomizer.Next());
    /// <summary>
    /// Seed for both output arrays, so an int read and a float read under the same ArraySeed come
    /// from the same sequence of draws.
    /// </summary>
    int ArraySeed;

    public static System.Random Randomizer = new System.Random();

    [NodeInput]
    public int Size
    {
        get
        {
            return size;
        }
        set
        {
            // Negative sizes are clamped to 0, which gives empty output arrays.
            size = Mathf.Max(0, value);
        }
    }
    int[] randomIntArray;
    [NodeOutput(DisplayName = "Random Int Array")]
    public int[] RandomIntArray
    {
        get
        {
            // The array is reused while Size is unchanged and overwritten in place, so a caller
            // holding the previous result sees it change.
            if (randomIntArray == null || Size != randomIntArray.Length)
                randomIntArray = new int[Size];
            System.Random rand = new System.Random(ArraySeed);
            for (int i = 0; i < Size; i++)
            {
                // Scales [0, 1) to Max - Min + 1 buckets and floors, so both ends are inclusive;
                // e.g. Min -100, Max 100 and draw 0.5 give floor(100.5) - 100 = 0.
                randomIntArray[i] = (int)Mathf.Floor((float)(rand.NextDouble() * (MaxInt - MinInt + 1))) + MinInt;
            }

            return randomIntArray;
        }
        set { }
    }
    public float[] randomFloatArray;
    [NodeOutput(DisplayName = "Random Float Array")]
    public float[] RandomFloatArray
    {
        get
        {
            if (randomFloatArray == null || Size != randomFloatArray.Length)
                randomFloatArray = new float[Size];
            System.Random rand = new System.Random(ArraySeed);
            for (int i = 0; i < Size; i++)
            {
                // Linear map of the draw onto Min..Max; e.g. draw 0.25 with -100..100 gives -50.
                randomFloatArray[i] = (float)(rand.NextDouble() * (MaxFloat - MinFloat) + MinFloat);

            }

            return randomFloatArray;
        }
        set { }
    }

    public override void UpdateValues()
    {
        // Covers the full int range except Int32.MaxValue itself, since the upper bound of Next is
        // exclusive.
        ArraySeed = random.Next(Int32.MinValue, Int32.MaxValue);
    }

    public override void ResetValues(System.Random systemRandom)
    {
        // With OverrideSeed the generator restarts from Seed; otherwise it takes a seed from the
        // given generator, or from the static Randomizer when that is null. UpdateValues then sets
        // the first ArraySeed.
        random = !OverrideSeed ? new System.Random((systemRandom ?? Randomizer).Next()) : new System.Random(Seed);
        UpdateValues();
    }

    void ResetValues()
    {
        ResetValues(null);
    }

    public override void Test()
    {

        // The flag is set whenever a check fails; Pass is reported only if it stays false.
        bool pass = false;
        ResetValues();
        // Size -1 is clamped to 0, so both outputs must come back empty.
        Size = -1;
        int[] negativeIntArray = RandomIntArray;
        if (negativeIntArray.Length != 0)
        {
            IntegrationTest.Fail(string.Format("int[] negative {0}", ArraytoString(negativeIntArray)));
            pass = true;
        }
        float[] negativeFloatArray = RandomFloatArray;
        if (negativeFloatArray.Length != 0)
        {
            IntegrationTest.Fail(string.Format("float[] negative {0}", ArraytoString(negativeFloatArray)));
            pass = true;
        }
        Size = 5;
        // Int seeded
        Integer = true;
        MaxInt = 100;
        MinInt = -100;
        int[] seedArrayOne = new int[this.size];
        int[] seedArrayTwo = new int[this.size];
        int[] randomArray = new int[this.size];
        OverrideSeed = true;
        Seed = 1;
        ResetValues();
        // Same Seed twice: the arrays after each ResetValues must match, and the one after
        // UpdateValues must differ.
        Array.Copy(RandomIntArray, seedArrayOne, size);
        UpdateValues();
        Array.Copy(RandomIntArray, seedArrayTwo, size);
        ResetValues();
        Array.Copy(RandomIntArray, randomArray, size);
        if (TestArrayEquals(seedArrayOne, seedArrayTwo) || !TestArrayEquals(seedArrayOne, randomArray))
        {

            IntegrationTest.Fail(string.Format("int[] seeded {0} {1} {2}", ArraytoString(seedArrayOne), ArraytoString(seedArrayTwo), ArraytoString(randomArray)));
            pass = true;
        }

        //Int randomized
        OverrideSeed = false;
        // Unseeded: all three arrays must differ from one another.
        ResetValues();
        Array.Copy(RandomIntArray, seedArrayOne, size);
        UpdateValues();
        Array.Copy(RandomIntArray, seedArrayTwo, size);
        ResetValues();
        Array.Copy(RandomIntArray, randomArray, size);
        if (TestArrayEquals(seedArrayOne, seedArrayTwo) || TestArrayEquals(seedArrayOne, randomArray) || TestArrayEquals(seedArrayTwo, randomArray))
        {
            IntegrationTest.Fail(string.Format("int[] random {0} {1} {2}", ArraytoString(seedArrayOne), ArraytoString(seedArrayTwo), ArraytoString(randomArray)));
            pass = true;
        }

        // Float seeded
        Integer = false;
        MaxFloat = 100;
        MinFloat = -100;
        float[] seedArrayOneFloat = new float[this.size];
        float[] seedArrayTwoFloat = new float[this.size];
        float[] randomArrayFloat = new float[this.size];
        OverrideSeed = true;
        Seed = 1;
        ResetValues();
        Array.Copy(RandomFloatArray, seedArrayOneFloat, size);
        UpdateValues();
        Array.Copy(RandomFloatArray, seedArrayTwoFloat, size);
        ResetValues();
        Array.Copy(RandomFloatArray, randomArrayFloat, size);
        if (TestArrayEquals(seedArrayOneFloat, seedArrayTwoFloat) || !TestArrayEquals(seedArrayOneFloat, randomArrayFloat))
        {

            IntegrationTest.Fail(string.Format("float[] seeded {0} {1} {2}", ArraytoString(seedArrayOneFloat), ArraytoString(seedArrayTwoFloat), ArraytoString(randomArrayFloat)));
            pass = true;
        }


        // Float randomized
        OverrideSeed = false;
        ResetValues();
        Array.Copy(RandomFloatArray, seedArrayOneFloat, size);
        UpdateValues();
        Array.Copy(RandomFloatArray, seedArrayTwoFloat, size);
        ResetValues();
        Array.Copy(RandomFloatArray, randomArrayFloat, size);
        if (TestArrayEquals(seedArrayOneFloat, seedArrayTwoFloat) || TestArrayEquals(seedArrayOneFloat, randomArrayFloat) || TestArrayEquals(seedArrayTwoFloat, randomArrayFloat))
        {
            IntegrationTest.Fail(string.Format("float[] random {0} {1} {2}", ArraytoString(seedArrayOneFloat), ArraytoString(seedArrayTwoFloat), ArraytoString(randomArrayFloat)));
            pass = true;
        }

        if (!pass)
        {
            IntegrationTest.Pass();
        }
    }
}
