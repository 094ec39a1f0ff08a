/*
 * Destroys this object on Start with DestroyPercent chance.
 */
using UnityEngine;

public class RandomDestroyAtStart : MonoBehaviour {

    [Range(0,100)]
    public int DestroyPercent = 50;
	// Use this for initialization
	void Start () {
        // Range yields 0–99, so 0 never destroys and 100 always does.
        if(Random.Range(0,100)<DestroyPercent){
            Destroy(gameObject);
        }
	}
}
