/*
 * Loads the next scene asynchronously while this transition object survives the load, then fires
 * its "dismiss" animation trigger. Dismissed runs the completion action, posts
 * LevelTransitionFinished and destroys the object.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System;
using System.Collections;
using Rebar.Util;

public class SceneTransition : MonoBehaviour
{
    public const string LevelTransitionFinished = "SceneTransitionLevelTransitionFinishedNotification";
    public string NextSceneName;
	private Animator animator;
    public System.Action RunWhenDone;

    void Start()
    {
        animator = gameObject.GetComponent<Animator>();
    }

    public void LoadNextLevel()
    {
        DontDestroyOnLoad(gameObject);
        StartCoroutine(LoadNextLevelAsync());
    }

    IEnumerator LoadNextLevelAsync()
    {
        AsyncOperation asyncOp = SceneManager.LoadSceneAsync(NextSceneName);

        int oldTargetFramerate = Application.targetFrameRate;
        int oldVsyncCount = QualitySettings.vSyncCount;
        // The frame rate is capped at 15 during the load, and vSyncCount must be 0 for
        // targetFrameRate to take effect. Both settings are restored once the load finishes.
        Application.targetFrameRate = 15;
        QualitySettings.vSyncCount = 0;
        yield return asyncOp;
        animator.SetTrigger("dismiss");
        Application.targetFrameRate = oldTargetFramerate;
        QualitySettings.vSyncCount = oldVsyncCount;
    }

    public void Dismissed()
    {
        if (RunWhenDone != null)
        {
            RunWhenDone();
        }
        NotificationCenter.DefaultCenter.PostNotification(LevelTransitionFinished);
        Destroy(gameObject);
    }
}
