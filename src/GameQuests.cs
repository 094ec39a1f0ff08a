/*
 * Bridges quest events from QuestsManager to the rest of the game. Once BecomeCurrentGame
 * subscribes the handlers, accepted and completed quests are rebroadcast through the default
 * NotificationCenter, and claimed quests have their awards applied to the held SaveGame. Award
 * data arrives as a JSON string, and GetReward and ParseAward turn its "awd" object into
 * AwardData, falling back to an empty AwardData when that object is absent. IncrementEvent
 * forwards progress to QuestsManager by event ID, and GetIconResourceNameFromEventID maps those
 * same IDs to icon resource names.
 */
using System.Collections.Generic;
using Rebar;
using Rebar.Saving;
using Util = Rebar.Util;

public class GameQuests
{
	/// <summary>
	/// Notification names posted by the completed and accepted handlers; listeners read the payload
	/// dictionary under QuestKey and, for completion only, AwardKey.
	/// </summary>
	public const string QuestCompletedNotification = "GameQuestsCompleted";
	public const string QuestAcceptedNotification  = "GameQuestsAccepted";
	/// <summary>
	/// QuestKey also serves as the second argument to ApplyAwards when a quest is claimed.
	/// </summary>
	public const string QuestKey                   = "quest";
	public const string AwardKey                   = "award";

	#region IDs
	// Death
	public const string SnowmanDeaths                   = "YOUR_EVENT_ID_SNOWMAN_DEATHS";
	public const string ScarecrowDeaths                 = "YOUR_EVENT_ID_SCARECROW_DEATHS";
	// Destruction
	public const string HayBalesDestroyed               = "YOUR_EVENT_ID_HAY_BALES_DESTROYED";
	public const string BarrelsDestroyed                = "YOUR_EVENT_ID_BARRELS_DESTROYED";
	// Head Carry
	public const string SnowmanHeadCarryDistance        = "YOUR_EVENT_ID_SNOWMAN_HEAD_CARRY_DISTANCE";
	public const string ScarecrowHeadCarryDistance      = "YOUR_EVENT_ID_SCARECROW_HEAD_CARRY_DISTANCE";
	// Air/Distance
	public const string Hangtime                        = "YOUR_EVENT_ID_HANGTIME";
	public const string DistanceX                       = "YOUR_EVENT_ID_DISTANCE_X";
	public const string SlideDistance                   = "YOUR_EVENT_ID_SLIDE_DISTANCE";
	// Tricks
	public const string TrickCount                      = "YOUR_EVENT_ID_TRICK_COUNT";
	public const string TrickCoins                      = "YOUR_EVENT_ID_TRICK_COINS";
	// Coins
	public const string CoinsCollected                  = "YOUR_EVENT_ID_COINS_COLLECTED";
	public const string GoatsCollected                  = "YOUR_EVENT_ID_GOATS_COLLECTED";
	// Records
	public const string RecordsBroken                   = "YOUR_EVENT_ID_RECORDS_BROKEN";
	public const string PersonalRecordsBroken           = "YOUR_EVENT_ID_PERSONAL_RECORDS_BROKEN";
	public const string FriendRecordsBroken             = "YOUR_EVENT_ID_FRIEND_RECORDS_BROKEN";
	// Pitfalls
	public const string Pitfalls                        = "YOUR_EVENT_ID_PITFALLS";
	// Total Games Played
	public const string GamesPlayed                     = "YOUR_EVENT_ID_GAMES_PLAYED";
	public const string FuelCans                        = "YOUR_EVENT_ID_FUEL_CANS";
	// Avoidance
	public const string HayBalesAvoided                 = "YOUR_EVENT_ID_HAY_BALES_AVOIDED";
	public const string BarrelsAvoided                  = "YOUR_EVENT_ID_BARRELS_AVOIDED";
	public const string SnowmenAvoided                  = "YOUR_EVENT_ID_SNOWMEN_AVOIDED";
	public const string ScarecrowsAvoided               = "YOUR_EVENT_ID_SCARECROWS_AVOIDED";
	public const string HayBaleStacksAvoided            = "YOUR_EVENT_ID_HAY_BALE_STACKS_AVOIDED";
	public const string CampfiresAvoided                = "YOUR_EVENT_ID_CAMPFIRES_AVOIDED";
	public const string SpringyTreeTrapsAvoided         = "YOUR_EVENT_ID_SPRINGY_TREE_TRAPS_AVOIDED";
	public const string VolcanoesAvoided                = "YOUR_EVENT_ID_VOLCANOES_AVOIDED";
	public const string AvoidGeyser                     = "YOUR_EVENT_ID_AVOID_GEYSER";
	public const string UseGeyser                       = "YOUR_EVENT_ID_USE_GEYSER";
	public const string LakesCrossed                    = "YOUR_EVENT_ID_LAKES_CROSSED";
	public const string IcebergsCrossed                 = "YOUR_EVENT_ID_ICEBERGS_CROSSED";
	public const string RocksRidden                     = "YOUR_EVENT_ID_ROCKS_RIDDEN";
#endregion

	/// <summary>
	/// Save game that claimed awards are applied to; it is set once in the constructor.
	/// </summary>
	private readonly SaveGame Game;

	public GameQuests(SaveGame game)
	{
		Game = game;
	}

	/// <summary>
	/// Each call adds the handlers to the static QuestsManager events again, so calling it twice
	/// without ResignCurrentGame makes every event run twice. The static events also keep this
	/// instance referenced until ResignCurrentGame removes the handlers.
	/// </summary>
	public void BecomeCurrentGame() {
		QuestsManager.QuestAccepted  += QuestAccepted;
		QuestsManager.QuestCompleted += QuestCompleted;
		QuestsManager.QuestClaimed   += QuestClaimed;
	}

