/*
 * Converts an experience total into a level and a fraction of progress through that level, where
 * reaching level L takes 910 times the triangle number L(L-1)/2 in total, capped at level 600.
 */
using UnityEngine;

public class ExperienceManager {
	private const int LevelExperienceMultiplier = 910;
	private const int MaxLevel = 600;

	public static int LevelForExperience(int experience){
		// E.g. 2730 experience: 2730/910 = 3, triangle index 2, so level 3, which matches
		// TotalExperienceForLevel(3) = 2730.
		return Mathf.Min(TriangleNumberIndex(experience/LevelExperienceMultiplier)+1, MaxLevel);
	}

	// Indexing into the sequence of triangle numbers i.e. 0, 1, 3, 6, 10
	private static int TriangleNumberIndex(int n){
		return (int)((Mathf.Sqrt(1 + 8*n) - 1)/2);
	}
	
	public static float CurrentLevelProgressForExperience(int experience){
		int currentLevel = LevelForExperience(experience);
		if (currentLevel < MaxLevel) {
			int totalExperienceForCurrentLevel = TotalExperienceForLevel(currentLevel);
			int totalExperienceForNextLevel = TotalExperienceForLevel(currentLevel + 1);
			int experienceToCompleteLevel = totalExperienceForNextLevel - totalExperienceForCurrentLevel;
			int remainingExperienceForNextLevel = experience - totalExperienceForCurrentLevel;
			return (float)remainingExperienceForNextLevel / (float)experienceToCompleteLevel;
		} else {
			// At the level cap there is no next level, so progress is reported as 0.
			return 0;
		}
	}
	
	public static int TotalExperienceForLevel(int level){
		return LevelExperienceMultiplier*( level*(level-1)/2 );
	}
}
