using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Rebar.Config;
using Rebar.Saving;
using Rebar.Util;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using Xunit;

public class RunTests
{
	GameSceneController game;
	SaveGame save;
	SnowmobileController sled;
	TrickCashUpdater trickCash;

	/// <summary>
	/// A new save in a new data folder, and the play scene as the host builds it: camera, sled
	/// with its hold buttons, stats, challenge variables and the scene controller.
	/// </summary>
	void StartGameScene(bool signInOffered = true)
	{
		Engine.DataPath = Path.Combine(Path.GetTempPath(), "run-tests-" + Guid.NewGuid().ToString("N"));
		Engine.Reset();
		typeof(ApplicationUtils).GetField("path", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		Catalog.Reinitialize();
		save = new ObleViaSaveManager(false).CurrentSaveGame;
		save.PreferencesData.CurrentLevel = "ThiefRiverFallsLevel";
		save.Tutorials.SetHasSeenTutorial(Tutorial.SignIn, signInOffered);
		Dialog.InitializeWithDialogPrefab(Resources.Load<GameObject>("Dialog"));
		MessageQueue.GameMessages.Clear();
		MessageQueue.SystemMessages.Clear();
		// The engine's reset destroyed the sound players that the sound and music managers keep.
		((System.Collections.IList)typeof(SoundManager).GetField("createdSources", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
		typeof(MusicManager).GetField("PlayingMusicSource", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		string[] groups = { "Music", "UI", "Game", "Environment", "Rider", "Weather", "SledSurface", "Engine" };
		SoundManager.Initialize(new AudioMixer("Mixer", new[] { "Master" }.Concat(groups.Select(g => "Master/" + g)), new[] { "Normal" }, groups.Select(g => g + "Volume").Concat(new[] { "SFXVolume" })));
		Engine.RegisterScene("GameScene", () =>
		{
			GameObject camera = new GameObject("Main Camera", typeof(Camera));
			camera.tag = "MainCamera";
			FollowObject follow = camera.AddComponent<FollowObject>();
			follow.Followed = camera.transform;
			follow.Mask = new Vector3(1, 1, 0);
			new GameObject("Dialogs", typeof(RectTransform)).AddComponent<DialogRoot>();
			GameObject root = new GameObject("Game");
			root.SetActive(false);
			sled = new GameObject("Snowmobile").AddComponent<SnowmobileController>();
			sled.transform.SetParent(root.transform);
			sled.transform.position = new Vector3(5, 5, 0);
			sled.ForwardButton = new GameObject("Gas").AddComponent<ContinuousSwipe>();
			sled.ForwardButton.transform.SetParent(sled.transform);
			StatsController stats = root.AddComponent<StatsController>();
			ChallengeVariableController variables = root.AddComponent<ChallengeVariableController>();
			Animator states = root.AddComponent<Animator>();
			states.AddParameter("Play", AnimatorControllerParameterType.Bool);
			game = root.AddComponent<GameSceneController>();
			game.CameraController = follow;
			game.GameContent = new GameObject("GameContent").transform;
			game.SnowmobileController = sled;
			game.StatsDisplay = stats;
			game.ChallengeVariableController = variables;
			game.GameStateAnimators = new List<Animator> { states };
			game.FollowsRider = new List<SimpleFollowObject>();
			sled.GameController = stats.Controller = variables.Controller = game;
			trickCash = new GameObject("TrickCash", typeof(Animator)).AddComponent<TrickCashUpdater>();
			trickCash.GameController = game;
			trickCash.TrickValueText = new GameObject("TrickValue").AddComponent<UnityEngine.UI.Text>();
			root.SetActive(true);
		});
		SceneManager.LoadScene("GameScene");
		Engine.Frames(3);
	}

	Collider2D Chassis
	{
		get { return sled.CurrentData.Chasis.GetComponent<Collider2D>(); }
	}

	// Holds the gas on the ground and lets go in the air, unless it spins the sled there (gas in
	// the air spins it back), until the run leaves play or the time is up.
	void Drive(float seconds, bool spinInAir)
	{
		for (int frame = 0; frame < seconds * 60 && game.State == GameSceneController.GameState.Play; frame++)
		{
			bool gas = spinInAir || sled.TrackTouchingGround;
			if (gas && !sled.ForwardButton.IsDown) sled.ForwardButton.OnPointerDown(new UnityEngine.EventSystems.PointerEventData(null));
			if (!gas && sled.ForwardButton.IsDown) sled.ForwardButton.OnPointerUp(new UnityEngine.EventSystems.PointerEventData(null));
			Engine.Frame();
		}
	}

	static void AnswerDialog(bool yes)
	{
		Engine.Frames(2);
		Dialog dialog = UnityEngine.Object.FindObjectsOfType<Dialog>().First(d => !d.Dismissed);
		if (yes) dialog.Yes(); else dialog.No();
		Engine.Seconds(1);
	}

	// The first run after the tutorial offers sign-in once; declining it counts as offered, so
	// the gear trial can come.
	[Fact]
	public void SignInIsOfferedOnceThenTheTrialCanCome()
	{
		UserFunnel.Initialize();
		StartGameScene(false);
		Assert.False(save.Trial.Ready());
		AnswerDialog(false);
		Assert.True(save.Tutorials.HasSeenTutorial(Tutorial.SignIn));
		save.GameData.Stats.GamesPlayedCount = 2;
		Assert.True(save.Trial.Ready());

		// Signed in, the offer is sign-out; the save fails, and declining to sign out anyway ends the flow.
		IdentityProviderFacebook.Instance.Login(null);
		ObleViaSaveManager.Instance.LinkAccount(IdentityProviderFacebook.Instance, null);
		save.GameData.Stats.GamesPlayedCount = 3; // progress not yet saved
		bool done = false;
		FacebookSigninDialogManager.DisplayFacebookDialog(save, MessageQueue.GameMessages, () => done = true);
		AnswerDialog(true);
		AnswerDialog(true);
		AnswerDialog(false);
		Assert.True(done);
		Assert.True(IdentityProviderFacebook.Instance.Authenticated);
		IdentityProviderFacebook.Instance.Logout(null);
	}

	// The level builds its first chunks from the node graph; driving on gas brings chunks in
	// ahead and drops them behind and passes a friend's record; a coin and a gas tank are collected,
	// a booster speeds the sled up, a snowman is broken; gas held in the air spins the sled until it
	// lands on its roof and crashes (the flips of that jump lost, not paid), and the run ends in game
	// over with the distance in the stats. The next run's tank runs dry while driving: the sled slows
	// down, stops and the run ends out of gas.
	[Fact]
	public void ARunDrivesCollectsAndEndsInACrash()
	{
		StartGameScene();
		Assert.True(UnityEngine.Object.FindObjectsOfType<ChunkGameObject>().Length >= 2);
		// A friend's score at Play Games, passed during the run.
		Rebar.GameServices.Authenticate();
		Prime31.PlayGameServices.Leaderboards["leaderboard_thief_river_falls"] = new List<Prime31.GPGScore> { new Prime31.GPGScore { displayName = "Ana", value = 150, isSocial = true } };
		new GameObject("RecordMarkers").AddComponent<RecordMarkerManager>();
		Engine.Frame();
		game.StartGame();
		Assert.Equal(GameSceneController.GameState.Play, game.State);
		// A flip in the first jump is landed with the sled (the bumps after it land none) and shown;
		// the result animation's event pays it.
		Currency coins = game.SaveGame.Currency.GetCurrency(CurrencyType.Premium);
		sled.TrickRider.Flipped();
		Engine.Seconds(2);
		Assert.Equal("+1", trickCash.TrickValueText.text);
		trickCash.SendMessage("AnimationFinished");
		Assert.Equal(1, coins.Balance);

		var destroyed = new List<ChunkGameObject>();
		NotificationCenter.DefaultCenter.AddObserver(n => destroyed.AddRange((List<ChunkGameObject>)n.UserInfo[ObleViaLevel.ChunksKey]), ObleViaLevel.ChunksDestroyedNotification);
		Drive(30, false);
		Vector2 position = sled.ChassisPhysics.position;
		Assert.True(position.x > 300, "the sled drove to " + position);
		// The run's stats follow the sled as it drives (challenges and quests on distance read them).
		Assert.True(game.SaveGame.Stats.LocalDistanceX > 300);
		Assert.NotEmpty(destroyed);
		Assert.True(UnityEngine.Object.FindObjectsOfType<ChunkGameObject>().Max(c => c.transform.position.x) > position.x);
		Assert.True(sled.FuelRemaining < sled.FuelCapacity);
		Assert.Equal(1, game.SaveGame.Stats.LocalFriendRecordBreaks);

		int before = coins.Balance;
		CatCash coin = UnityEngine.Object.FindObjectsOfType<CatCash>().First(c => !c.SuperCoin);
		Physics2D.DeliverTriggerEnter(coin.gameObject, Chassis);
		Assert.Equal(before + 1, coins.Balance);
		Physics2D.DeliverTriggerEnter(UnityEngine.Object.FindObjectOfType<GasTank>().gameObject, Chassis);
		Assert.Equal(sled.FuelCapacity, sled.FuelRemaining);
		Vector2 velocity = sled.ChassisPhysics.velocity;
		Physics2D.DeliverTriggerEnter(UnityEngine.Object.FindObjectOfType<Booster>().gameObject, Chassis);
		Assert.Equal(velocity * 1.5f, sled.ChassisPhysics.velocity);

		SnowmanRootPart snowman = UnityEngine.Object.FindObjectsOfType<SnowmanRootPart>().First();
		Physics2D.DeliverCollisionEnter(snowman.gameObject, new Collision2D(Chassis, snowman.GetComponent<Collider2D>(), Vector2.right * 10));
		Assert.Equal(1, game.SaveGame.Stats.LocalSnowmenDestroyed);

		var over = new List<Notification>();
		NotificationCenter.DefaultCenter.AddObserver(over.Add, GameSceneController.GameOverNotification);
		var landedFrames = new List<int>();
		int flips = 0, lost = 0;
		NotificationCenter.DefaultCenter.AddObserver(n => { landedFrames.Add(Time.frameCount); flips = 0; }, Trickster.TrickLandedNotification);
		NotificationCenter.DefaultCenter.AddObserver(n => flips++, Trickster.FlippedNotification);
		NotificationCenter.DefaultCenter.AddObserver(n => lost++, Trickster.TrickNotLandedNotification);
		// The jumps come wherever the random hills put them: give it up to a minute.
		Drive(60, true);
		Assert.Equal(GameSceneController.GameState.Crash, game.State);
		// A landing on the roof is a crash, not a landing: the flips of its jump are lost, not paid.
		Assert.DoesNotContain(Time.frameCount, landedFrames);
		Assert.Equal(flips > 0 ? 1 : 0, lost);
		Engine.Seconds(2);
		Assert.Equal(GameSceneController.GameState.GameOver, game.State);
		Assert.True(game.SaveGame.Stats.Data.DistanceX > 300);
		Assert.Equal(game.StatsDisplay.FarthestX, (int)game.SaveGame.Stats.CurrentLocationStats.FarthestX);
		// Game over hands the run's score on (to the recording's metadata): a first run is a high score.
		Assert.Equal(game.StatsDisplay.FarthestX, over.Single().UserInfo[GameSceneController.ScoreKey]);
		Assert.Equal(true, over.Single().UserInfo[GameSceneController.IsHighScoreKey]);

		SceneManager.LoadScene("GameScene");
		Engine.Frames(3);
		game.StartGame();
		// The tank runs dry after five seconds of gas; the sled coasts on until it stops.
		GameplayConfigurationConstants.Instance.SledGasUsageWhileThrottling = 20;
		Drive(300, false);
		GameplayConfigurationConstants.Instance.SledGasUsageWhileThrottling = 1;
		Assert.Equal(GameSceneController.GameState.OutOfGas, game.State);
		// At rest it lies on its track and ski, where a refill's gas drives it on.
		Assert.True(sled.TrackTouchingGround);
		Assert.True(game.StatsDisplay.FarthestX > 50);
		Engine.Seconds(2);
		AnswerDialog(false);
		Assert.Equal(GameSceneController.GameState.GameOver, game.State);
	}

	// A finger touches the gas and moves up by 400 pixels over 10 frames (a swipe); it stays down.
	// A chunk dropped behind the sled takes the meshes built for it along.
	[Fact]
	public void ADroppedChunkDestroysItsMeshes()
	{
		StartGameScene();
		List<Mesh> meshes = UnityEngine.Object.FindObjectsOfType<ChunkGameObject>().SelectMany(c => c.GetComponentsInChildren<MeshFilter>()).Select(f => f.sharedMesh).ToList();
		Assert.NotEmpty(meshes);
		game.StartGame();
		Drive(30, false);
		Assert.Contains(meshes, m => m == null);
	}

	// The other thumb holds the brake (the gas's sibling, as the host builds them) while a slower
	// swipe on the gas is made in the air: the swipe is seen once and holds a trick.
	[Fact]
	public void ASwipeInTheAirHoldsATrickWhileTheBrakeIsHeld()
	{
		StartGameScene();
		sled.ReverseButton = new GameObject("Brake").AddComponent<ContinuousSwipe>();
		sled.ReverseButton.transform.SetParent(sled.transform);
		game.StartGame();
		Engine.Seconds(2);
		int started = 0;
		NotificationCenter.DefaultCenter.AddObserver(n => started++, ContinuousSwipe.SwipeStartNotification);
		sled.ChassisPhysics.position += Vector2.up * 8;
		sled.ChassisPhysics.velocity = Vector2.zero;
		Engine.Frames(5);
		sled.ReverseButton.OnPointerDown(new UnityEngine.EventSystems.PointerEventData(null) { pointerId = 1 });
		sled.ForwardButton.OnPointerDown(new UnityEngine.EventSystems.PointerEventData(null));
		for (int i = 0; i <= 20; i++)
		{
			Engine.Touches(new Touch { fingerId = 1 }, new Touch { position = new Vector2(0, 20 * i) });
			Engine.Frame();
			sled.ChassisPhysics.angularVelocity = 0;
		}
		Assert.Equal(1, started);
		Assert.True(sled.TrickRider.IsTricking);
	}

	void SwipeGas()
	{
		sled.ForwardButton.OnPointerDown(new UnityEngine.EventSystems.PointerEventData(null));
		for (int i = 0; i <= 10; i++)
		{
			Engine.Touches(new Touch { position = new Vector2(0, 40 * i) });
			Engine.Frame();
		}
	}

	// A swipe on the ground holds no trick; one in the air holds a trick whose value grows
	// while held (10 a second). Still held at touchdown, it ends there and is landed; the
	// display's animation event pays it.
	[Fact]
	public void AHeldTrickIsPaidAtTheLanding()
	{
		StartGameScene();
		game.StartGame();
		Engine.Seconds(2);
		Currency coins = game.SaveGame.Currency.GetCurrency(CurrencyType.Premium);
		SwipeGas();
		Engine.Seconds(0.5f);
		Assert.False(sled.TrickRider.IsTricking);
		sled.ForwardButton.OnPointerUp(new UnityEngine.EventSystems.PointerEventData(null));
		Engine.Seconds(2);

		int landed = 0;
		NotificationCenter.DefaultCenter.AddObserver(n => landed++, Trickster.TrickLandedNotification);
		sled.ChassisPhysics.position += Vector2.up * 8;
		sled.ChassisPhysics.velocity = Vector2.zero;
		Engine.Frames(5);
		SwipeGas();
		// The rider holds the sled level, so that it lands on its track.
		var shown = new List<string>();
		for (int frame = 0; frame < 180 && landed == 0; frame++)
		{
			shown.Add(trickCash.TrickValueText.text);
			Engine.Frame();
			sled.ChassisPhysics.angularVelocity = 0;
		}
		Assert.Equal(1, landed);
		Assert.False(sled.TrickRider.IsTricking);
		Assert.True(int.Parse(shown.Last()) > int.Parse(shown.First()), string.Join(" ", shown));
		int paid = int.Parse(trickCash.TrickValueText.text);
		Assert.True(paid > 0);
		trickCash.SendMessage("AnimationFinished");
		Assert.Equal(paid, coins.Balance);
	}

	// The first empty tank offers a refill; a video that is not watched to the end offers it
	// for coins, which pays and lets the run go on. The next empty tank ends the run.
	[Fact]
	public void AnEmptyTankIsRefilledOnceForCoins()
	{
		StartGameScene();
		game.StartGame();
		Currency coins = game.SaveGame.Currency.GetCurrency(CurrencyType.Premium);
		coins.AwardInGame(150, "test");
		int before = coins.Balance;
		GameplayConfigurationConstants.Instance.SledGasUsageWhileIdling = 1000;
		sled.ChassisPhysics.velocity = new Vector2(0.3f, 0);
		Engine.Seconds(3);
		Assert.Equal(GameSceneController.GameState.OutOfGas, game.State);
		// While the offer waits, the sled stays where it stopped.
		float stoppedAt = sled.ChassisPhysics.position.x;
		Engine.Seconds(5);
		Assert.Equal(stoppedAt, sled.ChassisPhysics.position.x);

		Assert.NotNull(Rebar.Sauron.Sauron.Instance);
		Advertisement.Ready = true;
		Advertisement.NextResult = ShowResult.Skipped;
		AnswerDialog(true);
		GameplayConfigurationConstants.Instance.SledGasUsageWhileIdling = 0;
		AnswerDialog(true);
		Assert.Equal(GameSceneController.GameState.Play, game.State);
		Assert.Equal(sled.FuelCapacity, sled.FuelRemaining);
		Assert.Equal(before - 100, coins.Balance);

		GameplayConfigurationConstants.Instance.SledGasUsageWhileIdling = 1000;
		Engine.Seconds(3);
		Assert.Equal(GameSceneController.GameState.GameOver, game.State);
		GameplayConfigurationConstants.Instance.SledGasUsageWhileIdling = 0.5f;
		Advertisement.NextResult = ShowResult.Finished;
	}

	static NodeConnection Connect(GameObject graph, NodeData source, string sourceMember, NodeData destination, string destinationMember)
	{
		NodeConnection connection = graph.AddComponent<NodeConnection>();
		connection.SourceData = source;
		connection.SourceMember = sourceMember;
		connection.DestinationData = destination;
		connection.DestinationMember = destinationMember;
		return connection;
	}

	// The rule the terrain rests on: evaluating a node first evaluates the nodes feeding it and
	// copies each source member into its destination, then evaluates the nodes it holds (a level's
	// land pieces); UpdateNodes draws the next values, and a seeded reset repeats them.
	[Fact]
	public void TheNodeGraphFeedsInputsBeforeTheyAreRead()
	{
		Engine.Reset();
		GameObject graph = new GameObject("Graph");
		NodePrefab prefab = graph.AddComponent<NodePrefab>();
		RandomNumberNodeData random = new GameObject("Random").AddComponent<RandomNumberNodeData>();
		random.MinFloat = 1;
		random.MaxFloat = 2;
		AdditionNodeData sum = new GameObject("Sum").AddComponent<AdditionNodeData>();
		sum.FloatB = 10;
		LandNodeData land = new GameObject("Land").AddComponent<LandNodeData>();
		LevelGeneratorNodeData level = new GameObject("Level").AddComponent<LevelGeneratorNodeData>();
		level.LandData = new NodeData[] { land };
		foreach (NodeData node in new NodeData[] { random, sum, land, level })
			node.transform.SetParent(graph.transform);
		Connect(graph, sum, "FloatResult", land, "TextureScaleX");
		Connect(graph, random, "RandomFloat", sum, "FloatA");

		NodeEvaluator evaluator = new NodeEvaluator(prefab);
		evaluator.ResetNodes(new System.Random(3));
		evaluator.Evaluate(level);
		float first = land.TextureScaleX;
		Assert.Equal(random.RandomFloat + 10, first);
		Assert.InRange(first, 11, 12);

		evaluator.UpdateNodes();
		evaluator.Evaluate(level);
		Assert.NotEqual(first, land.TextureScaleX);
		Assert.Equal(random.RandomFloat + 10, land.TextureScaleX);

		evaluator.ResetNodes(new System.Random(3));
		evaluator.Evaluate(level);
		Assert.Equal(first, land.TextureScaleX);
	}
}
