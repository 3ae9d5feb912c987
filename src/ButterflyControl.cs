/*
 * Moves a small flier toward a randomly shifting point near a target in FixedUpdate. It steers
 * only by pitch, roll and yaw while always moving forward, and drifts away from the player when
 * close. AnimationControl renews the wing-beat speed at the end of each clip and sometimes picks a
 * new offset. MoveControl turns toward the target plus that offset. Start gives each instance its
 * own scale, speed and heading. It creates a helper target when none is assigned, and OnDestroy
 * removes it.
 */
using UnityEngine;

public class ButterflyControl : MonoBehaviour
{
    public Transform targetTransform;
    private GameObject target;
    private Animation anim;
    private float lastAnimStart;
    private float animLength;
    private float speed;
    private Vector3 targetOffset;
    public float radius = 1.0f;
    public float radiusY = 0.5f;
    private Vector3 angles = Vector3.zero;
    private GameObject player;

    void Start()
    {
        anim = GetComponentInChildren<Animation>();
        animLength = anim.clip.length;
        lastAnimStart = Time.time;
        // Cached here and looked up again in MoveControl if it is lost.
        player = GameObject.FindGameObjectWithTag("Player");

        anim["butterfly_001_fly_1_40"].speed = Random.Range(4.0f, 6.0f);

        speed = Random.Range(0.5f, 1.0f);
        anim.CrossFade("butterfly_001_fly_1_40");


        angles.y = Random.Range(0, 360);
        transform.rotation = Quaternion.Euler(angles);

        // A random uniform scale between 1.2 and 1.8 varies the size of each instance.
        float scale = Random.Range(1.2f, 1.8f);
        transform.localScale = Vector3.one * scale;

        targetOffset = new Vector3(Random.Range(-radius, radius), Random.Range(-radiusY, radiusY), Random.Range(-radius, radius));

        if (targetTransform == null)
        {
            target = new GameObject(name + "Target");
            target.transform.position = transform.position;
            target.transform.parent = Utils.GetDynamicTransform(Utils.GetLevelOf(gameObject));
            targetTransform = target.transform;
        }
    }
    void AnimationControl()
    {
        float rand = Random.Range(0, 1.0f);

        // The target offset changes with probability deltaTime / 0.5 per step. At a 0.02 s step
        // that is 0.04, or about two changes per second.
        float frequency = 0.5f;
        float animBlendSpeed = 0.8f;

        // Change animation
        if (Time.time - lastAnimStart > animLength)
        {
            anim.CrossFade("butterfly_001_fly_1_40", animBlendSpeed);

            speed = Random.Range(0.6f, 1.2f);
            // A new flight speed and flap rate are rolled each time the clip ends.
            anim["butterfly_001_fly_1_40"].speed = Random.Range(6.0f, 10.0f);
            animLength = anim["butterfly_001_fly_1_40"].length;

            lastAnimStart = Time.time;
        }


        // Change Target
        if (rand < Time.deltaTime / frequency)
        {
            targetOffset = new Vector3(Random.Range(-radius, radius), Random.Range(-radiusY, radiusY), Random.Range(-radius, radius));
        }
    }
    void MoveControl()
    {
        float speedRot = 60.0f;
        float newX, newZ;

        Vector3 finalTarget = targetTransform.position + targetOffset;
        // Keeps the aim point at least 1 unit high.
        if (finalTarget.y < 1.0f)
        {
            finalTarget.y = 1.0f;
        }

        Vector3 vectTarget = finalTarget - transform.position;
        vectTarget.Normalize();

        // Look target verticaly
        if (finalTarget.y < transform.position.y - 0.05f)
        {
            newX = 1;
        }
        else if (finalTarget.y > transform.position.y + 0.05f)
        {
            newX = -1;
        }
        else
        {
            newX = 0;
        }

        // A target to the left gives -1. A target almost straight behind (forward dot < -0.9) also
        // forces -1 so the flier does not stall between sides.
        if (Vector3.Dot(transform.right, vectTarget) < -0.05f ||
            Vector3.Dot(transform.forward, vectTarget) < -0.9f)
        {
            newZ = -1;
        }
        else if (Vector3.Dot(transform.right, vectTarget) > 0.05f)
        {
            newZ = 1;
        }
        else
        {
            newZ = 0;
        }

        newX = Mathf.Clamp(newX, -1, 1);
        newZ = Mathf.Clamp(newZ, -1, 1);

        if (newX != 0)
        {
            angles.x += newX * speedRot * Time.deltaTime;
        }
        else
        {
            // Without input the angle shrinks by 8% per step toward level.
            angles.x *= 0.92f;
        }
        if (newZ != 0)
        {
            angles.z -= newZ * speedRot * Time.deltaTime;
        }
        else
        {
            angles.z *= 0.92f;
        }

        // Pitch is limited to ±20 degrees and roll to ±30.
        angles.x = Mathf.Clamp(angles.x, -20, 20);
        angles.z = Mathf.Clamp(angles.z, -30, 30);
        // Yaw turns in the same direction as the roll input, at 60 degrees per second.
        angles.y += newZ * Time.deltaTime * speedRot;
        if (angles.y > 360.0f)
        {
            angles.y -= 360;
        }
        if (angles.y < -360.0f)
        {
            angles.y += 360;
        }

        ////////////////////////
        // Repel from hero
        float driftDist = 2;
        Vector3 inertia = Vector3.zero;

        if (!player)
        {
            player = GameObject.FindGameObjectWithTag("Player");
        }
        else
        {
            Vector3 dist = transform.position - (player.transform.position + Vector3.up);
            float mag = dist.magnitude;

            if (mag < driftDist)
            {
                // The push grows as the player gets nearer. At distance 1.5 with driftDist 2 it is
                // 0.5 × offset × deltaTime × 2, directed away from a point 1 unit above the
                // player.
                inertia = (driftDist - mag) * dist * Time.deltaTime * 2;
            }
            // Drops only a downward push, so the player never drives the flier toward the ground.
            if (inertia.y < 0)
            {
                inertia = new Vector3(inertia.x, 0, inertia.z);
            }
        }

        // Forward motion + interia
        transform.position += transform.forward * Time.deltaTime * speed + inertia;

        // Rot Target happy letat
        transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.Euler(angles), 0.1f);
    }
    void FixedUpdate()
    {
        AnimationControl();
        MoveControl();
    }

    private void OnDestroy()
    {
        if (target != null)
        {
            Destroy(target);
        }
    }
}
