using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Keeps a run's stats while it is played: the farthest x the chassis reached and the distance
/// travelled, shown in DistanceText and added to the save's stats by UpdateStats. At game over
/// the location's records (farthest x, longest distance, top speed) are raised and a beaten
/// personal record is counted.
/// </summary>
public class StatsController : MonoBehaviour
{
	public GameSceneController Controller;
	public Text DistanceText;

	public int FarthestX { get; private set; }

	bool running;
	float startX;
	float farthestX;
	float pendingDistance, pendingDistanceX;
	float distance;
	float topSpeed;
	Vector2 lastPosition;

	Rigidbody2D Chassis
	{
		get { return Controller.SnowmobileController.ChassisPhysics; }
	}

	public void StartStats()
	{
		running = true;
		lastPosition = Chassis.position;
		startX = farthestX = lastPosition.x;
		FarthestX = 0;
		pendingDistance = pendingDistanceX = distance = topSpeed = 0;
	}

	void Update()
	{
		if(!running || Controller.State == GameSceneController.GameState.Menu)
			return;
		Vector2 position = Chassis.position;
		float step = (position - lastPosition).magnitude;
		pendingDistance += step;
		distance += step;
		lastPosition = position;
		topSpeed = Mathf.Max(topSpeed, Chassis.velocity.magnitude);
		if(position.x > farthestX)
		{
			pendingDistanceX += position.x - farthestX;
			farthestX = position.x;
			FarthestX = (int)(farthestX - startX);
		}
		if(DistanceText != null)
			DistanceText.text = FarthestX.ToString();
		// The save's stats follow the sled, so challenges and quests on distance progress during
		// the run.
		UpdateStats(false);
	}

	/// <summary>
	/// Adds the distance since the last call to the stats; at game over also the location's
	/// records, and the run stops being tracked.
	/// </summary>
	public void UpdateStats(bool gameOver)
	{
		Stats stats = Controller.SaveGame.Stats;
		stats.IncrementDistance(pendingDistance);
		stats.IncrementDistanceX(pendingDistanceX);
		pendingDistance = pendingDistanceX = 0;

		if(gameOver && running)
		{
			running = false;
			LocationStats records = stats.CurrentLocationStats;
			if(FarthestX > records.FarthestX)
			{
				if(records.FarthestX > 0)
					stats.IncrementPersonalRecordBreaks(1);
				records.FarthestX = FarthestX;
			}
			records.LongestDistance = Mathf.Max(records.LongestDistance, distance);
			records.MaxSpeed = Mathf.Max(records.MaxSpeed, topSpeed);
			records.GamesPlayed++;
		}
	}
}
