// The engine stand-in: the audio mixer as data. It holds its groups, snapshots and exposed
// parameters; the code sets and reads the parameters and moves between snapshots. The host makes
// one with new AudioMixer(name, groupPaths, snapshotNames, exposedParameters).
using System;
using System.Collections.Generic;

namespace UnityEngine.Audio
{
	public class AudioMixer : Object
	{
		readonly List<AudioMixerGroup> m_Groups = new List<AudioMixerGroup>();
		readonly List<AudioMixerSnapshot> m_Snapshots = new List<AudioMixerSnapshot>();
		readonly HashSet<string> m_Exposed;
		readonly Dictionary<string, float> m_Values = new Dictionary<string, float>();

		public AudioMixer() : this(null, null, null, null) { }

		/// <param name="groupPaths">Group paths such as "Master", "Master/SFX/UI"; a group is named by its last part.</param>
		/// <param name="snapshotNames">Snapshot names; the first is the current one.</param>
		/// <param name="exposedParameters">Names SetFloat/GetFloat accept; null accepts any name.</param>
		public AudioMixer(string name, IEnumerable<string> groupPaths, IEnumerable<string> snapshotNames, IEnumerable<string> exposedParameters)
		{
			this.name = name ?? "";
			foreach (string path in groupPaths ?? new string[0])
				m_Groups.Add(new AudioMixerGroup(path));
			foreach (string snapshot in snapshotNames ?? new string[0])
				m_Snapshots.Add(new AudioMixerSnapshot(this, snapshot));
			m_Exposed = exposedParameters != null ? new HashSet<string>(exposedParameters) : null;
			currentSnapshot = m_Snapshots.Count > 0 ? m_Snapshots[0] : null;
		}

		/// <summary>The snapshot last transitioned to.</summary>
		public AudioMixerSnapshot currentSnapshot { get; internal set; }

		/// <summary>Groups whose path contains subPath (so a partial name also matches).</summary>
		public AudioMixerGroup[] FindMatchingGroups(string subPath)
		{
			return m_Groups.FindAll(g => subPath == null || g.Path.IndexOf(subPath, StringComparison.OrdinalIgnoreCase) >= 0).ToArray();
		}

		public AudioMixerSnapshot FindSnapshot(string name)
		{
			return m_Snapshots.Find(s => s.name == name);
		}

		public bool SetFloat(string name, float value)
		{
			if (m_Exposed != null && !m_Exposed.Contains(name))
				return false;
			m_Values[name] = value;
			return true;
		}

		public bool GetFloat(string name, out float value)
		{
			if (m_Values.TryGetValue(name, out value))
				return true;
			value = 0f;
			return m_Exposed == null || m_Exposed.Contains(name);
		}
	}

	public class AudioMixerGroup : Object
	{
		internal AudioMixerGroup(string path)
		{
			Path = path;
			int slash = path.LastIndexOf('/');
			name = slash >= 0 ? path.Substring(slash + 1) : path;
		}

		internal string Path { get; }
	}

	public class AudioMixerSnapshot : Object
	{
		internal AudioMixerSnapshot(AudioMixer mixer, string name)
		{
			audioMixer = mixer;
			this.name = name;
		}

		public AudioMixer audioMixer { get; }

		public void TransitionTo(float timeToReach)
		{
			audioMixer.currentSnapshot = this;
		}
	}
}
