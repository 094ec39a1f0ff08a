// The host example's scene builders: for each scene the code loads, the root objects a scene file would
// hold, with the game's own components (found by name in Assembly-CSharp) and the fields a scene would wire.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

public static class Scenes
{
	public const string First = "MainScene";

	static readonly Assembly Game = Assembly.Load("Assembly-CSharp");

	public static void Register()
	{
		started = false;
		Engine.RegisterScene("MainScene", BuildMainScene);
		Engine.RegisterScene("GameScene", BuildGameScene);
		Engine.RegisterScene("ConflictScene", BuildConflictScene);
	}

	static bool started;

	static void BuildMainScene()
	{
		if (!started)
		{
			started = true;
			BuildStartup();
		}
		new GameObject("EventSystem", typeof(UnityEngine.EventSystems.EventSystem));
		Add(new GameObject("MainMenu", typeof(RectTransform)), "MainSceneController");
		// The canvas the message queue shows its dialogs under.
		Add(new GameObject("Dialogs", typeof(RectTransform)), "DialogRoot");
	}

	/// <summary>
	/// The start-up steps run once, when the first scene loads; a later load of MainScene (after a
	/// save is replaced, or back from a run) goes without them.
	/// </summary>
	static void BuildStartup()
	{
		// The start-up components run their initialization in Awake, in this order, once their
		// fields are wired, as a loaded scene's objects do.
		var startup = Inactive(new GameObject("Startup"));
		Add(startup, "InitializeAssetBundles");
		Set(Add(startup, "InitializeSounds"), "Mixer", CreateMixer());
		Set(Add(startup, "DialogInitialization"), "DialogPrefab", Resources.Load<GameObject>("Dialog"));
		Add(startup, "InitializeObleVia");
		Add(startup, "ObleViaLocalNotifications");
		// Recovery links use the scheme the design console gives out; alerts show as native alerts.
		var recovery = Add(startup, "Rebar.Saving.RecoveryManager");
		Set(recovery, "RecoveryURLFormat", "oblevia://recovery?");
		Set(recovery, "MessageDisplayer", startup.AddComponent<Rebar.Util.NativeAlertDisplayer>());
		// Its class and method names come from fields a scene would fill; they stay empty, as Unity leaves them.
		var preloader = Add(startup, "Rebar.Util.TexturePreloader");
		foreach (var field in new[] { "NativePreloaderClass", "TextureHash", "NativePreloadMethod", "LocalPreloaderClass", "LocalPreloadGetter", "LocalPreloadAvailable", "SuccessVariableName" })
		{
			Set(preloader, field, "");
		}
		startup.SetActive(true);
		// Starts the studio's services (ads, analytics, social); it outlives the scene.
		Add(new GameObject("Sauron"), "Rebar.Sauron.SauronBehaviour");
	}

