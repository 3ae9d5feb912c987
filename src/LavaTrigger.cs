/*
 * Hurts the hero by 1 on a physical collision.
 */
using UnityEngine;

public class LavaTrigger : MonoBehaviour {
	void OnCollisionEnter(Collision c) {
        Debug.Log("OnTrigger Enter " + Utils.GetFullName(c.gameObject));
		if(c.collider.name == "heroCollider") {
			// The knockback runs along the colliding transform's forward, with magnitude 1.
			Vector3 dir = c.transform.forward;
			c.transform.parent.GetComponent<MainCharacterControl>().Damage(1, dir.normalized*1, Time.renderedFrameCount, "lavaTrigger");
		}
	}
}
