// The engine stand-in: Animator. No animation runs; the parameters the code sets are kept and
// readable, and the state the code plays is remembered. A scene declares the controller's
// parameters with AddParameter, a prefab in its field "controllerParameters" ("Play:Bool",
// "Speed:Float", "Count:Int", "Show:Trigger"); the host or a test calls animation events on the scripts.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }

	public class AnimatorControllerParameter
	{
		public string name { get; set; }
		public AnimatorControllerParameterType type { get; set; }
		public int nameHash { get { return Animator.StringToHash(name); } }
	}

	public struct AnimatorStateInfo
	{
		internal AnimatorStateInfo(int hash, float time)
		{
			shortNameHash = hash;
			normalizedTime = time;
		}

		public int shortNameHash { get; }
		public float normalizedTime { get; }
	}

	public class Animator : Behaviour
	{
		static readonly Dictionary<int, string> s_Names = new Dictionary<int, string>();

		readonly List<AnimatorControllerParameter> m_Parameters = new List<AnimatorControllerParameter>();
		readonly Dictionary<string, object> m_Values = new Dictionary<string, object>();
		readonly List<AnimatorStateInfo> m_States = new List<AnimatorStateInfo> { new AnimatorStateInfo() };

		[SerializeField] string[] controllerParameters;
		bool m_Declared;

		public float speed = 1f;

		/// <summary>Declares a parameter of the animator's controller (what a scene or prefab would carry).</summary>
		public void AddParameter(string name, AnimatorControllerParameterType type)
		{
			if (Find(name) == null)
				m_Parameters.Add(new AnimatorControllerParameter { name = name, type = type });
			StringToHash(name);
		}

		public AnimatorControllerParameter[] parameters { get { Find(null); return m_Parameters.ToArray(); } }

		public int layerCount { get { return m_States.Count; } }

		public static int StringToHash(string name)
		{
			uint crc = 0xFFFFFFFF;
			foreach (byte b in System.Text.Encoding.UTF8.GetBytes(name ?? ""))
			{
				crc ^= b;
				for (int k = 0; k < 8; k++)
					crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
			}
			int hash = (int)~crc;
			lock (s_Names)
				s_Names[hash] = name;
			return hash;
		}

		static string NameOf(int hash)
		{
			string name;
			lock (s_Names)
				return s_Names.TryGetValue(hash, out name) ? name : hash.ToString();
		}

		AnimatorControllerParameter Find(string name)
		{
			if (!m_Declared)
			{
				m_Declared = true;
				foreach (string entry in controllerParameters ?? new string[0])
				{
					string[] parts = entry.Split(':');
					AnimatorControllerParameterType type;
					if (parts.Length == 2 && System.Enum.TryParse(parts[1].Trim(), out type))
						AddParameter(parts[0].Trim(), type);
				}
			}
			return m_Parameters.Find(p => p.name == name);
		}

		void Set(string name, AnimatorControllerParameterType type, object value)
		{
			if (Find(name) == null)
				AddParameter(name, type);
			m_Values[name] = value;
		}

		T Get<T>(string name)
		{
			object value;
			return m_Values.TryGetValue(name, out value) && value is T ? (T)value : default(T);
		}

		public void SetTrigger(string name) { Set(name, AnimatorControllerParameterType.Trigger, true); }
		public void SetBool(string name, bool value) { Set(name, AnimatorControllerParameterType.Bool, value); }
		public void SetBool(int id, bool value) { SetBool(NameOf(id), value); }
		public void SetInteger(string name, int value) { Set(name, AnimatorControllerParameterType.Int, value); }
		public void SetFloat(string name, float value) { Set(name, AnimatorControllerParameterType.Float, value); }

		/// <summary>A bool, or whether a trigger is set and not yet reset.</summary>
		public bool GetBool(string name) { return Get<bool>(name); }
		public int GetInteger(string name) { return Get<int>(name); }
		public float GetFloat(string name) { return Get<float>(name); }

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			return layerIndex >= 0 && layerIndex < m_States.Count ? m_States[layerIndex] : new AnimatorStateInfo();
		}

		public void Play(int stateNameHash, int layer = -1, float normalizedTime = 0f)
		{
			int index = layer < 0 ? 0 : layer;
			while (m_States.Count <= index)
				m_States.Add(new AnimatorStateInfo());
			m_States[index] = new AnimatorStateInfo(stateNameHash, float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime);
		}

		/// <summary>Moves the current states on by deltaTime (a state lasts one second here).</summary>
		public void Update(float deltaTime)
		{
			for (int i = 0; i < m_States.Count; i++)
				m_States[i] = new AnimatorStateInfo(m_States[i].shortNameHash, m_States[i].normalizedTime + deltaTime * speed);
		}
	}
}