	static void BuildGameScene()
	{
		new GameObject("EventSystem", typeof(UnityEngine.EventSystems.EventSystem));
		Add(new GameObject("Dialogs", typeof(RectTransform)), "DialogRoot");
		// The roots wake once their wiring is done, as a loaded scene's objects do.
		var camera = Inactive(new GameObject("Main Camera", typeof(Camera)));
		camera.tag = "MainCamera";
		camera.transform.position = new Vector3(0, 0, -10);
		var follow = Add(camera, "FollowObject");
		Set(follow, "Mask", new Vector3(1, 1, 0));
		Set(follow, "Offset", new Vector3(0, 0, -10));
		Set(follow, "Followed", camera.transform);
		var content = new GameObject("GameContent");
		var sled = Inactive(new GameObject("Snowmobile"));
		sled.transform.position = new Vector3(5, 5, 0);
		var sledController = Add(sled, "SnowmobileController");
		foreach (var name in new[] { "Forward", "Reverse" })
		{
			var button = new GameObject(name + "Button", typeof(RectTransform));
			button.transform.SetParent(sled.transform, false);
			Set(sledController, name + "Button", Add(button, "ContinuousSwipe"));
		}
		var stats = Inactive(new GameObject("Stats"));
		var statsController = Add(stats, "StatsController");
		var distance = new GameObject("Distance", typeof(Text));
		distance.transform.SetParent(stats.transform, false);
		Set(statsController, "DistanceText", distance.GetComponent<Text>());
		var challenges = Inactive(new GameObject("Challenges"));
		var variables = Add(challenges, "ChallengeVariableController");
		var challengeController = Add(challenges, "ChallengeController");
		var game = Inactive(new GameObject("Game", typeof(RectTransform)));
		var states = game.AddComponent<Animator>();
		foreach (var state in new[] { "Play", "Done", "Pause", "NoCoins", "TutorialLocation", "RepeatTutorial" })
		{
			states.AddParameter(state, AnimatorControllerParameterType.Bool);
		}
		var controller = Add(game, "GameSceneController");
		Set(controller, "CameraController", follow);
		Set(controller, "GameContent", content.transform);
		var gui = new GameObject("GUI", typeof(RectTransform), typeof(Canvas)).GetComponent<Canvas>();
		gui.worldCamera = camera.GetComponent<Camera>();
		Set(controller, "GUICanvas", gui);
		// The canvas that rides with the sled (the boss chase's time shows on it).
		var rider = new GameObject("RiderCanvas", typeof(RectTransform), typeof(Canvas));
		rider.transform.SetParent(sled.transform, false);
		Set(controller, "RiderCanvas", rider.GetComponent<Canvas>());
		// Alerts (a met challenge) open under the interface's submenu root.
		var submenus = new GameObject("Submenus", typeof(RectTransform));
		submenus.transform.SetParent(gui.transform, false);
		var ui = Add(gui.gameObject, "UIController");
		Set(ui, "SubmenuRoot", submenus.transform);
		Set(controller, "InterfaceController", ui);
		// The location's challenge slots with their skip buttons, and the award animator that the
		// game-over animation's event calls.
		var displays = Array.CreateInstance(FindType("ChallengeDisplay"), ChallengeSlots);
		for (int i = 0; i < ChallengeSlots; i++)
		{
			var slot = new GameObject("Challenge" + i, typeof(RectTransform));
			slot.transform.SetParent(gui.transform, false);
			var background = new GameObject("Background", typeof(RectTransform), typeof(Image));
			background.transform.SetParent(slot.transform, false);
			var description = new GameObject("Description", typeof(Text));
			description.transform.SetParent(background.transform, false);
			var icon = new GameObject("Icon", typeof(Image));
			icon.transform.SetParent(background.transform, false);
			var skip = new GameObject("Skip" + i, typeof(Button));
			skip.transform.SetParent(background.transform, false);
			var display = Add(slot, "ChallengeDisplay");
			Set(display, "ChallengeIndex", i);
			Set(display, "Background", background.GetComponent<Image>());
			Set(display, "Description", description.GetComponent<Text>());
			Set(display, "Icon", Add(icon, "IconDisplayer"));
			Set(display, "SkipButton", skip.GetComponent<Button>());
			skip.GetComponent<Button>().onClick.AddListener(() => display.SendMessage("SkipChallenge"));
			displays.SetValue(display, i);
		}
		Set(Add(gui.gameObject, "ChallengeAwardAnimator"), "ChallengeDisplayers", displays);
		// The run's boss collectibles, shown from the first one taken.
		var collectibles = new GameObject("BossCollectibles", typeof(RectTransform), typeof(Animator));
		collectibles.transform.SetParent(gui.transform, false);
		collectibles.GetComponent<Animator>().AddParameter("Pulse", AnimatorControllerParameterType.Trigger);
		var collectibleCounter = Add(collectibles, "BossCollectibleCounter");
		Set(collectibleCounter, "GameController", controller);
		Set(collectibleCounter, "CollectedText", Label(collectibles, "Collected", "0"));
		// Records each run for replays; the game-over screen's replay button plays the last one.
		var recorder = Add(new GameObject("Recording"), "RecordingController");
		var replay = new GameObject("ReplayButton", typeof(RectTransform), typeof(Button));
		replay.transform.SetParent(gui.transform, false);
		Set(recorder, "ReplayButton", replay.GetComponent<Button>());
		replay.GetComponent<Button>().onClick.AddListener(() => recorder.SendMessage("ShowReplay"));
		Set(controller, "SnowmobileController", sledController);
		Set(controller, "StatsDisplay", statsController);
		Set(controller, "ChallengeVariableController", variables);
		Set(controller, "ChallengeController", challengeController);
		Set(controller, "GameStateAnimators", new List<Animator> { states });
		Set(controller, "FollowsRider", Activator.CreateInstance(controller.GetType().GetField("FollowsRider").FieldType));
		Set(sledController, "GameController", controller);
		// The run's engine and rider sounds follow the scene's sled.
		Set(Add(sled, "EngineSoundController"), "Controller", controller);
		Set(Add(sled, "RiderSoundController"), "GameSceneController", controller);
		Set(statsController, "Controller", controller);
		Set(variables, "Controller", controller);
		// The menu's ribbons: the free gift and the rewarded video, each a button, its countdown and
		// what shows when it is ready.
		var menu = Inactive(new GameObject("Menu", typeof(RectTransform)));
		foreach (var name in new[] { "GiftRibbon", "AdRibbon" })
		{
			var ribbon = new GameObject(name, typeof(RectTransform), typeof(Button));
			ribbon.transform.SetParent(menu.transform, false);
			var component = Add(ribbon, name);
			Set(component, "Controller", controller);
			Set(component, "DisableInteractionOnDisabled", new Selectable[] { ribbon.GetComponent<Button>() });
			Set(component, "DesaturateOnDisabled", new SaturationBrightnessContrast[0]);
			// The countdown shows once a ribbon refreshes with a wait to count down.
			var countdown = Label(ribbon, "Countdown", "{0}");
			countdown.gameObject.SetActive(false);
			Set(component, "Countdown", countdown);
			Set(component, "NoCountdownObjects", new[] { Label(ribbon, "Ready", name == "GiftRibbon" ? "Free gift!" : "Watch a video").gameObject });
			if (name == "AdRibbon")
			{
				Set(component, "AlternateMessage", Label(ribbon, "AlternateMessage", ""));
			}
		}
		// The menu's buttons that pulse on new store items of their tag: the sled shop's (new sleds),
		// its badge (new upgrades the player can afford) and the level select's.
		var sledShop = Pulse(menu, "SledShopButton", "SledStoreItemPulseController", "sleds", false, controller);
		Pulse(sledShop, "UpgradesBadge", "NewStoreItemPulseController", "upgrades", true, controller);
		Pulse(menu, "LevelSelectButton", "NewStoreItemPulseController", "levels", true, controller);
		BuildRunInterface(gui.gameObject, controller, game);
		BuildMenuPieces(menu, controller);
		// The buttons click with the interface's forward sound; resume, which leaves the pause, with the back one.
		foreach (var button in new[] { gui.gameObject, menu }.SelectMany(root => root.GetComponentsInChildren<Button>(true)))
		{
			Set(Add(button.gameObject, "ButtonSound"), "Style", Enum.Parse(FindType("ButtonSoundStyle"), button.name == "ResumeButton" ? "Back" : "Normal"));
		}
		// Signs at the personal record and friends' scores, placed as chunks render.
		var markers = Inactive(new GameObject("RecordMarkers"));
		Set(Add(markers, "RecordMarkerManager"), "Marker", Resources.Load<GameObject>("RecordMarker").GetComponent(FindType("RecordMarker")));
		foreach (var root in new[] { camera, sled, stats, challenges, game, markers })
		{
			root.SetActive(true);
		}
		// The Game animator shows the menu from its first update, after Start, in every state but these.
		var shows = game.AddComponent<AnimatorShows>();
		shows.Target = menu;
		shows.HiddenIn = new[] { "TutorialLocation", "Play", "Done" };
	}

