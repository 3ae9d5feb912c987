/*
 * Damages the hero and pushes it away when the collider named heroCollider enters this trigger. A
 * kraken origin pushes twice as hard and passes -1 instead of the frame count.
 */
using UnityEngine;

public class BossCollision : MonoBehaviour
{

    public string origin="boss";

    void OnTriggerEnter(Collider c)
    {
        if (c.name != "heroCollider")
        {
            return;
        }

        Vector3 pushDir = (c.transform.position - transform.position).normalized;

        if (origin == "kraken")
        {
            MasterManager.playerControl.Damage(1f, pushDir * 10f, -1, "kraken");
        } else
        {
            MasterManager.playerControl.Damage(1f, pushDir * 5f, Time.renderedFrameCount, origin);
        }
    }
}
