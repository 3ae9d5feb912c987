/*
 * Copies only the target's position each frame, after Update.
 */
using UnityEngine;

public class TrackTransform : MonoBehaviour {
	public Transform target;
	void LateUpdate() {
		if(target != null)
			transform.position = target.position;
	}
}
