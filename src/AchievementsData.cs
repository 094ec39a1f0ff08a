/*
 * Tracks unlock and claim counts per achievement index for indexes 0 to 63. The first unlock and
 * the first claim of an index are kept in the Unlocked and Claimed ulong fields. Later repetitions
 * go into RepeatAchievements, so each count is the first-time flag (0 or 1) plus the stored repeat
 * count. Achieve and Claim add one at a time, the Set*Count methods split a total back into flag
 * plus repeats, and CanClaim compares the two totals. Index checks reject anything outside 0 to 63
 * before the ulongs are read or written.
 */
using System.Collections.Generic;
using Rebar.Saving;
using Rebar.Util;
using UnityEngine;

[System.Serializable]
public class AchievementsData : ReflectionSerializable
{
    /// <summary>
    /// Holds the first-unlock flag of each index; Achieve sets it on the first call for an index
    /// and only touches the repeat entry on later calls.
    /// </summary>
    private ulong Unlocked;
    /// <summary>
    /// Same scheme for claims; the flag is set by the first successful Claim of an index.
    /// </summary>
    private ulong Claimed;

    /// <summary>
    /// Extra counts for one index: Achieved and Claimed hold repetitions after the first, and
    /// Offset is a separate value read and written only through GetOffset and SetOffset.
    /// </summary>
    private class RepeatAchievementData : ReflectionSerializable
    {
        public int Achieved;
        public int Claimed;
        public int Offset;
    }

    // This contains data only for repeatable achievements, specifically
    // for repetitions beyond the first unlock
    private Dictionary<int, RepeatAchievementData> RepeatAchievements = new Dictionary<int, RepeatAchievementData>();

    public bool this[int index]
    {
        get
        {
            if (!CheckIndex(index))
            {
                return false;
            }

            return Unlocked.IsBitSet(index);
        }
    }

    /// <summary>
    /// The bound 63 matches the 64 positions of a ulong; out-of-range indexes are logged, and
    /// callers then return false or 0, or do nothing.
    /// </summary>
    private bool CheckIndex(int index)
    {
        bool result = index <= 63 && index >= 0;
        if (!result)
        {
            Debug.Log("Achievements with index greater than 63 or less than 0 are not supported. Index was " + index);
        }
        return result;
    }

    /// <summary>
    /// Out-of-range indexes give 0 on both sides, so they can never be claimed.
    /// </summary>
    public bool CanClaim(int index) { return GetUnlockedCount(index) > GetClaimedCount(index); }

    public int GetUnlockedCount(int index)
    {
        if (!CheckIndex(index))
        {
            return 0;
        }

        int result = Unlocked.IsBitSet(index) ? 1 : 0;

        RepeatAchievementData repeatData = GetRepeatAchievementData(index, false);
        if (repeatData != null)
        {
            result += repeatData.Achieved;
        }

        return result;
    }

    /// <summary>
    /// Splits a total into flag plus repeats: count 3 sets the flag and stores Achieved = 2, so
    /// GetUnlockedCount returns 1 + 2 = 3. Count 1 or less resets an existing repeat entry to 0
    /// without creating one, and count 0 or less passes false for the flag.
    /// </summary>
    public void SetUnlockedCount(int index, int count)
    {
        if(!CheckIndex(index))
        {
            return;
        }

        Unlocked = Unlocked.SetBit(index, count >= 1);
        if (count < 2)
        {
            RepeatAchievementData repeatData = GetRepeatAchievementData(index, false);
            if (repeatData != null)
            {
                repeatData.Achieved = 0;
            }
        }
        else
        {
            RepeatAchievementData repeatData = GetRepeatAchievementData(index, true);
            repeatData.Achieved = count - 1;
        }
}

    public int GetClaimedCount(int index)
    {
        if (!CheckIndex(index))
        {
            return 0;
        }

        int result = Claimed.IsBitSet(index) ? 1 : 0;

        RepeatAchievementData repeatData = GetRepeatAchievementData(index, false);
        if (repeatData != null)
        {
            result += repeatData.Claimed;
        }

        return result;
    }

    public void SetClaimedCount(int index, int count)
    {
        if (!CheckIndex(index))
        {
            return;
        }

        Claimed = Claimed.SetBit(index, count >= 1);
        if (count < 2)
        {
            RepeatAchievementData repeatData = GetRepeatAchievementData(index, false);
            if (repeatData != null)
            {
                repeatData.Claimed = 0;
            }
        }
        else
        {
            RepeatAchievementData repeatData = GetRepeatAchievementData(index, true);
            repeatData.Claimed = count - 1;
        }
    }

    /// <summary>
    /// Offsets skip CheckIndex and read 0 when no entry exists for the index.
    /// </summary>
    public int GetOffset(int index)
    {
        RepeatAchievementData repeatData = GetRepeatAchievementData(index, false);
        if (repeatData == null)
        {
            return 0;
        }
        return repeatData.Offset;
    }

    /// <summary>
    /// Creates the repeat entry if needed, so an entry can exist whose repeat counts are both zero.
    /// </summary>
    public void SetOffset(int index, int offset)
    {
        RepeatAchievementData repeatData = GetRepeatAchievementData(index, true);
        repeatData.Offset = offset;
    }

    public void Achieve(int index)
    {
        if(!CheckIndex(index))
        {
            return;
        }

        // Only the first unlock sets the flag; each later call adds one repeat, so three calls
        // give flag 1 plus Achieved 2.
        if (!Unlocked.IsBitSet(index))
        {
            Unlocked = Unlocked.SetBit(index);
        }
        else
        {
            RepeatAchievementData repeatData = GetRepeatAchievementData(index, true);
            repeatData.Achieved++;
        }
    }

    /// <summary>
    /// Returns false without changing anything when the unlocked count does not exceed the claimed
    /// count; otherwise records one claim the same way Achieve records an unlock.
    /// </summary>
    public bool Claim(int index)
    {
        if (!CanClaim(index))
        {
            return false;
        }

        if (!Claimed.IsBitSet(index))
        {
            Claimed = Claimed.SetBit(index);
        }
        else
        {
            RepeatAchievementData repeatData = GetRepeatAchievementData(index, true);
            repeatData.Claimed++;
        }
        return true;
    }

    /// <summary>
    /// Readers pass false, so a missing entry reads as null and nothing is added; writers pass true
    /// to insert an empty entry.
    /// </summary>
    private RepeatAchievementData GetRepeatAchievementData(int index, bool createIfNecessary)
    {
        RepeatAchievementData repeatData = RepeatAchievements.Get(index, null);
        if (repeatData == null)
        {
            if (createIfNecessary)
            {
                repeatData = new RepeatAchievementData();
                RepeatAchievements[index] = repeatData;
            }
        }
        return repeatData;
    }

    public IEnumerable<int> UnlockedAchievements
    {
        get
        {
            // Walks a copy of the bits from the lowest upward and yields each set position:
            // Unlocked = 5 (binary 101) yields 0 then 2. The loop ends once no higher bits remain,
            // and repeats are not listed.
            ulong val = Unlocked;
            int idx = 0;
            while (val != 0)
            {
                if ((val & 1) == 1)
                {
                    yield return idx;
                }
                val >>= 1;
                idx++;
            }
        }
    }

    public int AchievedCount
    {
        get
        {
            // Each set flag counts one and every repeat entry adds its Achieved, so two flags plus
            // one entry with Achieved 3 gives 5.
            int result = Unlocked.NumberOfBitsSet();

            foreach (RepeatAchievementData repeatData in RepeatAchievements.Values)
            {
                result += repeatData.Achieved;
            }

            return result;
        }
    }
}
