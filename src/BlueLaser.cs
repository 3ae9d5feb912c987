/*
 * Stretches a beam child forward from this object to the first hit on laserMask, up to 250 units,
 * every frame. When the object hit differs from the last one, a spark prefab appears at the hit
 * point and a blue-bomb explosion follows there two seconds later.
 */
using UnityEngine;
using System.Collections;

public class BlueLaser : MonoBehaviour
{
	private GameObject lastTouchedGameObject;
	private Transform laser;
	private float maxDistance = 250f;

	void Start ()
	{
		laser = transform.Find("laser");

		RaycastHit hit;

		bool success = Physics.Raycast(transform.position, transform.forward, out hit, maxDistance, Utils.laserMask);
			
		if (success) 
		{
			// Recording the first target at Start keeps a beam that already touches something from
			// sparking on its first frame.
			lastTouchedGameObject = hit.collider.gameObject;
		}
	}
	
	private System.Collections.IEnumerator CreateLightningWithPreSparkCoroutine(Vector3 p)
	{
		GameObject g = Utils.Instantiate("Prefabs/Effects/Particles/thunderSpark", p, Quaternion.identity);
		yield return new WaitForSeconds(2f);
		float explosionMaxDamage = 200f;
		Projectile.Boom(p, p, Projectile.ProjectileType.BlueBomb);
	}

	private void CreateLightningPreSpark(Vector3 p)
	{
		StartCoroutine(CreateLightningWithPreSparkCoroutine(p));
	}

	void Update ()
	{
		RaycastHit hit;
		
		bool success = Physics.Raycast(transform.position, transform.forward, out hit, maxDistance, Utils.laserMask);
		
		if (success) 
		{
			float distance = (hit.point - transform.position).magnitude;
			
			// The child is scaled on x to the hit distance and centred halfway out, e.g. a 40-unit
			// hit gives scale x 40 at local z 20.
			laser.transform.localScale = new Vector3(distance, 0.5f, 0.5f);
			laser.transform.localPosition = new Vector3(0f, 0f, distance / 2);

			// Sparking only on a change of target keeps a steady beam from re-triggering each
			// frame; a miss leaves the last target as it was.
			if (hit.collider.gameObject != lastTouchedGameObject)
			{
				lastTouchedGameObject = hit.collider.gameObject;
				CreateLightningPreSpark(hit.point);
			}
		}
		else
		{
			laser.transform.localScale = new Vector3(maxDistance, 0.5f, 0.5f);
			laser.transform.localPosition = new Vector3(0f, 0f, maxDistance / 2);
		}	
	}
}
