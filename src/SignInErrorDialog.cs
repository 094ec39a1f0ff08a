/*
 * Fills the sign-in error dialog's text fields: the profile name, the last sync time and the label
 * of the second button.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class SignInErrorDialog : Dialog
{
    public Text CurrentProfileNameTextBox;
    public Text LastSyncedTextBox;

    private DateTime lastSynced;

    public string ProfileName
    {
        get
        {
            return CurrentProfileNameTextBox.text;
        }
        set
        {
            CurrentProfileNameTextBox.text = value;
        }
    }

    public DateTime LastSynced
    {
        get
        {
            return lastSynced;
        }
        set
        {
            lastSynced = value;
            // default(DateTime) has year 1, so an unset time shows "never". Otherwise the "g"
            // format gives the culture's short date and short time.
            if (lastSynced.Year < 2)
            {
                LastSyncedTextBox.text = "Last synced: never";
            }
            else
            {
                LastSyncedTextBox.text = "Last synced: " + lastSynced.ToString("g");
            }
        }
    }

    public string DontLoginOptionTitle
    {
        get
        {
            // The label is the first Text found under Buttons[1].
            return Buttons[1].GetComponentInChildren<Text>().text;
        }
        set
        {
            Buttons[1].GetComponentInChildren<Text>().text = value;
        }
    }
}
