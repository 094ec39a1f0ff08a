/*
 * Places record signs on terrain and counts friend records passed. After the save loads, it reads
 * the personal farthest X; outside tutorials it loads leaderboard scores and listens for rendered
 * chunks. For each chunk it casts rays down at every record distance within the chunk's horizontal
 * span and spawns a marker where ground is hit. Update is enabled only once scores arrive, and it
 * compares the chassis X set by GameStarted against each score.
 */
using UnityEngine;
using System.Collections.Generic;
using Rebar;
using Rebar.Util;

public class RecordMarkerManager : GameMenuController
{
	private struct RecordData
	{
		public Vector3 Position;
		public string Name;
		public int Distance;
		
		public RecordData(Vector3 position, string name, int distance)
		{
			Position = position;
			Name = name;
			Distance = distance;
		}
	}
	
	public RecordMarker Marker;
	
	private int MinimumDistance = 100;
	private int RayDistance = int.MaxValue;
	private Vector2 down = -Vector2.up;
	
	private int RecordDistance;
	
	private ChunkGameObject chunk;
	
	private List<LeaderboardScore> friendScores;
	
	private List<LeaderboardScore> recordsBroken = new List<LeaderboardScore>();
	
	private Transform chasis;
	
	private void Awake()
	{
		NotificationCenter.DefaultCenter.AddObserver(GameStarted, "GameSceneControllerGameStarted", GameController, false);

		GameController.RunWhenSaveGameLoaded(() =>
		{
			// The stored farthest X is truncated to whole units.
			RecordDistance = (int)GameController.SaveGame.Stats.CurrentLocationStats.FarthestX;
			string level = GameController.SaveGame.PreferencesData.CurrentLevel;
			Level data = (Level)(Catalog.Instance.Inventory.Get(level));
			
			if (!data.IsTutorial)
			{
				if (! string.IsNullOrEmpty(data.LeaderboardID))
				{
					LeaderboardsManager.LoadScores(data.LeaderboardID, LeaderboardScope.Overall, true, (scores) =>
					{
							if (this) //if this object hasn't been destroyed in the mean time
							{
							    friendScores = scores;
							    if(friendScores != null){
							        // Update is switched on only when a score list was actually
							        // returned.
							        enabled = true;
							    }
							}
					});
				}
				NotificationCenter.DefaultCenter.AddObserver(DoRaycast, "ChunkGameObjectChunkRenderedNotification", null, false);
			}

			// We don't need update unless we recalculate our record
			enabled = false;
		});
	}

	private void OnDestroy()
	{
		// Removes both observers this object registered.
		NotificationCenter.DefaultCenter.RemoveObserver(this);
	}
	
	private void GameStarted(Notification note)
	{
		chasis = GameController.SnowmobileController.CurrentData.Chasis.transform;
	}
	
	private void Update()
	{
		// Records are only counted during play.
		if (GameController.State == GameSceneController.GameState.Play)
		{
			float x = chasis.position.x;
			foreach (LeaderboardScore score in friendScores)
			{
				// Scores below 100 are ignored, and recordsBroken makes each score count at most
				// once per instance.
				if (score.Value >= MinimumDistance && ! recordsBroken.Contains(score))
				{
					// A score value is compared directly with world X, so scores are read as
					// distances in world units.
					if (x > (float)(score.Value))
					{
						recordsBroken.Add(score);
						
						GameController.SaveGame.Stats.IncrementFriendRecordBreaks(1);
					}

				}
			}
		}
	}
	
	private void DoRaycast(Notification note)
	{
		chunk = (ChunkGameObject)note.Sender;
		if (chunk != null)
		{
			List<RecordData> recordDatas = new List<RecordData>();
			
			ChunkData data = chunk.Data;
			
			// Rays start 200 units above the chunk's highest point, so they begin above all of its
			// ground.
			float height = chunk.transform.position.y + data.HighestPoint.y + 200;

			// The chunk's span in world X is its local far-left and far-right points plus its
			// position.
			float left = chunk.Data.FarLeftPoint.x + chunk.transform.position.x;
			float right = chunk.Data.FarRightPoint.x + chunk.transform.position.x;
			
			// The personal record gets a sign only if it is over 100 and within the span, edges
			// included.
			if (RecordDistance > MinimumDistance && (float)left <= RecordDistance && RecordDistance <= (float)right) 
			{
				Vector2 start = new Vector2 (RecordDistance, height);
				RaycastHit2D hit = Physics2D.Raycast (start, down, RayDistance, 3584);
				if (hit.collider != null) 
				{
					recordDatas.Add (new RecordData (hit.point, "Personal Record", RecordDistance));
				}
			} 
			
			if (friendScores != null)
			{
				foreach (LeaderboardScore score in friendScores)
				{
					if (score.Value >= MinimumDistance && (float)left <= (float)(score.Value) && (float)(score.Value) <= (float)right) 
					{
						Vector2 start = new Vector2 ((float)(score.Value), height);
						RaycastHit2D hit = Physics2D.Raycast (start, down, RayDistance, 3584);
						// A friend score equal to the personal record gets no second sign at the
						// same spot.
						if (hit.collider != null && score.Value != RecordDistance) 
						{
							recordDatas.Add (new RecordData (hit.point, score.DisplayName, (int)(score.Value)));
						}
					}
				}
			}
			
			foreach (RecordData recordData in recordDatas)
			{
				RecordMarker recordMarker = (RecordMarker)Instantiate (Marker);
				recordMarker.GetComponent<Decoration>().Controller = GameController;
				// Markers are parented to the chunk, so they move and are destroyed with it.
				recordMarker.transform.parent = chunk.transform;
				recordMarker.transform.position = recordData.Position;
				recordMarker.SetText (recordData.Name, recordData.Distance);
			}
		}
	}
}
