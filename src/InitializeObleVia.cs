/*
 * Runs game start-up once in Awake. It registers named variables and functions for the evaluator,
 * starts services and the design console, creates the save manager, and sets up haptics. Each
 * variable getter is a lambda that reads the current save game through its context. The getter is
 * cached in a static field, so repeated calls to InitializeEvaluatorVariables re-register the same
 * delegate; functions are added only if absent. The haptics choice lives in PlayerPrefs under
 * "Haptics", defaults from device support, and active vibration is stopped on pause and shutdown.
 */
using Rebar;
using Holoville.HOTween;
using Rebar.Saving;
using Rebar.Util.DesignConsole;
using Amazon;
using Rebar.Util;
using Talteria.UI.Window;
using TapjoyUnity;
using Talteria.Analytics;
using Rebar.Sauron;
using Talteria.RemoteBundle;
using UnityEngine;

public class InitializeObleVia : MonoBehaviour
{
    /// <summary>
    /// Static, so the first delegate created is kept for every later registration.
    /// </summary>
    private static ContextVariableGetter OutingsSinceLastBoost;
    private static ContextVariableGetter SecondsSinceLastBoost;
    private static ContextVariableGetter FreeGiftsClaimed;
    private static ContextVariableGetter LocationCount;
    private static ContextVariableGetter SnowGlobesUsed;
    private static ContextVariableGetter GamesPlayedToday;
    private static ContextVariableGetter GamesPlayedThisWeek;
    private static ContextVariableGetter GamesPlayedThisMonth;
    private static ContextVariableGetter AchievementsAchievedCount;

	// Unity calls Awake when the first scene loads; that is when the start-up steps run.
	void Awake() { DoInitialization(); }

	void DoInitialization()
	{
		InitializeEvaluatorVariables();
        
        // Creating a GameObject with the component type attaches a UnityInitializer to it.
        new GameObject("Amazon", typeof(UnityInitializer));

		var gameplayConfigurationConstants = GameplayConfigurationConstants.Instance;
        
        DesignConsoleToggler.ConsoleDisplayListenerClass =
            typeof(ObleViaDesignConsoleListener);
        // The console is enabled only when ClickableLogo.CheckSavedPassword() returns true.
        DesignConsoleToggler.DesignConsoleEnabled = ClickableLogo.CheckSavedPassword();
        DesignConsoleDisplayer.SetMainScreenType<DesignConsoleObleViaMainScreen>();
        TimeUtil.NeedAccurateTime();
        UserFunnel.Initialize();
        
        RemoteBundleManager.Instance.DefaultBucket = "oblevia";

        if (!Tapjoy.IsConnected)
        {
            Tapjoy.Connect();
        }

        // Signs in to Google Play Games unless the player chose not to.
        if (!GameServices.ExplicitlyDontLogIn)
        {
            GameServices.Authenticate();
        }

        // The object is not kept here; only its construction happens at this point.
        new ObleViaSaveManager(false);

        SetupVibration();
    }

