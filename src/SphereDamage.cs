/*
 * On spawn, deals one damage with a knockback of length 3 pointing away from this sphere, but only
 * if a point one controller height above the player is within 3 units.
 */
using UnityEngine;

public class SphereDamage : MonoBehaviour {

	void Start()
	{
        GameObject player = MasterManager.player;
        if (player != null)
        {
            Vector3 v = player.transform.position + MasterManager.playerCharacterController.height * Vector3.up - transform.position;
            if (v.sqrMagnitude < 9.0f)
            {
                MasterManager.playerControl.Damage(1.0f, v.normalized * 3.0f, gameObject.GetInstanceID(), "lightning");
            }
        }

	}
}
