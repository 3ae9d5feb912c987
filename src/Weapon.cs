using UnityEngine;

/// <summary>
/// A held weapon. While selected, its trigger hits what it touches with damage and impactPower;
/// a new hitNumber marks a new swing. Ranged weapons fire their projectile with Shoot, which waits
/// reloadTime between shots, or PureShoot.
/// </summary>
public class Weapon : MonoBehaviour
{
	public bool selected;
	public float range = 20f;
	public float damage = 1f;
	public float impactPower = 3f;
	public string attackName = "defaut";
	[HideInInspector]
	public int hitNumber;

	public GameObject projectile;
	public float projectileSpeed = 20f;
	public float reloadTime = 1f;

	private float lastShotTime = -1000f;

	public bool Shoot(Vector3 origin, Vector3 target)
	{
		if (Time.time < lastShotTime + reloadTime)
		{
			return false;
		}
		PureShoot(origin, target);
		return true;
	}

	public void PureShoot(Vector3 origin, Vector3 target)
	{
		lastShotTime = Time.time;
		if (projectile == null)
		{
			return;
		}
		Vector3 direction = (target - origin).normalized;
		GameObject p = Utils.Instantiate(projectile, origin, Quaternion.LookRotation(direction));
		Projectile pr = p.GetComponent<Projectile>();
		if (pr != null)
		{
			pr.v0 = direction * projectileSpeed;
			pr.range = range;
			pr.origin = transform.root.gameObject;
		}
	}

	void OnTriggerEnter(Collider c)
	{
		if (!selected || c.transform.root == transform.root)
		{
			return;
		}
		Vector3 impact = (c.transform.position - transform.position).normalized * impactPower;
		Damageable d = c.GetComponentInParent<Damageable>();
		GameObject player = Utils.GetPlayer(c.gameObject);
		if (d != null)
		{
			d.SetDamage(damage, impact, hitNumber, attackName, Projectile.ProjectileType.Unknown, c);
		}
		else if (player != null)
		{
			player.GetComponent<MainCharacterControl>().Damage(damage, impact, hitNumber, attackName);
		}
	}
}
