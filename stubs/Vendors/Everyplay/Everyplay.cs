// Stand-in for the Everyplay gameplay-recording plug-in. Recording is supported and ready; a recording
// is kept in memory with its metadata, and playing it back or opening the Everyplay screen is recorded.
using System.Collections.Generic;

public static class Everyplay
{
	public delegate void ReadyForRecordingDelegate(bool enabled);

	public static event ReadyForRecordingDelegate ReadyForRecording;

	public class Recording
	{
		public readonly Dictionary<string, object> Metadata = new Dictionary<string, object>();
		public bool Finished;
	}

	public static readonly List<Recording> Recordings = new List<Recording>();
	public static int PlaybackCount { get; private set; }
	public static int ShowCount { get; private set; }

	static Recording current;

	public static bool IsSupported()
	{
		return true;
	}

	public static bool IsRecordingSupported()
	{
		return true;
	}

	public static void StartRecording()
	{
		current = new Recording();
		Recordings.Add(current);
	}

	public static bool IsRecording()
	{
		return current != null;
	}

	public static void StopRecording()
	{
		if (current != null)
		{
			current.Finished = true;
			current = null;
		}
	}

	/// <summary>Metadata goes on the recording in progress, or else on the last one made.</summary>
	public static void SetMetadata(string key, object val)
	{
		var target = current ?? (Recordings.Count > 0 ? Recordings[Recordings.Count - 1] : null);
		if (target != null)
			target.Metadata[key] = val;
	}

	public static void PlayLastRecording()
	{
		if (Recordings.Count > 0)
			PlaybackCount++;
	}

	public static void Show()
	{
		ShowCount++;
	}
}
