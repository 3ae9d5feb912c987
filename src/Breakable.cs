/*
 * Destructible object. Damage of at least minPower from a sensitive origin spawns its explosion,
 * optional item drop and impact effect, destroys it and saves a key so OnEnable removes it on
 * later loads. Weaker hits only show the impact and start or extend a shake of the mesh.
 */
using UnityEngine;
using System.Collections;

public class Breakable : Damageable
{
	public float minPower;
	public GameObject explosion;
	public GameObject impact;
	public bool generateItem = true;
	public Utils.SpawnedItem[] spawnedItems;
	public float impactYOffset = 1f;
	public float buzzDelay;
	public float buzzAmplitude;
	public bool safeGenerateItem;

	private MeshRenderer mr;

	private float buzzTime;

	public override void SetDamage(float d, Vector3 speed, int hit, string origin, Projectile.ProjectileType t, Collider c)
	{
		
		Debug.Log("Damage " + d + " " + minPower);

		// Both the damage threshold and the base class's origin check must pass for the object to
		// break.
		if (d >= minPower &&
		    IsSensitive(origin))
		{
			if (explosion != null)
			{
				Utils.Instantiate(explosion, transform.position, transform.rotation);
			}
			if (generateItem)
			{
				// safeGenerateItem takes precedence; otherwise an empty spawnedItems array calls
				// GenerateItem with no item list.
				if (safeGenerateItem)
				{
					Utils.SafeGenerateItem(transform.position);
				}
				else
				{
					if (spawnedItems.Length == 0)
					{
						Utils.GenerateItem(transform.position);
					}
					else
					{
						Utils.GenerateItem(transform.position, spawnedItems);
					}
				}
			}
			if (impact != null)
			{
				Utils.Instantiate(impact, transform.position + impactYOffset * Vector3.up, transform.rotation);
			}
			Destroy(gameObject);

			// Key is the object's full name with value "destroy", which OnEnable checks for.
			SavedGame.Get().items[Utils.GetFullName(gameObject)] = "destroy";
			Debug.Log("Adding destroy key " + Utils.GetFullName(gameObject));

		}
		else
		{
			if (impact != null)
			{
				Utils.Instantiate(impact, transform.position + impactYOffset * Vector3.up, transform.rotation);
			}
			// A shake already running is only reset to its full duration instead of starting a
			// second coroutine.
			if (buzzTime <= 0f)
			{
				StartCoroutine(Buzz());
			}
			else
			{
				buzzTime = buzzDelay;
			}
		}
	}

	private System.Collections.IEnumerator Buzz()
	{
		float buzzTotalTime = buzzDelay;
		buzzTime = buzzDelay;
		Vector3 initPos = mr.transform.position;
		while (buzzTime > 0f)
		{
			// The timer counts down only in game and outside the weapon menu, so the shake pauses
			// there.
			if (GameManager.GetGameState() == GameManager.GameState.Game
				&& GameManager.GetInGameState() != GameManager.InGameState.WeaponMenu)
			{
				float ponderation = 1f;
				float x = Random.Range(-buzzAmplitude, buzzAmplitude);
				float z = Random.Range(-buzzAmplitude, buzzAmplitude);
				// The offset shrinks linearly with remaining time, e.g. halfway through it spans
				// at most half of buzzAmplitude on x and z.
				mr.transform.position = initPos + ponderation * (buzzTime / buzzTotalTime) * new Vector3(x, 0f, z);
				buzzTime -= Time.deltaTime;
			}
			yield return null;
		}
		// Puts the mesh back at its starting position once the shake ends.
		mr.transform.position = initPos;
	}

	private void Start ()
	{
		mr = GetComponentInChildren<MeshRenderer>();
	}

	private void OnEnable()
	{
		if (SavedGame.Get().items.ContainsKey(Utils.GetFullName(gameObject)))
		{
			Destroy(gameObject);
		}
	}
}
