/*
 * Passes every hit unchanged to masterBoss, so several colliders can share one damage handler.
 */
using UnityEngine;

public class BossPart : BossDamageable
{
    public BossDamageable masterBoss;

    public override void Damage(Collider c, Vector3 position, Projectile.ProjectileType p)
    {
        masterBoss.Damage(c, position, p);
        
    }
}
