using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

// The engine stand-in is one static world: tests that use it must not run at the same time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class EngineTests
{
	public class Probe : MonoBehaviour
	{
		public static List<string> Log = new List<string>();
		public Probe other;
		public Transform outside;
		[SerializeField] int hits;
		public int Hits { get { return hits; } set { hits = value; } }

		void Awake() { Log.Add("Awake"); }
		void OnEnable() { Log.Add("OnEnable"); }
		void Start() { Log.Add("Start"); }
		void Update() { Log.Add("Update"); }
		void OnDisable() { Log.Add("OnDisable"); }
		void OnDestroy() { Log.Add("OnDestroy"); }
		void Tick() { hits++; }

		public IEnumerator CountAfter(float seconds)
		{
			yield return new WaitForSeconds(seconds);
			hits++;
		}
	}

	static string TempDir(string name)
	{
		string dir = Path.Combine(Path.GetTempPath(), "engine-tests-" + name + "-" + System.Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		return dir;
	}

	[Fact]
	public void LifecycleRunsInUnityOrderAndDestroyedObjectsEqualNull()
	{
		Engine.Reset();
		Probe.Log.Clear();
		GameObject go = new GameObject("probe");
		Probe p = go.AddComponent<Probe>();
		Assert.Equal(new[] { "Awake", "OnEnable" }, Probe.Log);
		Engine.Frame();
		Assert.Equal(new[] { "Awake", "OnEnable", "Start", "Update" }, Probe.Log);
		go.SetActive(false);
		Engine.Frame();
		go.SetActive(true);
		Probe.Log.Clear();
		Object.Destroy(go);
		Assert.True(p != null);
		Engine.Frame();
		Assert.Equal(new[] { "Update", "OnDisable", "OnDestroy" }, Probe.Log);
		Assert.True(p == null);
		Assert.False(go);
	}

	[Fact]
	public void CoroutinesWaitScaledSecondsAndInvokeRepeats()
	{
		Engine.Reset();
		Probe p = new GameObject().AddComponent<Probe>();
		p.StartCoroutine(p.CountAfter(0.5f));
		Engine.Seconds(0.4f);
		Assert.Equal(0, p.Hits);
		Time.timeScale = 0.5f;
		Engine.Seconds(0.2f, 0.05f);
		Assert.Equal(1, p.Hits);
		Time.timeScale = 1f;
		p.InvokeRepeating("Tick", 0.1f, 0.1f);
		Engine.Seconds(0.35f, 0.05f);
		Assert.Equal(4, p.Hits);
		p.gameObject.SetActive(false);
		p.StartCoroutine(p.CountAfter(0f));
		Assert.Equal(4, p.Hits);
	}

	[Fact]
	public void InstantiateCopiesTheTreeAndRemapsInnerReferences()
	{
		Engine.Reset();
		Transform outside = new GameObject("outside").transform;
		GameObject root = new GameObject("root");
		Probe a = root.AddComponent<Probe>();
		Probe b = new GameObject("child").AddComponent<Probe>();
		b.transform.SetParent(root.transform);
		a.other = b;
		a.outside = outside;
		a.Hits = 3;
		Probe.Log.Clear();
		Probe copy = Object.Instantiate(a);
		Assert.Equal(new[] { "Awake", "OnEnable", "Awake", "OnEnable" }, Probe.Log);
		Assert.Equal("root(Clone)", copy.name);
		Assert.Equal(3, copy.Hits);
		Assert.NotSame(b, copy.other);
		Assert.Same(copy.transform.GetChild(0), copy.other.transform);
		Assert.Same(outside, copy.outside);
	}

	[Fact]
	public void LoadingASceneReplacesAllButDontDestroyOnLoadRoots()
	{
		Engine.Reset();
		Engine.RegisterScene("A", () => new GameObject("a").AddComponent<Probe>());
		Engine.RegisterScene("B", () => new GameObject("b").AddComponent<Probe>());
		Engine.LoadScene("A");
		GameObject kept = new GameObject("kept");
		Object.DontDestroyOnLoad(kept);
		Probe.Log.Clear();
		UnityEngine.SceneManagement.SceneManager.LoadScene("B");
		Assert.NotNull(GameObject.Find("a"));
		Engine.Frame();
		Assert.Null(GameObject.Find("a"));
		Assert.True(kept);
		Assert.Equal("B", GameObject.Find("b").scene.name);
		Assert.Equal(new[] { "OnDisable", "OnDestroy", "Awake", "OnEnable", "Start", "Update" }, Probe.Log);
	}

	[Fact]
	public void PlayerPrefsSurviveARestartWithTheSameDataFolder()
	{
		Engine.DataPath = TempDir("prefs");
		Engine.Reset();
		PlayerPrefs.SetInt("coins", 12);
		PlayerPrefs.SetString("name", "a\tb");
		Engine.Reset();
		Assert.Equal(12, PlayerPrefs.GetInt("coins"));
		Assert.Equal("a\tb", PlayerPrefs.GetString("name"));
		Engine.DataPath = TempDir("prefs-other");
		Assert.False(PlayerPrefs.HasKey("coins"));
	}

	[Fact]
	public void PrefabLoadsFromResourcesAndInstantiates()
	{
		string dir = TempDir("resources"), old = Engine.ResourcesPath;
		Engine.ResourcesPath = dir;
		Engine.Reset();
		try
		{
			Directory.CreateDirectory(Path.Combine(dir, "Things"));
			File.WriteAllText(Path.Combine(dir, "Things", "Pair" + Prefab.Extension), @"{
				""components"": [ { ""type"": ""Probe"", ""fields"": { ""hits"": 2, ""other"": { ""ref"": ""Inner"" } } } ],
				""children"": [ { ""name"": ""Inner"", ""position"": [1, 2, 0], ""components"": [ { ""type"": ""Probe"" } ] } ] }");
			Probe.Log.Clear();
			GameObject prefab = Resources.Load<GameObject>("Things/Pair");
			Assert.Empty(Probe.Log);
			Probe p = Object.Instantiate(prefab).GetComponent<Probe>();
			Assert.Equal("Pair(Clone)", p.name);
			Assert.Equal(2, p.Hits);
			Assert.Equal(new Vector3(1, 2, 0), p.other.transform.position);
			Assert.True(p.other.isActiveAndEnabled);
			Assert.Null(Resources.Load<GameObject>("Things/None"));
		}
		finally
		{
			Engine.ResourcesPath = old;
		}
	}
}
