/*
 * Controls a perched eagle that idles toward its starting heading until the player comes within
 * radius and no more than 1 unit below it. It then turns to face the player and plays a stare
 * clip, and on the first step of each approach it unfolds its wings with a sound. Within 2 units
 * it attacks once every attackPeriod seconds, spawning the impact object and pushing the player
 * away. lastAnimStart and animLength are shared by all clip choices, so the clip started last
 * decides when the next idle or stare clip may begin.
 */
using UnityEngine;

public class SittingEagleControl : MonoBehaviour
{
    public GameObject impact;
    private GameObject player;
    private float lastAttackTime;
    private Animation anim;
    private bool playerWasNear;

    private float lastAnimStart;
    private float animLength;

    private Quaternion originalRotation;

    public float radius = 6;
    public float attackPeriod = 2;
    

    // Use this for initialization
    private void Start ()
    {
        player = GameObject.FindGameObjectWithTag("Player");
        // Backdated so an attack can happen as soon as the player is close.
        lastAttackTime = Time.time - attackPeriod;
        transform.rotation = Quaternion.Euler (0, Random.Range (0, 360), 0);
        originalRotation = transform.rotation;
        anim = GetComponentInChildren<Animation>();
        anim["eagle_002_unfoldWings_1_60"].speed = 2;
        lastAnimStart = Time.time;
        animLength = anim.clip.length;
    }

    private void IsPlayerVisibleFrom (Vector3 pos)
    {
    }

    private void IdleAnimationControl ()
    {
        var rand = Random.Range (0f, 1f);
        float meanLookInterval = 5f;

        if (Time.time > lastAnimStart + animLength)
        {
            // The idle speed wanders by up to ±0.1 each time the clip restarts and stays within
            // 0.1 to 1.
            anim["eagle_001_restIdle_1_75"].speed += Random.Range(-0.1f, 0.1f);
            anim["eagle_001_restIdle_1_75"].speed = Mathf.Clamp(anim["eagle_001_restIdle_1_75"].speed, 0.1f, 1f);

            anim.CrossFade ("eagle_001_restIdle_1_75");
            // The idle clip is held for a random 1 to 5 s before the next change.
            animLength = Random.Range(1f, 5f);
            lastAnimStart = Time.time;
        }
        // Look-around blend about once every 5 s on average; after this check the heading eases 5%
        // per step back to the one drawn in Start.
        if (rand < Time.deltaTime / meanLookInterval)
        {
            anim.Blend("eagle_004_lookAround_1_95");
        }


        // rotation vers la position initiale
        transform.rotation = Quaternion.Slerp (transform.rotation, originalRotation, 0.05f);
    }

    private void StareAnimationControl ()
    {
        // stares
        if (Time.time > lastAnimStart + animLength)
        {
            anim.CrossFade ("eagle_006_stare_1_10");
            animLength = anim["eagle_006_stare_1_10"].length;
            lastAnimStart = Time.time;
        }
    }

    private void FixedUpdate ()
    {

        if (!player) {
            player = GameObject.FindGameObjectWithTag("Player");
        }
        if (!player) {
            return;
        }

        Vector3 direction = (player.transform.position - transform.position);
        Vector3 horizontalDirection = new Vector3 (direction.x, 0, direction.z);
        // Straight-line distance, compared against radius and against the attack range of 2.
        float distanceSqr = direction.magnitude;

        horizontalDirection.Normalize ();

        //stop if the player went away
        if (distanceSqr > radius || player.transform.position.y < transform.position.y - 1)
        {
            // Player too far or more than 1 unit lower: the approach ends, so the next approach
            // unfolds the wings again.
            playerWasNear = false;
            IdleAnimationControl ();
            return;
        } else StareAnimationControl ();
        
        // rotation
        Quaternion q = Quaternion.LookRotation (horizontalDirection);
        transform.rotation = Quaternion.Slerp (transform.rotation, q, 0.15f);


        // playerWasNear makes the unfold play only on the first near step of an approach.
        if (!playerWasNear && !anim.IsPlaying("eagle_002_unfoldWings_1_60"))
        {
            anim.CrossFade ("eagle_002_unfoldWings_1_60");
            lastAnimStart = Time.time;
            // The wait is the real play time at the clip's speed minus 0.2 s, so the stare begins
            // just before the unfold ends; a 2 s clip at speed 2 gives 0.8 s.
            animLength = anim["eagle_002_unfoldWings_1_60"].length / anim["eagle_002_unfoldWings_1_60"].speed - 0.2f;

            GetComponent<SoundVariation>().ReInitVolumeAndPitch();
            GetComponent<AudioSource>().Play();
        }


        playerWasNear = true;

        if (distanceSqr < 2 && Time.time >= lastAttackTime + attackPeriod)
        {
            Utils.Instantiate(impact, transform.position + horizontalDirection * 1.5f, Quaternion.identity);


            anim.CrossFade ("eagle_007_attack_1_20", 0.1f);
            lastAnimStart = Time.time;
            // The stare may resume 0.2 s after the attack starts.
            animLength = 0.2f;

            transform.Find("attackSound").GetComponent<AudioSource>().Play();

            lastAttackTime = Time.time;

            var playerControl = player.GetComponent<MainCharacterControl>();
            // Horizontal push of 4 units in the direction from the eagle to the player.
            playerControl.SetEjectState (horizontalDirection * 4, true);
        }
    }
}
