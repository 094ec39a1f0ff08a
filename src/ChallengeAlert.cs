/*
 * Fills a completion alert with the challenge's formatted text and shows the challenge as its
 * icon.
 */
using UnityEngine;
using UnityEngine.UI;

using Rebar;

public class ChallengeAlert : MonoBehaviour
{
	public Text Description;
	public IconDisplayer Icon;
	public Image Background;
	
	public void SetActiveChallenge(ActiveChallenge challenge)
	{
		Description.text = challenge.DisplayText;
		Icon.DisplayItem = challenge.Challenge;
	}
}