	/// <summary>
	/// The run's interface: the trick value (its result animation's event pays it), the distance
	/// to the next gas tank, the coins awarded during play, and the pause button with the resume
	/// button that shows while paused.
	/// </summary>
	static void BuildRunInterface(GameObject gui, Component controller, GameObject game)
	{
		var trick = new GameObject("TrickCash", typeof(RectTransform), typeof(Animator));
		trick.transform.SetParent(gui.transform, false);
		var trickCash = Add(trick, "TrickCashUpdater");
		Set(trickCash, "GameController", controller);
		Set(trickCash, "TrickValueText", Label(trick, "TrickValue", ""));
		var nextFuel = new GameObject("NextFuel", typeof(RectTransform));
		nextFuel.transform.SetParent(gui.transform, false);
		var body = Inactive(new GameObject("NextFuelBody", typeof(RectTransform)));
		body.transform.SetParent(nextFuel.transform, false);
		var display = Add(nextFuel, "NextFuelDisplay");
		Set(display, "Controller", controller);
		Set(display, "DisplayBody", body);
		Set(display, "DisplayText", Label(body, "NextFuelDistance", ""));
		var coins = new GameObject("RunCoins", typeof(RectTransform));
		coins.transform.SetParent(gui.transform, false);
		var coinAnimator = Add(coins, "InGameCoinAnimator");
		Set(coinAnimator, "BalanceText", Label(coins, "Balance", ""));
		foreach (var particle in new[] { "CoinParticle", "BurstParticle" })
		{
			var emitter = new GameObject(particle, typeof(ParticleSystem));
			emitter.transform.SetParent(coins.transform, false);
			Set(coinAnimator, particle, emitter.GetComponent<ParticleSystem>());
		}
		var pause = new GameObject("PauseButton", typeof(RectTransform), typeof(Button));
		pause.transform.SetParent(gui.transform, false);
		var pauseButton = Add(pause, "PauseButton");
		pause.GetComponent<Button>().onClick.AddListener(() => pauseButton.SendMessage("Pause"));
		var pauseMenu = Inactive(new GameObject("PauseMenu", typeof(RectTransform)));
		pauseMenu.transform.SetParent(gui.transform, false);
		Label(pauseMenu, "Title", "PAUSED");
		var resume = new GameObject("ResumeButton", typeof(RectTransform), typeof(Button));
		resume.transform.SetParent(pauseMenu.transform, false);
		var resumeButton = Add(resume, "ResumeButton");
		resume.GetComponent<Button>().onClick.AddListener(() => resumeButton.SendMessage("Resume"));
		var shows = game.AddComponent<AnimatorShows>();
		shows.Target = pauseMenu;
		shows.ShownIn = new[] { "Pause" };
	}