	public void ResignCurrentGame() {
		QuestsManager.QuestAccepted  -= QuestAccepted;
		QuestsManager.QuestCompleted -= QuestCompleted;
		QuestsManager.QuestClaimed   -= QuestClaimed;
	}

	void QuestCompleted (object sender, QuestEventArgs e)
	{
		// When Parse yields null, the handler ends without posting any notification.
		var award = Util.JSONObject.Parse(e.AwardData);
		if (award == null)
			return;

		var parsedAward = ParseAward(award);
		// An award object may carry "title" and/or "description" strings that replace the quest's
		// own text. For example, JSON with only "title":"X" yields args with Name X, the original
		// Description, and the same QuestID and AwardData.
		bool replacedTitle = false, replacedDescription = false;
		if (award.ContainsKey("title")) {
			replacedTitle = true;
		}
		if (award.ContainsKey("description")) {
			replacedDescription = true;
		}
		// The args are rebuilt only when at least one override exists; otherwise listeners receive
		// the original instance.
		if (replacedTitle || replacedDescription) {
			e = new QuestEventArgs (e.QuestID,
				!replacedTitle ? e.Name : award.GetString ("title"),
				!replacedDescription ? e.Description : award.GetString ("description"),
				e.AwardData);
		}
		Util.NotificationCenter.DefaultCenter.PostNotification(QuestCompletedNotification, this, new Dictionary<string, object> {
			{AwardKey, parsedAward},
			{QuestKey, e}
		});
	}

	void QuestAccepted (object sender, QuestEventArgs e)
	{
		// Rebroadcast unchanged, with no award entry in the payload.
		Util.NotificationCenter.DefaultCenter.PostNotification(QuestAcceptedNotification, this, new Dictionary<string, object> { {QuestKey, e} });
	}

	void QuestClaimed (object sender, QuestEventArgs e)
	{
		// Parses the raw award string again instead of reusing the result from completion; if
		// Parse yields null, an empty AwardData is applied.
		var award = GetReward(e.AwardData);
		award.ApplyAwards(Game, QuestKey);
	}

	static AwardData ParseAward(Util.JSONObject awardJson)
	{
		// Only a non-null object under "awd" is handed to the parser. A missing key or a null
		// result from GetObject yields an empty AwardData.
		if (awardJson.ContainsKey("awd")) {
			var awd = awardJson.GetObject("awd");
			if (awd != null) {
				return AwardDataParser.Instance.ConstructFromDictionary(awd.ToDictionary());
			}
		}
		return new AwardData();
	}

	public static AwardData GetReward(string awardToParse)
	{
		// Public entry point for a raw JSON string; a null result from Parse falls back to an
		// empty AwardData instead of calling ParseAward.
		var award = Util.JSONObject.Parse(awardToParse);
		if (award != null)
			return ParseAward(award);
		return new AwardData();
	}

	/// <summary>
	/// Utility function on increment events which no-ops on invalid step or event ID.
	/// </summary>
	/// <param name="eventId">Event identifier.</param>
	/// <param name="steps">number of steps to increment</param>
	public void IncrementEvent(string eventId, int steps = 1)
	{
		// Zero or negative steps, and a null or empty ID, are dropped without any call. For
		// example, IncrementEvent(CoinsCollected, 0) sends nothing to QuestsManager.
		if (steps > 0 && !string.IsNullOrEmpty(eventId))
			QuestsManager.IncrementEvent(eventId, steps);
	}

	public static string GetIconResourceNameFromEventID(string eventID)
	{
		// Groups the event IDs by icon rather than by their region headers: GamesPlayed gets the
		// records icon, FuelCans the coin icon, and LakesCrossed and IcebergsCrossed the avoid
		// icon.
		switch (eventID)
		{
		// Death
		case SnowmanDeaths:
		case ScarecrowDeaths:
			return "DeathIcon";

		// Destroy
		case HayBalesDestroyed:
		case BarrelsDestroyed:
			return "DestroyIcon";

		// Head Carry
		case SnowmanHeadCarryDistance:
		case ScarecrowHeadCarryDistance:
			return "HeadCarryIcon";

		// Pitfalls
		case Pitfalls:
			return "PitfallIcon";

		// Avoid
		case HayBalesAvoided:
		case BarrelsAvoided:
		case SnowmenAvoided:
		case ScarecrowsAvoided:
		case HayBaleStacksAvoided:
		case CampfiresAvoided:	
		case SpringyTreeTrapsAvoided:	
		case VolcanoesAvoided:	
		case AvoidGeyser:
		case LakesCrossed:
		case IcebergsCrossed:
			return "AvoidIcon";

		// Use Item
		case UseGeyser:
		case RocksRidden:
			return "UseIcon";

		// Collect
		case CoinsCollected:
		case GoatsCollected:
		case FuelCans:
			return "CoinIcon";

		// Hangtime/Tricks
		case Hangtime:
		case TrickCount:
		case TrickCoins:
			return "HangtimeIcon";

		// Distance
		case DistanceX:
		case SlideDistance:
			return "DistanceIcon";

		// Records
		case RecordsBroken:
		case PersonalRecordsBroken:
		case FriendRecordsBroken:
		case GamesPlayed:
			return "RecordBreakIcon";
		}

		// Any ID not listed in a case, including null, falls through to this default name.
		return "Filler Challenge Icon";
	}
}
