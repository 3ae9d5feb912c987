/*
 * Bobs an object up and down along a sine of game time around a local origin stored at Start. It
 * can also destroy itself once the player is more than 400 units away.
 */
using UnityEngine;

public class FloatingObject : MonoBehaviour
{
    public float offset = 0;
    public bool randomOrientation = true;
    public bool killIfPlayerAway = false;

    public float amplitude = 0.5f;

    public bool zeroAltitude = true;
    private Vector3 origin;

    public bool randomOffset = true;

    private Vector3 direction;

    void Start()
    {
        // A random phase in [-π, π] keeps neighbouring objects from bobbing in step.
        if (randomOffset)
            offset = Random.Range(-Mathf.PI, Mathf.PI);

        // With zeroAltitude, the object bobs around height zero at its placed x and z, losing its
        // placed height.
        if (!zeroAltitude)
        {
            origin = transform.localPosition;
        }
        else
        {
            origin = new Vector3(transform.localPosition.x, 0, transform.localPosition.z);
        }

        direction = transform.InverseTransformVector(Vector3.up);
        direction.Normalize();
    }

    void FixedUpdate()
    {
        // Moves along the parent's up axis by up to ±amplitude, one cycle every 2π seconds. Any
        // other movement of localPosition is overwritten each physics step.
        transform.localPosition = origin + amplitude * Mathf.Sin(Time.time + offset) * (Vector3.up);

        if (killIfPlayerAway)
        {
            if ((MasterManager.player.transform.position - transform.position).magnitude > 400)
            {
                Destroy(gameObject);
            }
        }
    }
}
