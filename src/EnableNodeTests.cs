/*
 * On Awake, sets TestEnabled to true on every NodeData component of each direct child.
 */
using UnityEngine;

public class EnableNodeTests : MonoBehaviour {

	void Awake() {
		// Only direct children are visited; deeper descendants are not.
		for (int i = 0; i < transform.childCount; i++) {
			NodeData[] comps = transform.GetChild (i).GetComponents<NodeData> ();
			foreach (NodeData comp in comps) {
				comp.TestEnabled = true;
			}
		}
	}

}
