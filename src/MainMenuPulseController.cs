/*
 * Drives an Animator's "Highlighted" bool from a check that subclasses override, and the base
 * check returns false. On enable the check runs at once when the save game is known. Otherwise it
 * waits for the controller to load the save game and caches it first, so later enables run
 * immediately.
 */
#region

using Rebar.Config;
using Rebar.Saving;
using Rebar.Saving.Preferences;
using UnityEngine;

#endregion

public class MainMenuPulseController : MonoBehaviour
{
    public GameSceneController Controller;
    public Animator Animator;

    public SaveGame SaveGame { get; private set; }
    public Catalog Catalog { get; private set; }

    protected virtual void Awake()
    {
        if (Animator == null)
        {
            // With no Animator assigned in the editor, the one on this object is used.
            Animator = GetComponent<Animator>();
        }

        Catalog = Catalog.Instance;
    }

    private void OnEnable()
    {
        if (SaveGame != null)
        {
            UpdateHighlight();
        }
        else
        {
            Controller.RunWhenSaveGameLoaded(() =>
            {
                SaveGame = Controller.SaveGame;
                UpdateHighlight();
            });
        }
    }

    protected void UpdateHighlight()
    {
        bool highlighted = CheckShouldBeHighlighted();
        Animator.SetBool("Highlighted", highlighted);
    }

    protected virtual bool CheckShouldBeHighlighted()
    {
        return false;
    }
}
