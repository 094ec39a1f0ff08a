using System;

using UnityEngine;

namespace Rebar.Util
{
	/// <summary>
	/// Whether another app (a music player) is playing audio, asked of Android's AudioManager; false
	/// off Android. Checked again whenever the app resumes or regains focus, raising
	/// OtherAppPlayingAudioChanged on a change.
	/// </summary>
	public static class AudioUtil
	{
		public static event Action<bool> OtherAppPlayingAudioChanged;

		private static bool otherAppPlayingAudio;

		static AudioUtil()
		{
			otherAppPlayingAudio = QueryOtherAppPlayingAudio();
			Aragog.Instance.OnResume += CheckOtherAppPlayingAudio;
			Aragog.Instance.OnFocus += CheckOtherAppPlayingAudio;
		}

		public static bool OtherAppPlayingAudio
		{
			get { return otherAppPlayingAudio; }
		}

		private static void CheckOtherAppPlayingAudio()
		{
			bool playing = QueryOtherAppPlayingAudio();
			if ( playing != otherAppPlayingAudio )
			{
				otherAppPlayingAudio = playing;
				if ( OtherAppPlayingAudioChanged != null )
				{
					OtherAppPlayingAudioChanged( playing );
				}
			}
		}

		private static bool QueryOtherAppPlayingAudio()
		{
			using ( AndroidJavaClass unityPlayer = new AndroidJavaClass( "com.unity3d.player.UnityPlayer" ) )
			using ( AndroidJavaObject activity = unityPlayer.GetStatic<AndroidJavaObject>( "currentActivity" ) )
			{
				if ( activity == null )
				{
					return false;
				}
				using ( AndroidJavaObject audioManager = activity.Call<AndroidJavaObject>( "getSystemService", "audio" ) )
				{
					return audioManager != null && audioManager.Call<bool>( "isMusicActive" );
				}
			}
		}
	}
}
