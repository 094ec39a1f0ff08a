// The engine stand-in: the part of Unity that runs the game. Not a Unity API: the host and the tests
// drive it (Reset, Frame, RegisterScene, Pause, Focus, Quit, the data folder, input); the rest of the
// stand-in uses its internal members (lifecycle by reflection, coroutines, Invoke, destroy, scenes).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class Engine
	{
		// ---- host settings ----

		static string s_DataPath = DefaultDataPath();

		// Application.persistentDataPath; PlayerPrefs live in a file there. Default: a new folder under the temp dir
		// for each run of the program (so tests start clean); a host that keeps data across restarts sets it.
		public static string DataPath
		{
			get { return s_DataPath; }
			set { PlayerPrefs.Flush(); s_DataPath = value; PlayerPrefs.Unload(); }
		}

		// Where Resources.Load reads from: the folder Resources next to the running program.
		public static string ResourcesPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "Resources");

		public static TextWriter LogWriter { get; set; } = Console.Out;
		public static string Version { get; set; } = "1.0";
		public static string BundleIdentifier { get; set; } = "com.standin.game";
		public static string DeviceId { get; set; } = "standin-device-0001";
		public static NetworkReachability Reachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
		public static int ScreenWidth { get; set; } = 1080;
		public static int ScreenHeight { get; set; } = 1920;
		public static float ScreenDpi { get; set; } = 420f;

		// What the code asked of the device: Application.OpenURL calls and Application.Quit.
		public static List<string> OpenedURLs { get; } = new List<string>();
		public static bool QuitRequested { get; set; }

		static string DefaultDataPath()
		{
			return Path.Combine(Path.GetTempPath(), "standin-data", Environment.ProcessId + "-" + Guid.NewGuid().ToString("N").Substring(0, 8));
		}

		// ---- hooks for the rest of the stand-in ----

		// Called once per fixed step after FixedUpdate (Rigidbody2D moves its bodies here).
		internal static event Action PhysicsStep;

		// If set, called once per frame instead of CallOnGUI() (IMGUI wraps the OnGUI pass with it).
		internal static Action GUIFrame;

		// Called by Reset, for the rest of the stand-in to clear its own state.
		internal static event Action Resetting;

		// ---- the world ----

		static readonly List<GameObject> s_Objects = new List<GameObject>();
		static readonly List<GameObject> s_Roots = new List<GameObject>();
		static readonly List<Behaviour> s_Behaviours = new List<Behaviour>();
		static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
		static readonly List<InvokeEntry> s_Invokes = new List<InvokeEntry>();
		static readonly List<KeyValuePair<Object, float>> s_DestroyQueue = new List<KeyValuePair<Object, float>>();
		static readonly List<Behaviour> s_Deferred = new List<Behaviour>();
		static readonly HashSet<Behaviour> s_DeferredSet = new HashSet<Behaviour>();
		static int s_DeferDepth;
		static float s_FixedAccumulator;

		class InvokeEntry
		{
			public MonoBehaviour owner;
			public string method;
			public float time;
			public float repeat;
		}

		// A fresh world: every object, coroutine, Invoke and scene is dropped (no messages are sent), time starts
		// again at 0, input and recorded requests are cleared. PlayerPrefs are saved and read again from DataPath.
		public static void Reset()
		{
			PlayerPrefs.Flush();
			foreach (GameObject go in s_Objects)
			{
				go.m_Destroyed = true;
				foreach (Component c in go.m_Components) c.m_Destroyed = true;
			}
			s_Objects.Clear();
			s_Roots.Clear();
			s_Behaviours.Clear();
			s_Coroutines.Clear();
			s_Invokes.Clear();
			s_DestroyQueue.Clear();
			s_Deferred.Clear();
			s_DeferredSet.Clear();
			s_DeferDepth = 0;
			s_FixedAccumulator = 0f;
			s_Builders.Clear();
			s_Scenes.Clear();
			s_PendingLoads.Clear();
			s_NextSceneHandle = 1;
			s_ActiveScene = NewScene("");
			Time.Reset();
			Input.Clear();
			OpenedURLs.Clear();
			QuitRequested = false;
			Resources.Clear();
			PlayerPrefs.Unload();
			Action r = Resetting;
			if (r != null) r();
		}

		// ---- frames ----

		// One frame: scene loads, Start, FixedUpdate (with the physics step), Update, Invoke, coroutines,
		// LateUpdate, OnGUI, WaitForEndOfFrame, then the objects destroyed in the frame go.
		public static void Frame(float deltaTime = 1f / 60f)
		{
			Time.Advance(deltaTime);
			ProcessSceneLoads();
			CallStart();

			s_FixedAccumulator += Time.s_DeltaTime;
			while (s_FixedAccumulator >= Time.fixedDeltaTime && Time.fixedDeltaTime > 0f)
			{
				s_FixedAccumulator -= Time.fixedDeltaTime;
				Time.s_FixedTime += Time.fixedDeltaTime;
				Time.s_InFixedStep = true;
				try
				{
					CallAll("FixedUpdate");
					Action step = PhysicsStep;
					if (step != null) step();
					ResumeCoroutines(typeof(WaitForFixedUpdate));
				}
				finally
				{
					Time.s_InFixedStep = false;
				}
			}

			CallAll("Update");
			RunInvokes();
			ResumeCoroutines(null);
			CallAll("LateUpdate");
			if (GUIFrame != null) GUIFrame(); else CallOnGUI();
			ResumeCoroutines(typeof(WaitForEndOfFrame));
			ProcessDestroyQueue();
			Input.Clear();
			s_Behaviours.RemoveAll(b => b.m_Destroyed);
			s_Objects.RemoveAll(g => g.m_Destroyed);
			PlayerPrefs.Flush();
		}

		public static void Frames(int n, float deltaTime = 1f / 60f)
		{
			for (int i = 0; i < n; i++) Frame(deltaTime);
		}

		// Runs frames until the scaled time has moved on by the given seconds (it stops early if time stands:
		// Time.timeScale 0).
		public static void Seconds(float seconds, float deltaTime = 1f / 60f)
		{
			float end = Time.s_Time + seconds;
			while (Time.s_Time < end - 1e-5f && Time.timeScale > 0f) Frame(deltaTime);
		}

		// Calls OnGUI on the running behaviours that have it (one IMGUI pass).
		internal static void CallOnGUI() { CallAll("OnGUI"); }

		// ---- input given by the host or a test, seen during the next frame ----

		public static void KeyUp(KeyCode key) { Input.s_KeysUp.Add(key); }
		public static void Touches(params Touch[] touches) { Input.s_Touches = touches; }

		// ---- application messages ----

		public static void Pause(bool paused) { Broadcast("OnApplicationPause", paused); }

		public static void Focus(bool focused)
		{
			Broadcast("OnApplicationFocus", focused);
		}

		// Quits as Unity does: OnApplicationQuit to every behaviour, then every object is destroyed; prefs are saved.
		public static void Quit()
		{
			Broadcast("OnApplicationQuit", null);
			foreach (GameObject go in s_Roots.ToArray()) DestroyNow(go);
			PlayerPrefs.Save();
		}

		static void Broadcast(string message, object arg)
		{
			foreach (Behaviour b in s_Behaviours.ToArray())
				if (!b.m_Destroyed && b.m_Awoken && b.m_GameObject.activeInHierarchy && b is MonoBehaviour)
					CallMessage(b, message, arg);
		}

		// ---- messages by reflection ----

		static readonly Dictionary<Type, Dictionary<string, MethodInfo[]>> s_Methods = new Dictionary<Type, Dictionary<string, MethodInfo[]>>();

		// The instance methods of that name (any access) on the type and its bases, most derived first.
		static MethodInfo[] Methods(Type type, string name)
		{
			Dictionary<string, MethodInfo[]> byName;
			if (!s_Methods.TryGetValue(type, out byName)) s_Methods[type] = byName = new Dictionary<string, MethodInfo[]>();
			MethodInfo[] found;
			if (byName.TryGetValue(name, out found)) return found;
			List<MethodInfo> list = new List<MethodInfo>();
			for (Type t = type; t != null && t != typeof(Object); t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition) list.Add(m);
			return byName[name] = list.ToArray();
		}

		static MethodInfo Pick(Type type, string name, bool withArg)
		{
			MethodInfo[] ms = Methods(type, name);
			foreach (MethodInfo m in ms)
				if ((m.GetParameters().Length == 1) == withArg) return m;
			return ms.Length > 0 ? ms[0] : null;
		}

		// A Unity message: without an argument only a method without parameters answers; with one, the
		// one-parameter form first, else the form without.
		static MethodInfo PickMessage(Type type, string name, bool withArg)
		{
			MethodInfo none = null;
			foreach (MethodInfo m in Methods(type, name))
			{
				int n = m.GetParameters().Length;
				if (n == 1 && withArg) return m;
				if (n == 0 && none == null) none = m;
			}
			return none;
		}

		internal static bool HasMethod(object target, string name) { return Methods(target.GetType(), name).Length > 0; }

		// Calls a method by name as SendMessage/Invoke do: the one-parameter form gets the value, the other none.
		// Exceptions are logged, as Unity logs them, and the caller goes on. found tells if there was a method.
		internal static object CallMethod(object target, string name, object arg, bool logMissing)
		{
			MethodInfo m = Pick(target.GetType(), name, arg != null);
			if (m == null)
			{
				if (logMissing) Debug.LogError("Trying to call method " + target.GetType().Name + "." + name + " that does not exist");
				return null;
			}
			return Invoke(target, m, arg);
		}

		static object Invoke(object target, MethodInfo m, object arg)
		{
			try
			{
				ParameterInfo[] ps = m.GetParameters();
				object[] args = ps.Length == 0 ? null : new object[] { arg ?? DefaultOf(ps[0].ParameterType) };
				return m.Invoke(target, args);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
				return null;
			}
			catch (ArgumentException e)
			{
				Debug.LogError("Failed to call function " + m.Name + " of class " + target.GetType().Name + ": " + e.Message);
				return null;
			}
		}

		static object DefaultOf(Type t) { return t.IsValueType ? Activator.CreateInstance(t) : null; }

		// A Unity message: a coroutine if the method returns IEnumerator (Start, OnApplicationPause ...).
		static void CallMessage(Behaviour b, string name, object arg)
		{
			MethodInfo m = PickMessage(b.GetType(), name, arg != null);
			if (m == null) return;
			StartIfCoroutine(b, Invoke(b, m, arg));
		}

		// Unity runs a message, SendMessage or Invoke target that returns IEnumerator as a coroutine.
		static void StartIfCoroutine(object target, object result)
		{
			IEnumerator routine = result as IEnumerator;
			MonoBehaviour mb = target as MonoBehaviour;
			if (routine != null && mb != null) StartCoroutine(mb, routine);
		}

		internal static bool SendMessage(GameObject go, string name, object arg)
		{
			bool any = false;
			foreach (Component c in go.m_Components.ToArray())
			{
				if (c.m_Destroyed || !(c is MonoBehaviour)) continue;
				MethodInfo m = Pick(c.GetType(), name, arg != null);
				if (m == null) continue;
				any = true;
				StartIfCoroutine(c, Invoke(c, m, arg));
			}
			return any;
		}

		// A frame message to every running behaviour that has had its Start.
		static void CallAll(string message)
		{
			Behaviour[] list = s_Behaviours.ToArray();
			foreach (Behaviour b in list)
				if (b.m_Running && b.m_Started && !b.m_Destroyed && PickMessage(b.GetType(), message, false) != null)
					CallMessage(b, message, null);
		}

		static void CallStart()
		{
			foreach (Behaviour b in s_Behaviours.ToArray())
			{
				if (!b.m_Running || b.m_Started || b.m_Destroyed) continue;
				b.m_Started = true;
				CallMessage(b, "Start", null);
			}
		}

		// ---- objects and components ----

		internal static void Register(GameObject go)
		{
			if (go.m_Template) return;
			s_Objects.Add(go);
			s_Roots.Add(go);
			go.m_Scene = s_BuildingScene != 0 ? s_BuildingScene : s_ActiveScene;
		}

		internal static IEnumerable<GameObject> Objects()
		{
			foreach (GameObject go in s_Objects.ToArray())
				if (!go.m_Destroyed) yield return go;
		}

		internal static IEnumerable<GameObject> Roots()
		{
			return s_Roots.ToArray();
		}

		// Every live root object of every loaded scene and of DontDestroyOnLoad, in creation order (for the host).
		public static GameObject[] RootObjects()
		{
			return s_Roots.FindAll(g => !g.m_Destroyed).ToArray();
		}

		internal static void RootChanged(GameObject go, bool isRoot)
		{
			if (go.m_Template || go.m_Destroyed) return;
			if (isRoot) { if (!s_Roots.Contains(go)) s_Roots.Add(go); }
			else s_Roots.Remove(go);
		}

		internal static IEnumerable<Object> FindObjects(Type type)
		{
			bool wantObject = type == typeof(GameObject) || type == typeof(Object);
			foreach (GameObject go in Objects())
			{
				if (!go.activeInHierarchy) continue;
				if (wantObject) yield return go;
				foreach (Component c in go.m_Components.ToArray())
					if (!c.m_Destroyed && type.IsInstanceOfType(c)) yield return c;
			}
		}

		internal static Component AddComponent(GameObject go, Type type)
		{
			if (!Object.IsAlive(go)) throw new NullReferenceException("AddComponent on a destroyed GameObject");
			if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
			{
				Debug.LogError("AddComponent asking for invalid type " + type);
				return null;
			}
			if (type == typeof(Transform)) return go.transform;
			if (type == typeof(RectTransform)) return MakeRectTransform(go);
			if (type.IsDefined(typeof(DisallowMultipleComponent), true) && go.GetComponent(type) != null) return null;
			foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
				if (go.GetComponent(rc.m_Type0) == null) AddComponent(go, rc.m_Type0);
			Component c = AddComponentRaw(go, type);
			Serializer.FillDefaults(c);
			Behaviour b = c as Behaviour;
			if (b != null && !go.m_Template && !s_DeferredSet.Contains(b)) UpdateState(b);
			return c;
		}

		// Creates the component and attaches it; while a batch is deferred its messages wait for EndDefer.
		internal static Component AddComponentRaw(GameObject go, Type type)
		{
			Component c = (Component)Activator.CreateInstance(type, true);
			c.m_GameObject = go;
			go.m_Components.Add(c);
			Behaviour b = c as Behaviour;
			if (b != null && !go.m_Template)
			{
				s_Behaviours.Add(b);
				if (s_DeferDepth > 0) { s_Deferred.Add(b); s_DeferredSet.Add(b); }
			}
			return c;
		}

		internal static RectTransform MakeRectTransform(GameObject go)
		{
			Transform old = go.transform;
			RectTransform rt = old as RectTransform;
			if (rt != null) return rt;
			rt = new RectTransform();
			rt.m_GameObject = go;
			rt.m_LocalPosition = old.m_LocalPosition;
			rt.m_LocalRotation = old.m_LocalRotation;
			rt.m_LocalScale = old.m_LocalScale;
			rt.m_Parent = old.m_Parent;
			if (old.m_Parent != null) old.m_Parent.m_Children[old.m_Parent.m_Children.IndexOf(old)] = rt;
			foreach (Transform child in old.m_Children)
			{
				child.m_Parent = rt;
				rt.m_Children.Add(child);
			}
			old.m_Children.Clear();
			old.m_Destroyed = true;
			go.m_Components[0] = rt;
			return rt;
		}

		// Batches (scene building, Instantiate): components added inside get Awake/OnEnable at EndDefer, in order.
		internal static void BeginDefer() { s_DeferDepth++; }

		internal static void EndDefer()
		{
			if (--s_DeferDepth > 0) return;
			Behaviour[] list = s_Deferred.ToArray();
			s_Deferred.Clear();
			s_DeferredSet.Clear();
			foreach (Behaviour b in list) UpdateState(b);
		}

		// Brings a behaviour's messages in line with its state: Awake when its object is first active,
		// OnEnable/OnDisable when "enabled and active in hierarchy" changes.
		internal static void UpdateState(Behaviour b)
		{
			GameObject go = b.m_GameObject;
			if (go == null || go.m_Template || b.m_Destroyed || go.m_Destroyed || s_DeferredSet.Contains(b)) return;
			bool active = go.activeInHierarchy;
			if (active && !b.m_Awoken)
			{
				b.m_Awoken = true;
				CallMessage(b, "Awake", null);
				if (b.m_Destroyed) return;
				active = go.activeInHierarchy;
			}
			bool should = active && b.m_Enabled && b.m_Awoken;
			if (should && !b.m_Running)
			{
				b.m_Running = true;
				CallMessage(b, "OnEnable", null);
			}
			else if (!should && b.m_Running)
			{
				b.m_Running = false;
				CallMessage(b, "OnDisable", null);
			}
			if (!active && b is MonoBehaviour) StopCoroutines((MonoBehaviour)b, c => true);
		}

		// After SetActive or a parent change: every behaviour in the object's tree.
		internal static void UpdateTree(GameObject go)
		{
			if (go.m_Template) return;
			foreach (Component c in go.m_Components.ToArray())
			{
				Behaviour b = c as Behaviour;
				if (b != null) UpdateState(b);
			}
			foreach (Transform child in go.transform.m_Children.ToArray())
				UpdateTree(child.m_GameObject);
		}

		internal static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject;
			Component c = target as Component;
			if (c != null) go = c.m_GameObject;
			if (go == null || go.m_Template) return;
			if (go.transform.m_Parent != null)
			{
				Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
				return;
			}
			go.m_Scene = -1;
		}

		// ---- destroy ----

		internal static void QueueDestroy(Object obj, float t)
		{
			if (!Object.IsAlive(obj)) return;
			s_DestroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.s_Time + t));
		}

		static void ProcessDestroyQueue()
		{
			List<Object> due = new List<Object>();
			for (int i = 0; i < s_DestroyQueue.Count; i++)
				if (s_DestroyQueue[i].Value <= Time.s_Time + 1e-6f) { due.Add(s_DestroyQueue[i].Key); s_DestroyQueue.RemoveAt(i--); }
			foreach (Object o in due) DestroyNow(o);
		}

		internal static void DestroyNow(Object obj)
		{
			if (!Object.IsAlive(obj)) return;
			GameObject go = obj as GameObject;
			if (go != null) { DestroyGameObject(go); return; }
			if (obj is Transform)
			{
				Debug.LogError("Destroying the transform component is not allowed; destroy the game object instead.");
				return;
			}
			Component c = obj as Component;
			if (c != null)
			{
				Behaviour b = c as Behaviour;
				if (b != null) Finish(b, true, true);
				c.m_Destroyed = true;
				if (c.m_GameObject != null) c.m_GameObject.m_Components.Remove(c);
				return;
			}
			obj.m_Destroyed = true;
		}

		static void DestroyGameObject(GameObject go)
		{
			List<GameObject> tree = new List<GameObject>();
			Collect(go, tree);
			// OnDisable for the whole tree, then OnDestroy, as Unity does
			foreach (GameObject g in tree)
				foreach (Component c in g.m_Components.ToArray())
					if (c is Behaviour) Finish((Behaviour)c, true, false);
			foreach (GameObject g in tree)
				foreach (Component c in g.m_Components.ToArray())
					if (c is Behaviour) Finish((Behaviour)c, false, true);
			Transform p = go.transform.m_Parent;
			if (p != null) p.m_Children.Remove(go.transform);
			s_Roots.Remove(go);
			foreach (GameObject g in tree)
			{
				g.m_Destroyed = true;
				foreach (Component c in g.m_Components) c.m_Destroyed = true;
			}
		}

		static void Collect(GameObject go, List<GameObject> tree)
		{
			tree.Add(go);
			foreach (Transform child in go.transform.m_Children) Collect(child.m_GameObject, tree);
		}

		static void Finish(Behaviour b, bool disable, bool destroy)
		{
			if (b.m_Destroyed) return;
			if (disable && b.m_Running)
			{
				b.m_Running = false;
				CallMessage(b, "OnDisable", null);
			}
			if (destroy)
			{
				MonoBehaviour mb = b as MonoBehaviour;
				if (mb != null) { StopCoroutines(mb, c => true); CancelInvoke(mb, null); }
				if (b.m_Awoken) CallMessage(b, "OnDestroy", null);
				b.m_Destroyed = true;
			}
		}

		// ---- coroutines ----

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			if (routine == null) throw new NullReferenceException("routine is null");
			if (!Object.IsAlive(owner) || !owner.m_GameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + (owner != null ? owner.name : "") + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine();
			c.m_Owner = owner;
			c.m_Stack.Push(routine);
			s_Coroutines.Add(c);
			Step(c);
			return c;
		}

		internal static void StopCoroutines(MonoBehaviour owner, Predicate<Coroutine> which)
		{
			foreach (Coroutine c in s_Coroutines.ToArray())
				if (c.m_Owner == (object)owner && !c.m_Done && which(c))
				{
					c.m_Done = true;
					s_Coroutines.Remove(c);
				}
		}

		// Runs the coroutine until it yields something to wait for, or ends.
		static void Step(Coroutine c)
		{
			while (c.m_Stack.Count > 0)
			{
				IEnumerator top = c.m_Stack.Peek();
				bool more;
				try
				{
					more = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					more = false;
					c.m_Stack.Clear();
				}
				if (c.m_Done) return;
				if (!more)
				{
					if (c.m_Stack.Count > 0) c.m_Stack.Pop();
					continue;
				}
				object y = top.Current;
				IEnumerator nested = y as IEnumerator;
				if (nested != null)
				{
					c.m_Stack.Push(nested);
					continue;
				}
				c.m_Wait = y;
				c.m_WaitFrame = Time.s_FrameCount;
				WaitForSeconds w = y as WaitForSeconds;
				if (w != null) c.m_WaitUntil = Time.s_Time + w.m_Seconds;
				return;
			}
			c.m_Done = true;
			s_Coroutines.Remove(c);
		}

		static bool Ready(Coroutine c, Type phase)
		{
			object w = c.m_Wait;
			if (phase != null) return w != null && w.GetType() == phase;
			if (w is WaitForEndOfFrame || w is WaitForFixedUpdate) return false;
			if (c.m_WaitFrame >= Time.s_FrameCount) return false;
			if (w is WaitForSeconds) return Time.s_Time >= c.m_WaitUntil - 1e-6f;
			Coroutine other = w as Coroutine;
			if (other != null) return other.m_Done;
			AsyncOperation op = w as AsyncOperation;
			if (op != null) return op.isDone;
			return true;
		}

		static void ResumeCoroutines(Type phase)
		{
			foreach (Coroutine c in s_Coroutines.ToArray())
			{
				if (c.m_Done) continue;
				if (!Object.IsAlive(c.m_Owner) || !c.m_Owner.m_GameObject.activeInHierarchy)
				{
					c.m_Done = true;
					s_Coroutines.Remove(c);
					continue;
				}
				if (Ready(c, phase)) Step(c);
			}
		}

		// ---- Invoke ----

		internal static void AddInvoke(MonoBehaviour owner, string method, float time, float repeat)
		{
			if (!HasMethod(owner, method))
			{
				Debug.LogError("Trying to Invoke method: " + owner.GetType().Name + "." + method + " couldn't be called.");
				return;
			}
			s_Invokes.Add(new InvokeEntry { owner = owner, method = method, time = Time.s_Time + Math.Max(0f, time), repeat = repeat });
		}

		internal static void CancelInvoke(MonoBehaviour owner, string method)
		{
			s_Invokes.RemoveAll(e => e.owner == (object)owner && (method == null || e.method == method));
		}

		internal static bool IsInvoking(MonoBehaviour owner, string method)
		{
			return s_Invokes.Exists(e => e.owner == (object)owner && (method == null || e.method == method));
		}

		static void RunInvokes()
		{
			List<InvokeEntry> due = s_Invokes.FindAll(e => e.time <= Time.s_Time + 1e-6f);
			due.Sort((a, b) => a.time.CompareTo(b.time));
			foreach (InvokeEntry e in due)
			{
				if (!s_Invokes.Contains(e)) continue;
				if (!Object.IsAlive(e.owner)) { s_Invokes.Remove(e); continue; }
				if (e.repeat > 0f) e.time += e.repeat;
				else s_Invokes.Remove(e);
				StartIfCoroutine(e.owner, CallMethod(e.owner, e.method, null, false));
			}
		}

		// ---- scenes ----

		class SceneData
		{
			public int handle;
			public string name;
		}

		static readonly Dictionary<string, Action> s_Builders = new Dictionary<string, Action>();
		static readonly List<SceneData> s_Scenes = new List<SceneData>();
		static readonly List<KeyValuePair<string, KeyValuePair<LoadSceneMode, AsyncOperation>>> s_PendingLoads = new List<KeyValuePair<string, KeyValuePair<LoadSceneMode, AsyncOperation>>>();
		static int s_NextSceneHandle = 1;
		internal static int s_ActiveScene = NewScene("");
		static int s_BuildingScene;

		// A scene the code can load by name. The builder creates the
		// scene's root objects; their Awake/OnEnable run when it returns, Start in the frame after.
		public static void RegisterScene(string name, Action builder)
		{
			s_Builders[name] = builder;
		}

		// Loads a registered scene now (the host's first scene); SceneManager.LoadScene waits for the next frame.
		public static void LoadScene(string name)
		{
			LoadNow(name, LoadSceneMode.Single, null);
		}

		static int NewScene(string name)
		{
			SceneData s = new SceneData { handle = s_NextSceneHandle++, name = name };
			s_Scenes.Add(s);
			return s.handle;
		}

		static SceneData FindScene(int handle) { return s_Scenes.Find(s => s.handle == handle); }

		internal static string SceneName(int handle)
		{
			if (handle == -1) return "DontDestroyOnLoad";
			SceneData s = FindScene(handle);
			return s != null ? s.name : null;
		}

		internal static AsyncOperation QueueSceneLoad(string name, LoadSceneMode mode)
		{
			if (!s_Builders.ContainsKey(name))
			{
				Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings");
				return null;
			}
			AsyncOperation op = new AsyncOperation();
			s_PendingLoads.Add(new KeyValuePair<string, KeyValuePair<LoadSceneMode, AsyncOperation>>(name, new KeyValuePair<LoadSceneMode, AsyncOperation>(mode, op)));
			return op;
		}

		static void ProcessSceneLoads()
		{
			while (s_PendingLoads.Count > 0)
			{
				var load = s_PendingLoads[0];
				AsyncOperation op = load.Value.Value;
				if (!op.allowSceneActivation) return;
				s_PendingLoads.RemoveAt(0);
				LoadNow(load.Key, load.Value.Key, op);
			}
		}

		static void LoadNow(string name, LoadSceneMode mode, AsyncOperation op)
		{
			Action builder;
			if (!s_Builders.TryGetValue(name, out builder))
			{
				Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings");
				return;
			}
			if (mode == LoadSceneMode.Single)
			{
				foreach (SceneData s in s_Scenes.ToArray()) UnloadNow(s.handle);
			}
			int handle = NewScene(name);
			int old = s_ActiveScene;
			if (mode == LoadSceneMode.Single) s_ActiveScene = handle;
			s_BuildingScene = handle;
			BeginDefer();
			try
			{
				builder();
				foreach (GameObject root in s_Roots.ToArray())
					if (root.m_Scene == handle) Serializer.FillBlanks(root);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
			finally
			{
				s_BuildingScene = 0;
				EndDefer();
			}
			if (mode == LoadSceneMode.Single)
				Time.s_LevelLoadTime = Time.s_Time;
			if (op != null) op.Complete();
		}

		static void UnloadNow(int handle)
		{
			SceneData s = FindScene(handle);
			if (s == null) return;
			foreach (GameObject go in s_Roots.ToArray())
				if (go.m_Scene == handle) DestroyNow(go);
			s_Scenes.Remove(s);
		}
	}
}
