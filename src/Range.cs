using UnityEngine;

[System.Serializable]
public class Range
{
    public float Min;
    public float Max;
    public bool Ranged;

    /// <summary>
    /// Without a supplied generator, each Range creates its own System.Random.
    /// </summary>
    private System.Random RandomModule = new System.Random(NextSeed());

    private static readonly System.Random SeedSource = new System.Random();

    private static int NextSeed()
    {
        lock (SeedSource)
        {
            return SeedSource.Next();
        }
    }

    /// <summary>
    /// Initializes an empty <see cref="Range"/>
    /// </summary>
    /// <param name="random">Random.</param>
    public Range(System.Random random = null)
    {
        if (random != null)
            RandomModule = random;

        Min = 0.0f;
        Max = 0.0f;
        Ranged = false;
    }

    /// <summary>
    /// Initializes a <see cref="Range"/> using the given values as the Range's bounds
    /// </summary>
    /// <param name="min">Minimum value.</param>
    /// <param name="max">Max value.</param>
    /// <param name="random">Random.</param>
    public Range(float min, float max, System.Random random = null)
    {
        if (random != null)
            RandomModule = random;

        Min = min;
        Max = max;
        Ranged = true;
    }

    /// <summary>
    /// Initializes a <see cref="Range"/> that will only ever generate the given value
    /// </summary>
    /// <param name="value">Value.</param>
    /// <param name="random">Random.</param>
    public Range(float value, System.Random random = null)
    {
        if (random != null)
            RandomModule = random;

        Min = value;
        Max = value;
        Ranged = false;
    }

    public int GetInt(int min = int.MinValue, int max = int.MaxValue)
    {
        // Math.Round rounds halves to even: 3.5 becomes 4, but 2.5 becomes 2.
        return (int)System.Math.Round((float)GetFloat(min, max));
    }

   
    public float GetFloat(float min = float.MinValue, float max = float.MaxValue)
    {
        // NextDouble is in [0, 1), so the value is in [Min, Max) before clamping. Example: Min 2,
        // Max 6, draw 0.25 gives 3.
        float value = (float)RandomModule.NextDouble() * (Max - Min) + Min;

        // Clamps the random number within the acceptable range (min, max)
        return (float)System.Math.Min(max, System.Math.Max(min, value));
    }
    
    public static bool IsWithinAngle(Range range, int value)
    {
        return IsWithinAngle (range, (float)value);
    }
    
    public static bool IsWithinAngle(Range range, float value)
    {
        // Angles are normalised first, so a range of 350 to 10 wraps through 0.
        return IsWithin (ModulusAngle (range.Min), ModulusAngle (range.Max), ModulusAngle (value));
    }
    
    public static bool IsWithin(Range range, int value)
    {
        return IsWithin (range, (float)value);
    }
    
    public static bool IsWithin(Range range, float value)
    {
        return IsWithin (range.Min, range.Max, value);
    }

	/// <summary>
	/// Determines whether the specified value is within min and max position, even if max is before min.
	/// </summary>
	/// <returns><c>true</c> if the specified value is within the range; otherwise, <c>false</c>.</returns>
	/// <param name="min">Minimum value.</param>
	/// <param name="max">Max value.</param>
	/// <param name="value">Value to verify is within the range.</param>
    public static bool IsWithin(float min, float max, float value)
    {
        // Both bounds are inclusive. With max below min the range wraps: min 350, max 10 accepts
        // 355 and 5 but not 180.
        if (max >= min)
        {
			return value >= min && value <= max;
        }
        else
        {
			return value >= min || value <= max;
        }
    }

    private static float ModulusAngle(float angle)
    {
        // Brings the angle into [0, 360]. Example: -30 becomes 330 and 730 becomes 10. Both 0 and
        // 360 stay as they are.
        while (angle < 0)
            angle += 360.0f;

        while (angle > 360)
            angle -= 360.0f;

        return angle;
    }
}
