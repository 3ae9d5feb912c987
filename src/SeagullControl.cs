/*
 * Flies a seagull around a target point. Each fixed step first picks animation clips and random
 * events, then steers pitch, yaw and roll toward the target plus a random offset, and moves
 * forward at a constant per-bird speed. The offset is redrawn at random intervals, so birds
 * sharing a target scatter around it inside a box of ±radius horizontally and ±radiusY vertically.
 * Without an assigned target, Start creates one at the bird's start position. The accumulated
 * angles field is the only steering state, and the rotation is slerped toward it every step.
 */
using System;
using UnityEngine;
using Bossanova;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;
using Extensions;


public class SeagullControl : MonoBehaviour
{
    /// <summary>
    /// Point the bird circles around; when left empty, Start fills it with a newly created object.
    /// </summary>
    public Transform targetTransform;

    private Animation anim;
    private float lastAnimStart;
    private float animLength;

    private float speed;

    private Vector3 targetOffset;

    public float radius = 10f;
    public float radiusY = 5f;

    public float speedMin = 5f;
    public float speedMax = 6f;

    public float angleSpeed = 90f;
    public float angleSpeedY = 90f;

    /// <summary>
    /// Euler angles the rotation is steered toward: x is pitch, y is heading and z is bank, built
    /// up across steps in MoveControl.
    /// </summary>
    private Vector3 angles = Vector3.zero;

    // Use this for initialization
    private void Start ()
    {
        anim = GetComponentInChildren<Animation>();
        animLength = anim.clip.length;
        lastAnimStart = Time.time;
        // Random playback speeds keep neighbouring birds from flapping and gliding in step.
        anim["seagull_001_fly_1_60"].speed = Random.Range (1f, 2.5f);
        anim["seagull_002_glide_1_150"].speed = Random.Range (1f, 3.0f);
        speed = Random.Range (speedMin, speedMax);
        angles.y = Random.Range (0, 360);
        transform.rotation = Quaternion.Euler (angles);
        targetOffset = new Vector3 (Random.Range (-radius, radius), Random.Range(-radiusY, radiusY), Random.Range (-radius, radius));
        if (targetTransform == null) {
            // The new target is parented to the bird's current parent before the bird itself is
            // moved, so it stays where the bird was placed.
            var go = new GameObject (name + "Target");
            go.transform.position = transform.position;
            targetTransform = go.transform;
            go.transform.parent = transform.parent;
        }
        transform.parent = transform.root; // eviter la creation et destruction aleatoire d'objets parents
    }

    private void AnimationControl ()
    {
        // One draw serves every check below, so an event with a smaller threshold fires only on
        // steps where the larger thresholds also pass; since the squeak and retarget means are
        // equal, a squeak step is always a retarget step too.
        var rand = Random.Range (0f, 1f);
        float meanSqueakInterval = 10f;
        float meanLookInterval = 6f;
        float meanTargetingInterval = 10;
        float crossFadeTime = 0.8f;

        // Once the current clip has run its length, the glide clip follows 20% of the time and the
        // fly clip otherwise, and that clip's length becomes the next wait.
        if (Time.time - lastAnimStart > animLength)
        {
            if (rand < 0.2f)
            {
                anim.CrossFade ("seagull_002_glide_1_150", crossFadeTime);
                animLength = anim ["seagull_002_glide_1_150"].length;
            }
            else
            {
                anim.CrossFade ("seagull_001_fly_1_60", crossFadeTime);
                animLength = anim ["seagull_001_fly_1_60"].length;
            }
            lastAnimStart = Time.time;
        }
       
        // deltaTime divided by a mean, used as a per-step chance, gives on average one event every
        // mean seconds: with a 0.02 s step and a 6 s mean the chance is about 0.0033, roughly once
        // per 300 steps.
        if (rand < Time.deltaTime / meanLookInterval)
        {
            anim.Blend ("seagull_004_lookAround_1_95");
        }

        // Squeaks never overlap: the check is skipped while the squeak clip or the audio source is
        // still playing, and volume and pitch are re-randomised before each play.
        if (rand < (Time.deltaTime / meanSqueakInterval)
            && !anim.IsPlaying("seagull_003_squeak_1_31")
            && !GetComponent<AudioSource>().isPlaying)
        {
            anim.Blend("seagull_003_squeak_1_31");
            GetComponent<SoundVariation>().ReInitVolumeAndPitch();
            GetComponent<AudioSource>().Play();
        }

        if (rand < (Time.deltaTime / meanTargetingInterval))
        {
            targetOffset = new Vector3(Random.Range(-radius, radius), 
                Random.Range(-radiusY, radiusY), 
                Random.Range(-radius, radius));
        }
    }

