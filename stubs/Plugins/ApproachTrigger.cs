// Stand-in for the scene-side caller, outside src, that wakes a boss when the hero comes near
// (LavaGuardian.SetRiseState, CoralBoss.SetRise): when the hero's collider enters this trigger, the target is sent
// the message, once.
using UnityEngine;

public class ApproachTrigger : MonoBehaviour
{
    public GameObject target;
    public string message;
    bool sent;

    void OnTriggerEnter(Collider c)
    {
        if (sent || c.name != "heroCollider") return;
        sent = true;
        target.SendMessage(message);
    }
}
