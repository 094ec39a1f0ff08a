// The engine stand-in: plain replacements for Unity's SceneManagement. A scene is built by a builder that
// the host registers for its name (Engine.RegisterScene); loading takes effect at the start of the next frame.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode
	{
		Single = 0,
		Additive = 1
	}

	public struct Scene : IEquatable<Scene>
	{
		readonly int m_Handle;

		internal Scene(int handle) { m_Handle = handle; }

		internal int handle { get { return m_Handle; } }

		public string name { get { return Engine.SceneName(m_Handle); } }
		public string path { get { return name; } }
		public int buildIndex { get { return Engine.SceneBuildIndex(m_Handle); } }
		public bool isLoaded { get { return Engine.SceneLoaded(m_Handle); } }
		public int rootCount { get { return GetRootGameObjects().Length; } }

		public bool IsValid() { return m_Handle != 0 && Engine.SceneLoaded(m_Handle); }

		public GameObject[] GetRootGameObjects()
		{
			List<GameObject> list = new List<GameObject>();
			foreach (GameObject go in Engine.Roots())
				if (go.m_Scene == m_Handle) list.Add(go);
			return list.ToArray();
		}

		public static bool operator ==(Scene a, Scene b) { return a.m_Handle == b.m_Handle; }
		public static bool operator !=(Scene a, Scene b) { return a.m_Handle != b.m_Handle; }
		public bool Equals(Scene other) { return m_Handle == other.m_Handle; }
		public override bool Equals(object other) { return other is Scene && Equals((Scene)other); }
		public override int GetHashCode() { return m_Handle; }
	}

	public static class SceneManager
	{
		public static event Action<Scene, LoadSceneMode> sceneLoaded;
		public static event Action<Scene> sceneUnloaded;
		public static event Action<Scene, Scene> activeSceneChanged;

		internal static void RaiseLoaded(Scene s, LoadSceneMode mode) { if (sceneLoaded != null) sceneLoaded(s, mode); }
		internal static void RaiseUnloaded(Scene s) { if (sceneUnloaded != null) sceneUnloaded(s); }
		internal static void RaiseActiveChanged(Scene a, Scene b) { if (activeSceneChanged != null) activeSceneChanged(a, b); }

		internal static void ClearEvents()
		{
			sceneLoaded = null;
			sceneUnloaded = null;
			activeSceneChanged = null;
		}

		public static int sceneCount { get { return Engine.LoadedSceneCount(); } }
		public static int sceneCountInBuildSettings { get { return Engine.s_SceneOrder.Count; } }

		public static Scene GetActiveScene() { return new Scene(Engine.s_ActiveScene); }
		public static bool SetActiveScene(Scene scene) { return Engine.SetActiveScene(scene.handle); }
		public static Scene GetSceneAt(int index) { return new Scene(Engine.LoadedSceneAt(index)); }
		public static Scene GetSceneByName(string name) { return new Scene(Engine.LoadedSceneByName(name)); }

		public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
		public static void LoadScene(int sceneBuildIndex) { LoadScene(sceneBuildIndex, LoadSceneMode.Single); }
		public static void LoadScene(string sceneName, LoadSceneMode mode) { Engine.QueueSceneLoad(sceneName, mode); }
		public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) { Engine.QueueSceneLoad(Engine.SceneNameAt(sceneBuildIndex), mode); }

		public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(sceneName, LoadSceneMode.Single); }
		public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) { return LoadSceneAsync(Engine.SceneNameAt(sceneBuildIndex), LoadSceneMode.Single); }
		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) { return Engine.QueueSceneLoad(sceneName, mode); }
		public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode) { return Engine.QueueSceneLoad(Engine.SceneNameAt(sceneBuildIndex), mode); }

		public static AsyncOperation UnloadSceneAsync(string sceneName) { return Engine.UnloadScene(Engine.LoadedSceneByName(sceneName)); }
		public static AsyncOperation UnloadSceneAsync(Scene scene) { return Engine.UnloadScene(scene.handle); }
	}
}