    private void MoveControlOld ()
    {
        Vector3 forward = transform.forward;
        Vector3 distance = targetTransform.position + targetOffset - transform.position;
        distance.Normalize ();

        Vector3 az = Vector3.Cross (forward, distance);
        float rz = Vector3.Dot (az, transform.up);

        if (rz > 0.7f)
            rz = 0.7f;
        if (rz < -0.7f)
            rz = -0.7f;

        Debug.Log (rz);

        Quaternion q = Quaternion.LookRotation (distance);
        transform.rotation = Quaternion.Slerp (transform.rotation, q, Time.deltaTime * 0.25f);

        transform.position += transform.forward * Time.deltaTime * speed;

    }

    private void MoveControl ()
    {
        float upDown, leftRight;
        var targetPosition = targetTransform.position + targetOffset;
        // The target height is held at y 1 or higher.
        if (targetPosition.y < 1)
        {
            targetPosition.y = 1;
        }

        var distance = targetPosition - transform.position;
        distance = distance.normalized;

        // A 0.4 dead band keeps the bird from bobbing around the target height; a target below
        // gives +1, which raises pitch x and tips the nose down.
        if (targetPosition.y < transform.position.y - 0.4f)
        {
            upDown = 1;
        } else if (targetPosition.y > transform.position.y + 0.4f)
        {
            upDown = -1;
        } else
        {
            upDown = 0;
        }

        // A target to the left, or almost straight behind (forward dot under -0.9), turns the bird
        // left, so a target directly behind still gets a turn instead of falling into the 0 case.
        if (Vector3.Dot(transform.right, distance) < -0.05f //  all x
		    || Vector3.Dot(transform.forward, distance) < - 0.9f) // => all z
		{
			leftRight = -1;
		} else if (Vector3.Dot(transform.right, distance) > 0.05f) //  all x
		{
			leftRight = 1;
		} else
		{
			leftRight = 0;
		}

		upDown = Mathf.Clamp(upDown,-1, 1);
		leftRight = Mathf.Clamp(leftRight,-1, 1);

		// Without a pitch command, pitch decays by 8% per step back toward level; bank does the
		// same below, e.g. a bank of 30 becomes 27.6 after one step.
		if (upDown != 0)
        {
            angles.x += upDown * angleSpeedY * Time.deltaTime;
        } else
        {
            angles.x *= 0.92f;
        }

        // Bank is driven with the opposite sign to the heading change made below.
        if (leftRight != 0)
        {
            angles.z -= leftRight * angleSpeed * Time.deltaTime;
        } else
        {
            angles.z *= 0.92f;
        }

        angles.x = Mathf.Clamp(angles.x, -40, 40f);

        angles.z = Mathf.Clamp(angles.z, -30, 30);

        angles.y += leftRight * Time.deltaTime * angleSpeed;

        // Heading is kept within ±360.
        if (angles.y > 360)
            angles.y -= 360;
        if (angles.y < -360)
            angles.y += 360;

        transform.position += transform.forward * Time.deltaTime * speed;
        // The slerp factor is a fixed 0.2 per step, so the turn rate depends on the fixed timestep
        // rather than on deltaTime.
        transform.rotation = Quaternion.Slerp (transform.rotation, Quaternion.Euler (angles), 0.2f);
    }

    private void FixedUpdate ()
    {
        AnimationControl ();
        MoveControl ();
    }
}
