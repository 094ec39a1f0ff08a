using UnityEngine;

public class DialogInitialization : MonoBehaviour
{
    public GameObject DialogPrefab;
	
	// Unity calls Awake when the first scene loads; that is when the start-up steps run.
	void Awake() { DoInitialization(); }

	void DoInitialization()
	{
        // Until this runs, Dialog.ShowAlert falls back to GUIDialog.
        Dialog.InitializeWithDialogPrefab(DialogPrefab);
	}
}
