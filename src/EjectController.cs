/*
 * Counts how far the rider slides along x after ejecting and shows it once it passes 20 metres.
 * Start hides the counter and turns Update off, and Ejected records the starting x and turns
 * Update on.
 */
using UnityEngine;
using UnityEngine.UI;

public class EjectController : MonoBehaviour
{
	private const string	distanceFormat = "{0}m";

	public Text		Counter;
	public GameObject	TextContainer;

	[HideInInspector]
	public Transform	Rider;

	public Animator		Pulsator;

	public GameSceneController GameController;

	private int		startDistance;
	private int		distance;

	public int	Distance
	{
		get
		{
			// Metres since ejection, for example 125 minus a start of 100 gives 25, shown as
			// "25m".
			return distance - startDistance;
		}
	}

	void Start ()
	{
		TextContainer.SetActive(false);

		Counter.text = string.Format(distanceFormat, 0);

		enabled = false;
	}

	public void Ejected()
	{
		distance = startDistance = (int) Rider.position.x;
		enabled = true;
	}

	void	Update()
	{
		int newDistance = (int) Rider.position.x;
		// Make sure to ignore backwards distance.
		if (newDistance > distance)
		{
			// Only the forward gain since the last frame goes into stats, so backing up and
			// returning is not counted twice.
			GameController.SaveGame.Stats.IncrementSlideDistance(newDistance - distance);
			distance = newDistance;
			if (Distance > 20)
			{
				TextContainer.SetActive(true);
				Pulsator.SetTrigger("Pulse");
				Counter.text = string.Format(distanceFormat, Distance);
			}
		}
	}
}
