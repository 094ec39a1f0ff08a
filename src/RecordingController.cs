/*
 * Starts Everyplay gameplay recording on the game-started notification and stops it on game over.
 * The replay button becomes interactable once a recording begins.
 */
using UnityEngine;
using UnityEngine.UI;
using Rebar.Util;

public class RecordingController : MonoBehaviour
{
	public Button ReplayButton;
	public bool Ready = false;
	public bool Disabled = true;

	void Awake ()
	{
		// Disabled is true only on one specific device model and false on every other device.
		Disabled = SystemInfo.deviceModel.Equals("samsung SPH-L710");
	}

	void Start ()
	{
		ReplayButton.interactable = false;

		if (!Disabled)
		{

			if (Everyplay.IsSupported ())
			{
				if (Everyplay.IsRecordingSupported ())
				{
					ReadyForRecording (true);
				}
				else
				{
					// Ready is set later, through the Everyplay readiness event.
					Everyplay.ReadyForRecording += ReadyForRecording;
				}
			}
		}

		// We start recording just before game starts
		NotificationCenter.DefaultCenter.AddObserver (BeginRecording, "GameSceneControllerGameStarted");
	}

	private void OnDestroy ()
	{
		// Removes every observer this component registered, then stops any recording that is still
		// running.
		NotificationCenter.DefaultCenter.RemoveObserver (this);

		SceneReset ();
	}

	private void ReadyForRecording (bool enabled) 
	{
		Ready = enabled;
	}

	private void BeginRecording (Notification note)
    {
        if (!Disabled && Ready)
        {
            ReplayButton.interactable = true;

            Everyplay.StartRecording();

            // Game over is observed only after recording has started, so score metadata is
            // attached only when a recording exists.
            NotificationCenter.DefaultCenter.AddObserver(GameOver, "GameSceneControllerGameOver");
        }
	}

    private void GameOver(Notification note)
    {
        if (Everyplay.IsRecording())
        {
            Everyplay.StopRecording ();
            int score = 0;
            // Score and IsHighScore are read from the game-over notification's UserInfo and stored
            // as recording metadata.
            note.UserInfo.TryGetValue<int, string, object> ("Score", out score);
            Everyplay.SetMetadata ("score", score);
            bool isNewHighScore = false;
            note.UserInfo.TryGetValue<bool, string, object>("IsHighScore", out isNewHighScore);
            Everyplay.SetMetadata ("wasHighScore", isNewHighScore);
        }
    }

	public void ShowReplay()
	{
		Everyplay.PlayLastRecording ();
	}

	public void SceneReset ()
	{
		if (Everyplay.IsRecording ())
		{
			Everyplay.StopRecording ();
		}
	}

	public void OpenInterface ()
	{
		Everyplay.Show ();
	}
}
