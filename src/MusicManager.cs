/*
 * Plays menu music on pooled Music AudioSources, driven by setting Situation. A change takes
 * effect only when the mapped resource name changes. Starting plays the track from its beginning,
 * stopping fades out over FadeTime, and switching between two tracks splices them on a beat
 * boundary using the DSP clock. Volume is 0 while music is disabled in the saved preferences or
 * another app is playing audio; the static constructor subscribes to that app-audio event the
 * first time the class is used.
 */
using System.Collections;
using Rebar.Util;
using UnityEngine;

public class MusicManager
{
	private const float BPM = 188;

	/// <summary>
	/// Equals two beats at 188 BPM (2 × 60 / 188 s).
	/// </summary>
	private const float FadeTime = 0.6382979f;

	static MusicManager()
	{
		AudioUtil.OtherAppPlayingAudioChanged += OtherAppPlayingAudioChanged;
	}

	private static AudioSource PlayingMusicSource;
	private static MusicSituation situation;
	public static MusicSituation Situation
	{
		get { return situation; }
		set {
			if (situation != value) {
				string prevMusic = GetMusicResourceName(situation);
				situation = value;
				string newMusic = GetMusicResourceName(situation);
				// Menu and GameOver both map to MUS_Menu, so moving between them leaves the track
				// playing untouched.
				if (prevMusic != newMusic) {
					if (newMusic == null)
					{
						FadeOutAndStopMusic();
					}
					else if (prevMusic == null)
					{
						StartPlayingMusic(newMusic);
					}
					else
					{
						SpliceMusic(newMusic);
					}
				}
			}
		}
	}

	private static string GetMusicResourceName(MusicSituation situation)
	{
		switch (situation)
		{
			case MusicSituation.Menu:
			case MusicSituation.GameOver:
				return "MUS_Menu";
			case MusicSituation.SubMenu:
				return "MUS_Menu_Rhythm";
			default:
				return null;
		}
	}

	private static float GetVolume()
	{
		string musicResourceName = GetMusicResourceName(Situation);
		if (MusicDisabledInSettingsOrBackgroundAppPlayingAudio || (musicResourceName.EndsWith("_placeholder") && !GameplayConfigurationConstants.Instance.PlayPlaceholderSounds))
		{
			return 0f;
		}
		return 1f;
	}

    private static void FadeOutAndStopMusic()
	{
		AudioSource lastSource = PlayingMusicSource;
		// Cleared before the fade, so a later start takes a fresh source instead of the one still
		// fading.
		PlayingMusicSource = null;
        ThreadingUtil.Instance.RunLater(FadeOutMusic(lastSource, FadeTime));
    }

    private static IEnumerator FadeOutMusic(AudioSource source, float fadeTime)
	{
		float baseVolume = source.volume;
		float transScale = 1;
		while (transScale > 0f)
		{
			// Uses unscaled time, so the fade runs even when Time.timeScale is 0. The source goes
			// back to the pool only after its volume reaches 0.
			transScale -= Time.unscaledDeltaTime / fadeTime;
			if (transScale < 0) transScale = 0;
			source.volume = transScale * baseVolume;
			yield return null;
		}
        source.Stop();
		SoundManager.ReturnAudioSource(source);

	}

	private static void SpliceMusic(string newMusic)
	{
        AudioSource oldSource = PlayingMusicSource;
        PlayingMusicSource = SoundManager.GetAudioSource(SoundCategory.Music);
		PlayingMusicSource.volume = GetVolume();
		PlayingMusicSource.loop = true;
		PlayingMusicSource.clip = SoundLoader.LoadSound(newMusic);
        PlayingMusicSource.playOnAwake = false;
        double offset = AudioSettings.dspTime;
		int frequency = oldSource.clip.frequency;
		int numOldSamples = oldSource.clip.samples;
		int samplesPerBeat = (int)(60 * frequency / BPM);
		int currentSamples = oldSource.timeSamples;
		int outputTimeInSamples = (int)(0.2f * frequency);
		// The switch lands on the first beat at least 0.2 s ahead. At 44100 Hz a beat is 14074
		// samples; from sample 100000 this gives (108820 / 14074 + 1) × 14074 − 100000 = 12592
		// samples, about 0.286 s.
		int turnoverSamples = ((currentSamples + outputTimeInSamples) / samplesPerBeat + 1) * samplesPerBeat - currentSamples;
		double turnoverTimeFromOffset = (double)turnoverSamples / frequency;
		oldSource.SetScheduledEndTime(offset + turnoverTimeFromOffset);
		// The new track starts at the same sample position, wrapped by the old clip's length, at
		// the exact DSP time the old one is scheduled to end.
		PlayingMusicSource.timeSamples = (currentSamples + turnoverSamples) % numOldSamples;
        PlayingMusicSource.PlayScheduled(offset + turnoverTimeFromOffset);
		float timeToEnd = (float)turnoverTimeFromOffset + 0.2f;

        // The old source is returned 0.2 s after its scheduled end.
        ThreadingUtil.Instance.RunLater(() =>
			{
				SoundManager.ReturnAudioSource(oldSource);
			}, timeToEnd);
	}

	private static void StartPlayingMusic(string musicName)
	{
		StopPlayingMusic();
		if (!string.IsNullOrEmpty(musicName))
		{
			PlayingMusicSource = SoundManager.GetAudioSource(SoundCategory.Music);
			PlayingMusicSource.clip = SoundLoader.LoadSound(musicName);
			PlayingMusicSource.volume = GetVolume();
			PlayingMusicSource.loop = true;
			PlayingMusicSource.Play();
		}
	}

	private static void StopPlayingMusic()
	{
		if (PlayingMusicSource != null)
		{
			PlayingMusicSource.Stop();
			SoundManager.ReturnAudioSource(PlayingMusicSource);
			PlayingMusicSource = null;
		}
	}
	
	private static bool musicDisabled;
	public static void SetMusicEnabled(SaveGame saveGame)
	{
		bool disabled = saveGame.PreferencesData.MusicDisabled;
		if (musicDisabled != disabled)
		{
			musicDisabled = disabled;
			StopOrRestartMusic();
		}
	}

	private static void OtherAppPlayingAudioChanged(bool playing)
	{
		StopOrRestartMusic();
	}

	private static void StopOrRestartMusic()
	{
		// Only the volume changes here; the placeholder rule in GetVolume applies when a track
		// starts.
		if (PlayingMusicSource)
		{
			PlayingMusicSource.volume = MusicDisabledInSettingsOrBackgroundAppPlayingAudio ? 0f : 1f;
		}
	}

	private static bool MusicDisabledInSettingsOrBackgroundAppPlayingAudio { get { return musicDisabled || AudioUtil.OtherAppPlayingAudio; } }

}
