// The host example's answer after each input: what the scene shows.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using Prime31;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class View
{
	/// <summary>
	/// Counts the analytics events that earlier calls to Describe already reported, so each call
	/// reports only the events added since then.
	/// </summary>
	static int eventsShown;

	/// <summary>
	/// Builds one line per section and leaves out any section that has nothing to show. It is not
	/// read-only: reading the events section advances eventsShown, so a second call right away
	/// reports no events.
	/// </summary>
	public static string Describe()
	{
		var text = new StringBuilder();
		text.Append("scene: ").Append(SceneManager.GetActiveScene().name);
		text.Append(" | frame ").Append(Time.frameCount).AppendLine();
		// Lists only the root objects that are active in the hierarchy, by name.
		text.Append("objects: ").AppendLine(string.Join(", ", Engine.RootObjects().Where(go => go.activeInHierarchy).Select(go => go.name)));
		// Components are looked up by type name through Live, so if a named type cannot be
		// resolved its section is simply left out.
		var levels = Live("ObleViaLevel").Select(c => c.gameObject.name).ToList();
		if (levels.Count > 0)
		{
			text.Append("level: ").AppendLine(string.Join(", ", levels));
		}
		var overlays = Live("SceneOverlay").Select(c => c.gameObject.name).ToList();
		if (overlays.Count > 0)
		{
			text.Append("overlays: ").AppendLine(string.Join(", ", overlays));
		}
		foreach (var dialog in Live("Dialog"))
		{
			// A dialog whose prefab carries no message is named by its prefab.
			var message = Member(dialog, "Message") as string;
			text.Append("dialog: ").AppendLine(string.IsNullOrEmpty(message) ? dialog.gameObject.name : message);
		}
		// Newlines inside a label become a literal backslash-n, so every label stays on this one
		// line. For example, a label "Score" whose text is "a", newline, "b" shows as
		// Score="a\nb". At most 30 labels are listed.
		var labels = UnityEngine.Object.FindObjectsOfType<Text>().Where(t => t.isActiveAndEnabled && !string.IsNullOrEmpty(t.text))
			.Select(t => t.gameObject.name + "=\"" + t.text.Replace("\n", "\\n") + "\"").Take(30).ToList();
		if (labels.Count > 0)
		{
			text.Append("texts: ").AppendLine(string.Join(", ", labels));
		}
		// The buttons that pulse: their animator's Highlighted bool is set.
		var pulsing = UnityEngine.Object.FindObjectsOfType<Animator>().Where(a => a.isActiveAndEnabled && a.GetBool("Highlighted")).Select(a => a.gameObject.name).ToList();
		if (pulsing.Count > 0)
		{
			text.Append("pulsing: ").AppendLine(string.Join(", ", pulsing));
		}
		// Each sound reads as clip@mixerGroup, with the volume only when it is not 1. For example,
		// a clip at volume 0.5 in a group named SFX shows its name then "@SFX (0.5)".
		var sounds = UnityEngine.Object.FindObjectsOfType<AudioSource>().Where(a => a.isPlaying && a.clip != null)
			.Select(a => a.clip.name + (a.outputAudioMixerGroup != null ? "@" + a.outputAudioMixerGroup.name : "") + (a.volume != 1 ? " (" + a.volume.ToString("0.##", CultureInfo.InvariantCulture) + ")" : "")).ToList();
		if (sounds.Count > 0)
		{
			text.Append("playing: ").AppendLine(string.Join(", ", sounds));
		}
		var controls = GUI.Recorded.Select(r => r.ToString()).ToList();
		if (controls.Count > 0)
		{
			text.Append("gui: ").AppendLine(string.Join(", ", controls));
		}
		string tutorials = Tutorials();
		if (tutorials.Length > 0)
		{
			text.Append("tutorials: ").AppendLine(tutorials);
		}
		// Shows the number of notifications scheduled and the number of ads shown.
		text.Append("notes: ").Append(DeviceNotifications.NotificationService.Scheduled.Count).Append(" | ads: ").Append(UnityEngine.Advertisements.Advertisement.Shown.Count);
		// Snapshot returns either an empty string or text that starts with its own " | "
		// separator, so it can close this line directly.
		text.Append(" | SFXVolume: ").Append(SFXVolume()).AppendLine(Snapshot());
		// The analytics events sent since the last answer, with their parameters.
		List<KeyValuePair<string, IDictionary<string, object>>> events;
		// The skip and the advance of eventsShown happen under the same lock on the list, so the
		// count added matches exactly the events that were read.
		lock (UnityEngine.Analytics.Analytics.CustomEvents)
		{
			// For example, with 5 events recorded and eventsShown at 3, the last 2 are taken and
			// eventsShown becomes 5.
			events = UnityEngine.Analytics.Analytics.CustomEvents.Skip(eventsShown).ToList();
			eventsShown += events.Count;
		}
		if (events.Count > 0)
		{
			// An event's parameters appear in braces only when it has at least one. Events are
			// separated by semicolons because the parameters are themselves joined with commas.
			text.Append("events: ").AppendLine(string.Join("; ", events.Select(e => e.Key + (e.Value != null && e.Value.Count > 0 ? " {" + string.Join(", ", e.Value.Select(p => p.Key + "=" + p.Value)) + "}" : ""))));
		}
		// The signed-in Facebook user, and the runs recorded (+ while one records) and replays played.
		text.Append("facebook: ").Append(Facebook.Unity.FB.IsLoggedIn ? Facebook.Unity.FB.LocalUserName : "-");
		// Only the newest finished recording supplies the metadata shown after the count.
		var recorded = Everyplay.Recordings.LastOrDefault(r => r.Finished);
		text.Append(" | recordings: ").Append(Everyplay.Recordings.Count(r => r.Finished)).Append(Everyplay.IsRecording() ? "+" : "");
		text.Append(recorded != null && recorded.Metadata.Count > 0 ? " {" + string.Join(", ", recorded.Metadata.Select(p => p.Key + "=" + p.Value)) + "}" : "");
		text.Append(", replays: ").AppendLine(Everyplay.PlaybackCount.ToString());
		// Achievement tiers unlocked in the save and at Play Games; each Play Games quest's state and count.
		text.Append("achievements: ").Append(ObleViaSaveManager.Instance?.CurrentSaveGame?.GameData.Achievements.AchievedCount ?? 0)
			.Append(" in the save, at Play Games: ").Append(string.Join(" ", PlayGameServices.Achievements.Where(a => a.state == 0).Select(a => a.achievementId)))
			.Append(" | quests: ").AppendLine(string.Join(", ", PlayGameServices.Quests.Select(q => q.questId + " " + (GPGQuestState)q.state + " " + q.currentMilestone.currentCount + "/" + q.currentMilestone.targetCount)));
		// Coins goes through reflection and catches its own failures, so this last line never
		// throws.
		text.Append("coins: ").Append(Coins());
		return text.ToString();
	}

	/// <summary>
	/// Resolves the type from its name and returns the loaded objects of that type as components.
	/// If the name does not resolve, it returns an empty sequence instead of throwing.
	/// </summary>
	static IEnumerable<Component> Live(string typeName)
	{
		var type = Scenes.FindType(typeName);
		return type == null ? Enumerable.Empty<Component>() : UnityEngine.Object.FindObjectsOfType(type).Cast<Component>();
	}

	/// <summary>
	/// The mixer's effects level in dB, as SoundManager last set it.
	/// </summary>
	static string SFXVolume()
	{
		// Reads SoundManager's private static Mixer field by reflection. It gives "-" when the
		// type, the field or the mixer is missing, or when the mixer has no SFXVolume parameter.
		var mixer = Scenes.FindType("SoundManager")?.GetField("Mixer", BindingFlags.Static | BindingFlags.NonPublic)?.GetValue(null) as UnityEngine.Audio.AudioMixer;
		float volume;
		return mixer != null && mixer.GetFloat("SFXVolume", out volume) ? volume.ToString(CultureInfo.InvariantCulture) : "-";
	}

	/// <summary>
	/// The mixer's snapshot where it is not the normal one.
	/// </summary>
	static string Snapshot()
	{
		// Uses the same reflective lookup as SFXVolume. It returns an empty string when there is
		// no mixer or snapshot, or when the snapshot is named Normal.
		var mixer = Scenes.FindType("SoundManager")?.GetField("Mixer", BindingFlags.Static | BindingFlags.NonPublic)?.GetValue(null) as UnityEngine.Audio.AudioMixer;
		var snapshot = mixer?.currentSnapshot;
		return snapshot == null || snapshot.name == "Normal" ? "" : " | snapshot: " + snapshot.name;
	}

	/// <summary>
	/// The player's coins in the current save, read as the game reads them.
	/// </summary>
	static string Coins()
	{
		// Any failure in the reflective chain ends in "-". For example, if CurrencyType cannot be
		// found, Enum.Parse receives a null type and throws.
		try
		{
			var manager = Scenes.FindType("ObleViaSaveManager");
			// Member returns null for a null target, so a missing manager or save passes null down
			// the chain instead of throwing here.
			var save = Member(manager?.GetProperty("Instance", BindingFlags.Static | BindingFlags.Public)?.GetValue(null), "CurrentSaveGame");
			var currency = Member(save, "Currency");
			var premium = Enum.Parse(Scenes.FindType("CurrencyType"), "Premium");
			// Calls GetCurrency with the parsed Premium value. If the method is missing, amount is
			// null and the result is "-".
			var amount = currency?.GetType().GetMethod("GetCurrency")?.Invoke(currency, new[] { premium });
			return amount == null ? "-" : Convert.ToString(Member(amount, "DisplayBalance"));
		}
		catch (Exception)
		{
			return "-";
		}
	}

	/// <summary>
	/// The tutorial running now and those the save remembers as seen.
	/// </summary>
	static string Tutorials()
	{
		// With no current save there is nothing to report, and the empty result drops the
		// tutorials section.
		var save = ObleViaSaveManager.Instance?.CurrentSaveGame;
		if (save == null)
		{
			return "";
		}
		// Tests every value of Tutorial against the save and keeps the ones already seen.
		var seen = Enum.GetValues<Tutorial>().Where(save.Tutorials.HasSeenTutorial).ToList();
		var active = save.Tutorials.ActiveTutorial;
		if (active == null && seen.Count == 0)
		{
			return "";
		}
		// The result reads like "running T at S; seen A, B". The step part appears only when a
		// last step is recorded, and "seen none" appears when a tutorial is running but none has
		// been seen.
		return (active == null ? "" : "running " + active + (save.Tutorials.LastStep != null ? " at " + save.Tutorials.LastStep : "") + "; ")
			+ "seen " + (seen.Count == 0 ? "none" : string.Join(", ", seen));
	}

	/// <summary>
	/// Looks up a public or non-public instance member and prefers a property over a field of the
	/// same name. It returns null when the target is null or has no such member.
	/// </summary>
	static object Member(object target, string name)
	{
		if (target == null)
		{
			return null;
		}
		var flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
		var property = target.GetType().GetProperty(name, flags);
		if (property != null)
		{
			return property.GetValue(target);
		}
		return target.GetType().GetField(name, flags)?.GetValue(target);
	}
}