	/// <summary>
	/// The menu's challenges title, its quests button (it pulses while a quest waits to be claimed)
	/// and, beside the gift and ad ribbons, the unlock ribbon that opens the free gear choice.
	/// </summary>
	static void BuildMenuPieces(GameObject menu, Component controller)
	{
		Add(Label(menu, "ChallengesTitle", "").gameObject, "PluralizeChallengeTitleIfAppropriate");
		var quests = new GameObject("QuestsButton", typeof(RectTransform), typeof(Animator), typeof(Button));
		quests.transform.SetParent(menu.transform, false);
		var flasher = Add(quests, "QuestsButtonFlasher");
		Set(flasher, "Controller", controller);
		Set(flasher, "Animator", quests.GetComponent<Animator>());
		quests.GetComponent<Button>().onClick.AddListener(() => ((ScreenRoot)controller).OpenOverlay("QuestsMenu"));
		var unlock = new GameObject("UnlockRibbon", typeof(RectTransform), typeof(Button));
		unlock.transform.SetParent(menu.transform, false);
		var ribbon = Add(unlock, "UnlockRibbon");
		Set(ribbon, "Controller", controller);
		Set(ribbon, "DisableInteractionOnDisabled", new Selectable[] { unlock.GetComponent<Button>() });
		Set(ribbon, "DesaturateOnDisabled", new SaturationBrightnessContrast[0]);
		unlock.GetComponent<Button>().onClick.AddListener(() => ribbon.SendMessage("ClickButton"));
	}

