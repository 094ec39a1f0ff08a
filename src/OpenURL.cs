/*
 * Wraps Application.OpenURL in a component method that opens the given URL.
 */
using UnityEngine;

public class OpenURL : MonoBehaviour
{
	public void Open(string URL)
	{
		Application.OpenURL(URL);
	}
}
