/*
 * Destroys the object when it takes bomb or second magnetic arrow damage, with an optional visual
 * effect and, when propagateExplosion is set, a delayed explosion of its own. The destruction is
 * saved under the object's full name, and OnEnable removes any object already saved, so it stays
 * gone.
 */
using UnityEngine;
using System.Collections;

// Objet dont la destruction déclenche une explosion. (Ex: Gazbonne)
public class Explodable : Damageable {

    public bool enableBomb = true;
    public GameObject explosionPrefab; // Pour l'effet visuel.
    public bool enableMagnetic2;
    public bool propagateExplosion = false;

	/// <summary>
	/// Only the origins "bomb" and "magneticArrow2" have an effect, each gated by its own flag; any
	/// other damage is only logged.
	/// </summary>
	public override void SetDamage(float d, Vector3 speed, int hit, string origin, Projectile.ProjectileType t, Collider c){
		
		Debug.Log("Damage Explodable "+origin);

		if(origin == "bomb" && enableBomb) {
			
			Debug.Log("Explodable Set Damage !");
			
			if(explosionPrefab != null)
				Utils.Instantiate(explosionPrefab, transform.position, Quaternion.identity);
            SavedGame.Get().story[Utils.GetFullName(gameObject)] = "Destroyed";

            if (propagateExplosion)
                Explode();
			else Destroy(gameObject);
		}

		if(origin == "magneticArrow2" && enableMagnetic2) {
			Debug.Log("Explodable Magnetic Set Damage !");

			if(explosionPrefab != null)
				Utils.Instantiate(explosionPrefab, transform.position, Quaternion.identity);
            SavedGame.Get().story[Utils.GetFullName(gameObject)] = "Destroyed";

            if (propagateExplosion)
                Explode();
            else Destroy(gameObject);
        }
	}

    public void Explode()
    {
        StartCoroutine(ExplodeCoroutine());
    }

    IEnumerator ExplodeCoroutine(bool delay = true)
    {
        print("Boom");
        // Destroy colliders
        foreach (Collider c in GetComponentsInChildren<Collider>())
        {
            Destroy(c);
        }

        // Delay
        if (delay)
        {
            yield return new WaitForSeconds(Random.Range(0.15f, 0.5f));
        }

        print("Boom2");

        // Boom
        Projectile.Boom(transform.position, transform.position);

        // Destroy object
        Destroy(gameObject);
    }

    /// <summary>
    /// Any story entry under the full name, whatever its value, removes the object when it is
    /// enabled.
    /// </summary>
    private void OnEnable()
    {
        if (SavedGame.Get().story.ContainsKey(Utils.GetFullName(gameObject)))
        {
            Destroy(gameObject);
        }
    }
}
