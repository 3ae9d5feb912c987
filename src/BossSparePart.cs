/*
 * Breakable boss piece. Damage destroys it only for MagneticArrow2 hits. Touching the hero, or any
 * non-spare-part collider whose name contains "collider", also breaks it, with a one-in-three item
 * drop.
 */
using UnityEngine;

public class BossSparePart : BossDamageable
{
    public GameObject explosion;

    public override void Damage(Collider c, Vector3 position, Projectile.ProjectileType type)
    {
        Debug.Log("touch "+type);
        if (type == Projectile.ProjectileType.MagneticArrow2)
        {
            // Destroy is deferred to the end of the frame, so the position is still valid for the
            // explosion.
            Destroy(gameObject);
            Utils.Instantiate(explosion, transform.position, Quaternion.identity);
        }
    }

    void OnTriggerEnter(Collider c)
    {
        if ((c.name.Contains("collider") && !c.name.Contains("sparePart")) || c.name == "heroCollider")
        {
            Destroy(gameObject);
            Utils.Instantiate(explosion, transform.position, Quaternion.identity);
            if (Random.Range(0, 3) == 0)
            {
                Utils.SafeGenerateItem(transform.position);
            }
        }
    }

    void Update()
    {
        CheckPause(MasterManager.playerMasterPause());
    }
}
