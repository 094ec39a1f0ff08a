/*
 * Starts the Animator at a random point in its playback.
 */
using UnityEngine;

public class RandomAnimationStartTime : MonoBehaviour {

    public int MaxSeconds;

	// Use this for initialization
	void Start () {	
	    // Integer overload, max exclusive: MaxSeconds 5 gives 0–4 seconds.
	    GetComponent<Animator>().Update(Random.Range(0, MaxSeconds));
	}
}
