/*
 * Holds the top-level game save data; the constructor gives each section a fresh instance, so none
 * of these fields starts out null.
 */
using Rebar.Saving;

[System.Serializable]
public class GameData : GameDataBase
{
    public StatsData Stats;

    public AchievementsData Achievements;

    public ChallengeData Challenges;

    public ScheduleData ScheduleData;

    public LocationDataCollection LocationCollection;

    public GameData()
    {
        Stats = new StatsData();
        Achievements = new AchievementsData();
        Challenges = new ChallengeData();
        ScheduleData = new ScheduleData();
        LocationCollection = new LocationDataCollection();
    }
}
