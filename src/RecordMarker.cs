using Rebar;
using Rebar.Util;
using UnityEngine;
using UnityEngine.UI;


public class RecordMarker : MonoBehaviour 
{
	/// <summary>
	/// Two lines: the name, then the distance with an m suffix, e.g. 250 becomes "250m".
	/// </summary>
	private const string SignStringFormat = "{0}\n{1}m";

	public SpriteRenderer Avatar;
	public Text Text;
	
	public void SetText(string name, int distance)
	{
		Text.text = string.Format (SignStringFormat, name, distance);
	}
}
