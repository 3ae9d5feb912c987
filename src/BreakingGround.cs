/*
 * Ground piece that, one physics step after the hero's collider stays in its trigger, spawns an
 * explosion and destroys itself unless the player controller reports being safe.
 */
using UnityEngine;
using System.Collections;

public class BreakingGround : MonoBehaviour
{
	public bool isBreakable = true;

	private IEnumerator OnTriggerStay(Collider c)
	{
		yield return new WaitForFixedUpdate();

		if (isBreakable
			&& c.name == "heroCollider")
		{
			SafeGround sg = c.GetComponentInParent<SafeGround>();
			if (MasterManager.playerControl != null &&
				!MasterManager.playerControl.IsSafe()
			    )
			{
				Utils.Instantiate("Prefabs/Effects/Particles/Explosion/breakingGroundExplosion", transform.position, transform.rotation);
				Destroy(this.gameObject);
			}
		}
	}
}
