/*
 * Explosive object that blows up after a random 0.15 to 0.5 second delay when damaged, or at once
 * when a trigger that isn't one of its own parents touches it.
 */
using UnityEngine;
using System.Collections;

public class BombFruit : Damageable
{
	public override void SetDamage(float d, Vector3 speed, int hit, string origin, Projectile.ProjectileType t)
	{
		Explode();
	}

	public void Explode()
	{
		StartCoroutine(ExplodeCoroutine(true));
	}

	private System.Collections.IEnumerator ExplodeCoroutine(bool delay)
	{
		// Colliders are removed first so further hits or triggers don't start another explosion
		// during the delay.
		Collider[] cs = GetComponentsInChildren<Collider>();
		foreach (Collider c in cs)
		{
			Destroy(c);
		}

		if (delay)
		{
			yield return new WaitForSeconds(Random.Range(0.15f, 0.50f));
		}

		Projectile.Boom(transform.position, transform.position);
		Destroy(this.gameObject);
	}

	private void OnTriggerEnter(Collider c)
	{
		if (transform.IsChildOf(c.transform))
		{
			return;
		}
		Debug.Log("Boom from " + Utils.GetFullName(c.gameObject));

		StartCoroutine(ExplodeCoroutine(false));
	}
}
