/*
 * Loads scenes through a transition prefab and attaches one-shot work to the notification a scene
 * controller posts from Awake, such as handing it a save game. Observers are registered before
 * loading starts, so the new scene's notification cannot be missed.
 */
using UnityEngine;

using Rebar.Util;
using Rebar;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class SceneLoadHelper
{
    public static HashSet<object> retainedObjects = new HashSet<object>();

    public static void RunOnLoad(string LoadNotificationName, NotificationCenter.NotificationHandler handler)
    {
        object added = null;
        // The observer removes itself on its first call. Its token is captured by the closure and
        // held in retainedObjects until then.
        added = NotificationCenter.DefaultCenter.AddObserver(note =>
        {
            NotificationCenter.DefaultCenter.RemoveObserver(added);
            retainedObjects.Remove(added);

            handler(note);
        }, LoadNotificationName);

        retainedObjects.Add(added);
    }

    public static void RunOnLoad(string LoadNotificationName, SaveGame saveGame, Dictionary<string, object> userInfo = null)
    {
        RunOnLoad(LoadNotificationName, note =>
        {
            // The sender is cast to SceneController, so the notification must come from one, as
            // SceneController.Awake posts it.
            SceneController controller = (SceneController)note.Sender;
            controller.LoadScene(saveGame, userInfo);
        });
    }

    public static void LoadWithSceneTransition(string sceneName, string LoadNotificationName, NotificationCenter.NotificationHandler handler)
    {
        RunOnLoad(LoadNotificationName, handler);
        LoadWithSceneTransition(sceneName);
    }

    public static void LoadWithSceneTransition(string sceneName, string LoadNotificationName, SaveGame saveGame, Dictionary<string, object> userInfo = null)
    {
        RunOnLoad(LoadNotificationName, saveGame, userInfo);
        LoadWithSceneTransition(sceneName);
    }

    public static void LoadWithSceneTransition(string sceneName)
    {
        // Input is blocked by disabling the EventSystem while the transition loads.
        EventSystem evs = Object.FindObjectOfType<EventSystem>();

        if (evs)
        {
            evs.enabled = false;
        }

        PrefabLoader.Load("SceneTransition", delegate (GameObject go)
        {
            if (go)
            {
                GameObject transitionGO = Object.Instantiate(go);
                SceneTransition sceneTransition = transitionGO.GetComponent<SceneTransition>();

                sceneTransition.NextSceneName = sceneName;
            }
            else
            {
                // If the transition prefab is not available, the scene is loaded directly.
                SceneManager.LoadScene(sceneName);
            }
        });
    }
}
