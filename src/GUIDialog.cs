using System;
using UnityEngine;

/// <summary>
/// The plain IMGUI dialog that Dialog.ShowAlert falls back to until a dialog prefab is set: the
/// title, the message and a yes and an optional no button. The callback gets 0 for yes and 1 for
/// no (DialogResult.Yes and DialogResult.No), and the dialog goes away.
/// </summary>
public class GUIDialog : MonoBehaviour
{
    private string title;
    private string message;
    private string yes;
    private string no;
    private Action<int> callback;

    public static GUIDialog ShowDialog(GameObject parent, string message, string title, string yes, string no, Action<int> callback)
    {
        var dialogObject = new GameObject("GUIDialog");
        if (parent != null)
        {
            dialogObject.transform.SetParent(parent.transform, false);
        }
        var dialog = dialogObject.AddComponent<GUIDialog>();
        dialog.message = message;
        dialog.title = title;
        dialog.yes = yes;
        dialog.no = no;
        dialog.callback = callback;
        return dialog;
    }

    void OnGUI()
    {
        GUILayout.BeginVertical();
        GUILayout.Label(title);
        GUILayout.Label(message);
        GUILayout.BeginHorizontal();
        bool yesClicked = !string.IsNullOrEmpty(yes) && GUILayout.Button(yes);
        bool noClicked = !string.IsNullOrEmpty(no) && GUILayout.Button(no);
        GUILayout.EndHorizontal();
        GUILayout.EndVertical();

        if (yesClicked)
        {
            Close(0);
        }
        else if (noClicked)
        {
            Close(1);
        }
    }

    private void Close(int result)
    {
        // Closed once: a second click before the object is gone does nothing.
        var done = callback;
        callback = null;
        Destroy(gameObject);
        if (done != null)
        {
            done(result);
        }
    }
}
