/*
 * Hurts the hero by 1 on entering this trigger.
 */
using UnityEngine;

public class LavaFall : MonoBehaviour {
	void OnTriggerEnter(Collider c) {
		if(c.name == "heroCollider") {
            Vector3 dir = c.transform.position - transform.position;
            // Dropping y keeps the knockback horizontal and away from the lava, at speed 5.
            dir -= dir.y * Vector3.up;
			c.transform.parent.GetComponent<MainCharacterControl>().Damage(1, dir.normalized*5, Time.renderedFrameCount, "lavaWave");
		}
	}
}