	static GameObject Pulse(GameObject parent, string name, string type, string tag, bool affordable, Component controller)
	{
		var button = new GameObject(name, typeof(RectTransform), typeof(Animator));
		button.transform.SetParent(parent.transform, false);
		var pulse = Add(button, type);
		Set(pulse, "Controller", controller);
		Set(pulse, "Animator", button.GetComponent<Animator>());
		Set(pulse, "Tag", tag);
		Set(pulse, "Affordable", affordable);
		return button;
	}

	static Text Label(GameObject parent, string name, string text)
	{
		var label = new GameObject(name, typeof(RectTransform), typeof(Text));
		label.transform.SetParent(parent.transform, false);
		label.GetComponent<Text>().text = text;
		return label.GetComponent<Text>();
	}

	/// <summary>
	/// ChallengeData.MaxActiveChallengeCount: the most challenges a location holds at once.
	/// </summary>
	const int ChallengeSlots = 3;

	static GameObject Inactive(GameObject go)
	{
		go.SetActive(false);
		return go;
	}

	static void BuildConflictScene()
	{
		new GameObject("EventSystem", typeof(UnityEngine.EventSystems.EventSystem));
		Add(new GameObject("Conflict", typeof(RectTransform)), "ConflictSceneController");
	}

	/// <summary>
	/// The mixer is engine data: the groups, exposed parameters and snapshot that SoundManager names, and the
	/// snapshot that the level's sound zones (TriggerSnapshotAdjuster) name.
	/// </summary>
	static AudioMixer CreateMixer()
	{
		var groups = new[] { "Music", "UI", "Game", "Environment", "Rider", "Weather", "SledSurface", "Engine" };
		var exposed = groups.Select(g => g + "Volume").Concat(new[] { "SFXVolume" });
		return new AudioMixer("Mixer", new[] { "Master" }.Concat(groups.Select(g => "Master/" + g)), new[] { "Normal", "Sheltered" }, exposed);
	}

	public static Type FindType(string name)
	{
		return Game.GetType(name) ?? Game.GetTypes().FirstOrDefault(t => t.Name == name);
	}

	public static Component Add(GameObject go, string typeName)
	{
		var type = FindType(typeName);
		if (type == null)
		{
			Console.WriteLine("host: " + typeName + " is not in the build; " + go.name + " goes without it");
			return null;
		}
		return go.AddComponent(type);
	}

	public static void Set(Component component, string field, object value)
	{
		if (component != null)
		{
			component.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(component, value);
		}
	}
}

/// <summary>
/// Stands in for an animator's clips that show an object: each update it is active unless one of the
/// named bools is set (or, with ShownIn, while none of those is).
/// </summary>
public class AnimatorShows : MonoBehaviour
{
	public GameObject Target;
	public string[] HiddenIn;
	// Where given, it is active only while one of these bools is set too.
	public string[] ShownIn;

	void Update()
	{
		var animator = GetComponent<Animator>();
		bool active = !HiddenIn.Any(animator.GetBool) && (ShownIn.Length == 0 || ShownIn.Any(animator.GetBool));
		if (Target.activeSelf != active)
		{
			Target.SetActive(active);
		}
	}
}
