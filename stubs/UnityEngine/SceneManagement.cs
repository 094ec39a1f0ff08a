// The engine stand-in: plain replacements for Unity's SceneManagement. A scene is built by a builder that
// the host registers for its name (Engine.RegisterScene); loading takes effect at the start of the next frame.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode
	{
		Single = 0
	}

	public struct Scene : IEquatable<Scene>
	{
		readonly int m_Handle;

		internal Scene(int handle) { m_Handle = handle; }

		public string name { get { return Engine.SceneName(m_Handle); } }

		public GameObject[] GetRootGameObjects()
		{
			List<GameObject> list = new List<GameObject>();
			foreach (GameObject go in Engine.Roots())
				if (go.m_Scene == m_Handle) list.Add(go);
			return list.ToArray();
		}

		public bool Equals(Scene other) { return m_Handle == other.m_Handle; }
		public override bool Equals(object other) { return other is Scene && Equals((Scene)other); }
		public override int GetHashCode() { return m_Handle; }
	}

	public static class SceneManager
	{
		public static Scene GetActiveScene() { return new Scene(Engine.s_ActiveScene); }

		public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
		public static void LoadScene(string sceneName, LoadSceneMode mode) { Engine.QueueSceneLoad(sceneName, mode); }

		public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(sceneName, LoadSceneMode.Single); }
		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) { return Engine.QueueSceneLoad(sceneName, mode); }
	}
}
