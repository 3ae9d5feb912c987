/*
 * Flies a bird around a target point in FixedUpdate. AnimationControl switches between flap and
 * glide clips when each one ends and sometimes blends in a look-around or a squeak with sound.
 * MoveControl turns the bird through pitch, roll and yaw toward the target plus a random offset,
 * while it always moves forward. Start randomizes speeds and heading, and creates a helper target
 * when none is assigned.
 */
using UnityEngine;

public class EagleControl : MonoBehaviour
{
    public Transform targetTransform;
    private GameObject target;
    private Animation anim;
    private float lastAnimStart;
    private float animLength;
    private Vector3 targetOffset;
    public float radius = 20.0f;
    public float radiusY = 5.0f;
    private float speed = 10.0f;
    private Vector3 angles = Vector3.zero;

    void Start()
    {
        anim = GetComponentInChildren<Animation>();
        animLength = anim.clip.length;
        lastAnimStart = Time.time;

        anim["eagle_001_fly_1_60"].speed = Random.Range(1.0f, 2.5f);
        anim["eagle_002_glide_1_150"].speed = Random.Range(1.0f, 3.0f);
        speed = Random.Range(6.0f, 7.0f);

        angles.y = Random.Range(0, 360);
        transform.rotation = Quaternion.Euler(angles);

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

        float frequencyLookAround = 6;
        float frequencySqueak = 10;
        float frequencyNewTarget = 20;

        float animBlendSpeed = 0.8f;

        // Change animation
        if (Time.time - lastAnimStart > animLength)
        {
            // Each time the clip ends, there is a 40% chance of a glide and otherwise a flap.
            if (rand < 0.4f)
            {
                anim.CrossFade("eagle_002_glide_1_150", animBlendSpeed);
                animLength = anim["eagle_002_glide_1_150"].length;
            }
            else
            {
                anim.CrossFade("eagle_001_fly_1_60", animBlendSpeed);
                animLength = anim["eagle_001_fly_1_60"].length;
            }
            lastAnimStart = Time.time;
        }

        // Blend additional animations
        if (rand < Time.deltaTime / frequencyLookAround)
        {
            // One draw of rand serves every check. With a 0.02 s step the thresholds are about
            // 0.0033 (look around), 0.002 (squeak) and 0.001 (new target), so any draw that picks
            // a new target also passes the other two checks.
            anim.Blend("eagle_004_lookAround_1_95");
        }
        // Squeaks only when neither the squeak clip nor the audio source is already playing.
        if (rand < Time.deltaTime / frequencySqueak &&
			anim.IsPlaying("eagle_003_squeak_1_31") == false &&
			GetComponent<AudioSource>().isPlaying == false)
        {
            anim.Blend("eagle_003_squeak_1_31");
			GetComponent<SoundVariation>().ReInitVolumeAndPitch();
			GetComponent<AudioSource>().Play();
        }

        // Change Target
        if (rand < Time.deltaTime / frequencyNewTarget)
        {
            targetOffset = new Vector3(Random.Range(-radius, radius), Random.Range(-radiusY, radiusY), Random.Range(-radius, radius));
        }
    }
    void MoveControl()
    {	
		float speedRot = 45.0f;
		float newX, newZ;

        Vector3 finalTarget = targetTransform.position + targetOffset;
        // The aim point is never lower than 1 unit.
        if (finalTarget.y < 1.0f)
        {
            finalTarget.y = 1.0f;
        }

        Vector3 vectTarget = finalTarget - transform.position;
        vectTarget.Normalize();

        // Look target verticaly
		if (finalTarget.y < transform.position.y - 0.5f)
		{
			newX = 1;
		}
		else if (finalTarget.y > transform.position.y + 0.5f)
		{
           	newX = -1;
		}
		else
		{
			newX = 0;
		}
        
		// A target nearly straight behind (forward dot < -0.9) forces a turn to the same side each
		// time.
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
		
        // Pitch stays within ±40 degrees and roll within ±30.
        angles.x = Mathf.Clamp(angles.x, -40, 40);
        angles.z = Mathf.Clamp(angles.z, -30, 30);
        angles.y += newZ * Time.deltaTime * speedRot;
        // Keeps yaw within ±360 degrees so it does not grow without bound.
        if (angles.y > 360.0f)
        {
            angles.y -= 360;
        }
        if (angles.y < -360.0f)
        {
            angles.y += 360;
        }

        // Forward motion
        transform.position += transform.forward * Time.deltaTime * speed;
        // Eases 10% per step toward the target angles.
        transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.Euler(angles), 0.1f);
    }
    void FixedUpdate()
    {
		AnimationControl();
        MoveControl();
    }
    
    private void OnDestroy()
    {
        // Destroys only the helper target made in Start, not one assigned in the inspector.
        if (target != null)
        {
            Destroy(target);
        }
    }
}
