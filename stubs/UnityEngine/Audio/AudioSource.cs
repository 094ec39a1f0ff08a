// The engine stand-in: audio sources, clips and the listener. Nothing is heard; a source knows what
// it plays and for how long, measured on the engine's unscaled clock.
namespace UnityEngine
{
	public enum AudioRolloffMode { Logarithmic = 0, Linear = 1, Custom = 2 }

	/// <summary>A clip: a name and a length. A blank placeholder is one second of silence.</summary>
	public class AudioClip : Object
	{
		public AudioClip() : this(44100, 44100) { }

		public AudioClip(int samples, int frequency)
		{
			this.samples = samples;
			this.frequency = frequency;
		}

		public int samples { get; }
		public int frequency { get; }
		public float length { get { return frequency > 0 ? (float)samples / frequency : 0f; } }
	}

	public static class AudioSettings
	{
		public static double dspTime { get { return Time.unscaledTime; } }
	}

	public class AudioListener : Behaviour
	{
		public static bool pause;
		public static float volume = 1f;
	}

	public class AudioSource : Behaviour
	{
		bool m_Playing;
		double m_StartDsp;
		double m_EndDsp = double.PositiveInfinity;
		float m_Offset;

		public AudioClip clip;
		public float volume = 1f;
		public float pitch = 1f;
		public bool loop;
		public bool playOnAwake = true;
		public float spatialBlend;
		public AudioRolloffMode rolloffMode;
		public float minDistance = 1f;
		public float maxDistance = 500f;
		public Audio.AudioMixerGroup outputAudioMixerGroup;

		float Elapsed
		{
			get
			{
				double now = System.Math.Min(AudioSettings.dspTime, m_EndDsp);
				return m_Offset + (float)System.Math.Max(0.0, now - m_StartDsp) * pitch;
			}
		}

		// Played to the end of the clip (unless looping) or to the scheduled end.
		bool Ended
		{
			get { return AudioSettings.dspTime >= m_EndDsp || (!loop && Elapsed >= clip.length); }
		}

		/// <summary>Playing from Play until Stop, the clip's end (unless looping) or a scheduled end.</summary>
		public bool isPlaying
		{
			get { return m_Playing && clip != null && !Ended; }
		}

		/// <summary>The play position; back at 0 once the clip has played to its end, as in the engine.</summary>
		public float time
		{
			get
			{
				if (!m_Playing || clip == null)
					return m_Offset;
				if (Ended)
					return 0f;
				float elapsed = Elapsed;
				return loop && clip.length > 0f ? elapsed % clip.length : elapsed;
			}
			set
			{
				m_Offset = value;
				m_StartDsp = AudioSettings.dspTime;
			}
		}

		public int timeSamples
		{
			get { return clip != null ? (int)(time * clip.frequency) : 0; }
			set { time = clip != null && clip.frequency > 0 ? (float)value / clip.frequency : 0f; }
		}

		public void Play()
		{
			PlayScheduled(AudioSettings.dspTime);
		}

		public void PlayScheduled(double dspStartTime)
		{
			if (m_Playing && clip != null && Ended)
				m_Offset = 0f;
			m_Playing = true;
			m_StartDsp = dspStartTime;
			m_EndDsp = double.PositiveInfinity;
		}

		public void SetScheduledEndTime(double dspEndTime)
		{
			m_EndDsp = dspEndTime;
		}

		public void Stop()
		{
			m_Playing = false;
			m_Offset = 0f;
		}

		public void Pause()
		{
			m_Offset = time;
			m_Playing = false;
		}
	}
}
