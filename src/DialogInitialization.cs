using UnityEngine;

public class DialogInitialization : MonoBehaviour
{
    public GameObject DialogPrefab;
	
	void DoInitialization()
	{
        // Until this runs, Dialog.ShowAlert falls back to GUIDialog.
        Dialog.InitializeWithDialogPrefab(DialogPrefab);
	}
}
