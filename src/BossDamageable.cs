/*
 * Raycast hits become Fruit-type hits on the three-argument Damage, which does nothing unless
 * overridden.
 */
using UnityEngine;

public class BossDamageable : PausableMonoBehaviour
{
    public virtual void Damage(RaycastHit info)
    {
        Damage(info.collider, info.point, Projectile.ProjectileType.Fruit);
    }

    public virtual void Damage(Collider c, Vector3 position, Projectile.ProjectileType type)
    {
        
    }
}
