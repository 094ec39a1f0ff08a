/*
 * Wait dialog with an optional title and a cancel button at Buttons[1]. Title reads as null and
 * ignores writes when no title field is set.
 */
using UnityEngine;
using UnityEngine.UI;

public class WaitDialog : Dialog
{
    public Text TitleField;

    public string Title
    {
        get
        {
            return TitleField == null ? null : TitleField.text;
        }
        set
        {
            if (TitleField)
            {
                TitleField.text = value;
            }
        }
    }

    public bool CancelButtonVisible
    {
        get
        {
            return Buttons[1].gameObject.activeSelf;
        }
        set
        {
            Buttons[1].gameObject.SetActive(value);
            // Escape closes the dialog only while the cancel button shows.
            CanCloseWithEscape = value;
        }
    }
}