    public static void InitializeEvaluatorVariables()
    {
        var ev = EvaluatorVariables.Instance;
        {
            var nm = "OutingsSinceLastBoost";
            // The ?? keeps the first lambda, while SetVariable still runs on every call. With 12
            // games played and the last boost at game 9, the variable reads 3.
            OutingsSinceLastBoost = OutingsSinceLastBoost ?? ((ref EvaluatorVariables context) =>
            {
                var sg = context.GetSaveGame();
                return sg.Stats.Data.GamesPlayedCount - sg.GameData.ScheduleData.LastBoostGameCount;
            });
            ev.SetVariable(nm, OutingsSinceLastBoost);
        }
        {
            var nm = "SecondsSinceLastBoost";
            SecondsSinceLastBoost = SecondsSinceLastBoost ?? ((ref EvaluatorVariables context) =>
            {
                var sg = context.GetSaveGame();
                // TotalSeconds is a double, so fractional seconds are kept.
                return (GameTime.Now - sg.GameData.ScheduleData.LastBoostGameStartTime).TotalSeconds;
            });
            ev.SetVariable(nm, SecondsSinceLastBoost);
        }
        {
            var nm = "FreeGiftsClaimed";
            FreeGiftsClaimed = FreeGiftsClaimed ?? ((ref EvaluatorVariables context) =>
            {
                var sg = context.GetSaveGame();
                return sg.GameData.ScheduleData.FreeGiftsClaimed;
            });
            ev.SetVariable(nm, FreeGiftsClaimed);
        }
		{
			var nm = "LocationCount";
            LocationCount = LocationCount ?? ((ref EvaluatorVariables context) =>
            {
                var sg = context.GetSaveGame();
				// Counts catalog levels with a positive inventory count: for five levels with
				// counts 1, 0, 2, 0, 0, it returns 2.
				var levels = Catalog.Instance.Inventory.GetItems<Level>();
				int locationCount = 0;
				foreach (var level in levels)
				{
					if (sg.Inventory[level.ID] > 0) {
						++locationCount; 
					}
				}
                return locationCount;
            });
            ev.SetVariable(nm, LocationCount);
		}
		{
            var nm = "SnowGlobesUsed";
            SnowGlobesUsed = SnowGlobesUsed ?? ((ref EvaluatorVariables context) =>
            {
                var sg = context.GetSaveGame();
                return sg.GameData.Inventory.GetSpent("snowglobe");
            });
            ev.SetVariable(nm, SnowGlobesUsed);
        }
        {
            var nm = "GamesPlayedToday";
            GamesPlayedToday = GamesPlayedToday ?? ((ref EvaluatorVariables context) =>
            {
                var sg = context.GetSaveGame();
                return sg.Stats.Data.GamesPlayedToday;
            });
            ev.SetVariable(nm, GamesPlayedToday);
        }
        {
            var nm = "GamesPlayedThisWeek";
            GamesPlayedThisWeek = GamesPlayedThisWeek ?? ((ref EvaluatorVariables context) =>
            {
                var sg = context.GetSaveGame();
                return sg.Stats.Data.GamesPlayedThisWeek;
            });
            ev.SetVariable(nm, GamesPlayedThisWeek);
        }
        {
            var nm = "GamesPlayedThisMonth";
            GamesPlayedThisMonth = GamesPlayedThisMonth ?? ((ref EvaluatorVariables context) =>
            {
                var sg = context.GetSaveGame();
                return sg.Stats.Data.GamesPlayedThisMonth;
            });
            ev.SetVariable(nm, GamesPlayedThisMonth);
        }

        {
            var nm = "AchievementsAchievedCount";
            AchievementsAchievedCount = AchievementsAchievedCount ?? ((ref EvaluatorVariables context) =>
            {
                var sg = context.GetSaveGame();
                return sg.GameData.Achievements.AchievedCount;
            });
            ev.SetVariable(nm, AchievementsAchievedCount);
        }

        // Register callbacks to lookup "function evaluators".

        {
            var nm = "@ChallengeInProgress";
            // Unlike the variables, a function that is already registered is neither replaced nor
            // re-added.
            if (!EvaluatorFunctions.HasFunction(nm))
            {
                EvaluatorFunctions.AddFunction(nm, (EvaluatorVariables context, string challenge) =>
                {
                    var sg = context.GetSaveGame();
                    // Returns 1.0 or 0.0 so expressions can use the check as a number.
                    return sg.Challenges.IsChallengeInProgress(challenge) ? 1.0 : 0.0;
                }, false);
            }
        }

        {
            var nm = "@GearEquipped";
            if (!EvaluatorFunctions.HasFunction(nm))
            {
                EvaluatorFunctions.AddFunction(nm, (EvaluatorVariables context, string gear) =>
                {
                    var sg = context.GetSaveGame();
                    var currentGear = sg.Prefs.CurrentGear;
                    return currentGear == gear ? 1.0 : 0.0;
                }, false);
            }
        }

        {
            var nm = "@ChallengeCount";
            if (!EvaluatorFunctions.HasFunction(nm))
            {
                EvaluatorFunctions.AddFunction(nm, (EvaluatorVariables context, string location) =>
                {
                    var sg = context.GetSaveGame();
                    int rank;
                    // A null location falls back to the current level, and a missing key leaves
                    // rank at 0.
                    sg.GameData.Challenges.ChallengeCounts.TryGetValue(location ?? sg.PreferencesData.CurrentLevel, out rank);
                    return rank;
                }, false);
            }
        }
    }

    private void SetupVibration()
    {
        // Only when no choice is stored does device vibration support set the default; after that,
        // the stored value wins.
        if (!PlayerPrefs.HasKey("Haptics"))
        {
            if (SystemInfo.supportsVibration)
            {
                PlayerPrefs.SetInt("Haptics", 1);
            }
            else
            {
                PlayerPrefs.SetInt("Haptics", 0);
            }
        }

        // Any stored value other than 1 disables haptics.
        TouchSense.instance.hapticsEnabled = PlayerPrefs.GetInt("Haptics") == 1 ? true : false;
        Debug.Log("Vibration setting: " + PlayerPrefs.GetInt("Haptics"));
        Debug.Log("Touch sense enabled: " + TouchSense.instance.hapticsEnabled);

        // Each run of SetupVibration adds another subscription of this instance's handler.
        Aragog.Instance.OnPause += DisableActiveVibration;
        Aragog.Instance.OnShutdown += DisableActiveVibration;
    }

    private void DisableActiveVibration()
    {
        TouchSense.instance.stopPlayingBuiltinEffect();
        RiderVibrationController.PlayingEngineVibration = false;
    }

    private class ObleViaDesignConsoleListener : DesignConsoleToggler.ConsoleDisplayListener
    {
        protected override bool ShouldDisplayConsoleNow
        {
            get
            {
                // The console is hidden only while a GameSceneController exists, is in the Play
                // state, and the time scale is above zero; otherwise it may show.
                var gameSceneController = FindObjectOfType<GameSceneController>();
                if((gameSceneController != null) && 
                    (gameSceneController.State == GameSceneController.GameState.Play) &&
                    (Time.timeScale > 0.0f)
                )
                {
                    return false;
                }

                return true;
            }
        }
    }
}
