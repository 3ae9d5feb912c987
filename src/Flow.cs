/*
 * Stretches the object along its forward axis each frame to the first hit on the wind-flow mask,
 * using its starting z scale both as ray length and as the full length. When isPowered is 0 it
 * collapses to zero length.
 */
using UnityEngine;

public class Flow : Mechanics
{
    public float maxVelocity = 7f;
    public bool verticalFlow = false;
    public bool ray = true;

    private float initZScale = 1f;

    void Start()
    {
        initZScale = transform.localScale.z;
    }

    void Update()
    {
        if (!ray)
            return;

        RaycastHit hit;
        // The ray length is the starting z scale, so the flow can shorten but never grow past its
        // placed length.
        bool b = Physics.Raycast(transform.position, transform.forward, out hit, initZScale, Utils.windFlowMask);
        // With no power the hit point is forced onto the object's own position, which makes the z
        // scale 0.
        if (isPowered == 0)
        {
            b = true;
            hit.point = transform.position;
        }

        if (b)
            transform.localScale = new Vector3(transform.localScale.x, transform.localScale.y, (hit.point - transform.position).magnitude);
        else
            transform.localScale = new Vector3(transform.localScale.x, transform.localScale.y, initZScale);
    }
}
