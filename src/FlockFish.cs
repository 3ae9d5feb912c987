/*
 * Steers one fish of a flock each frame. ComputeSwimDirection blends a pull toward the flock goal
 * plus a private offset with separation, alignment and cohesion from the other fish, and with
 * pushes away from obstacles and the player. Every radius and weight comes from the FlockManager,
 * which fills others and flock. The fish turns toward the result and moves forward at the flock
 * speed.
 */
using UnityEngine;

public class FlockFish : MonoBehaviour
{
    public GameObject[] others;
    public FlockManager flock;
    public string[] animNames;
    Animation anim;

    public float animSpeedMin = 0.75f;
    public float animSpeedMax = 1.25f;

    Vector3 ownGoal;

    /// <summary>
    /// Falls off linearly to zero at radius, e.g. dist 1 and radius 3 give 0.667; distances past
    /// the radius give 0.
    /// </summary>
    float attenuation (float dist, float radius)
    {
        return Mathf.Clamp(1 - (dist / radius), 0, 1);
    }

    Vector3 ComputeSwimDirection ()
    {
        Vector3 sep = Vector3.zero;
        float factSep = 0;

        Vector3 ali = Vector3.zero;
        float factAli = 0;

        Vector3 coh = Vector3.zero;
        float factCoh = 0;

        Vector3 dirOther = Vector3.zero;
        float otherDist;

        float dist;

        for (int i = 0; i < others.Length; i++)
        {
            // The others array from FlockManager includes this fish. Its own zero offset adds
            // nothing to separation, but its forward and position still count toward alignment and
            // cohesion.
            dirOther = transform.position - others[i].transform.position;
            otherDist = dirOther.magnitude;
            sep += dirOther.normalized * attenuation(otherDist, flock.radiusSeparation);
            ali += others[i].transform.forward * attenuation(otherDist, flock.radiusAlignment);
            coh += others[i].transform.position * attenuation(otherDist, flock.radiusCohesion);
            factCoh += attenuation(otherDist, flock.radiusCohesion);
        }

        // Prevents a divide by zero when no fish is within cohesion range.
        if (factCoh != 0)
        {
            coh /= factCoh;
        }

        Vector3 avoid = Vector3.zero;

        for (int i = 0; i < flock.obstacles.Count; i++)
        {
            dirOther = transform.position - flock.obstacles[i].transform.position;
            // The obstacle's x scale is subtracted as its radius, so the distance is measured to
            // its surface.
            dist = dirOther.magnitude - flock.obstacles[i].transform.localScale.x;
            avoid += dirOther.normalized * attenuation(dist, flock.radiusColliders);
        }

        Vector3 heroDir = Vector3.zero;
        Vector3 heroAvoid = Vector3.zero;

        if (MasterManager.player != null)
        {
            heroDir = transform.position - MasterManager.player.transform.position;
        }

        // With no player, heroDir stays zero and so does this push.
        heroAvoid = heroDir.normalized * attenuation(heroDir.magnitude, flock.radiusHeroSeparation);

        // The private ownGoal offset spreads the fish around the shared goal.
        Vector3 goalDir = (flock.goal.transform.position + ownGoal - transform.position).normalized;

        goalDir = 
			goalDir + 
			sep * flock.factorSeparation + 
			flock.factorAlignment * ali + 
			flock.factorCohesion * (coh - transform.position);

        goalDir = 
			goalDir + 
			heroAvoid  * flock.factorHeroSeparation + 
			avoid * flock.factorColliders;
        
		goalDir.Normalize();

        return goalDir;
    }
    // Use this for initialization
    void Start()
    {
        anim = GetComponentInChildren<Animation>();

        // A random start time and speed keep the fish out of step.
        anim[anim.clip.name].time = Random.Range(0.0f, 1.0f);
        anim[anim.clip.name].speed = Random.Range(animSpeedMin, animSpeedMax);

        ownGoal = Random.insideUnitSphere * flock.randomSubZoneRadius;
    }

    // Update is called once per frame
    void Update()
    {
        // The chance is 0.1 × deltaTime per frame, about once every ten seconds.
        if (Random.Range(0.0f, 1.0f) < 0.1f * Time.deltaTime)
        {
            ownGoal = Random.insideUnitSphere * flock.randomSubZoneRadius;
        }
        if (Random.Range(0.0f, 1.0f) < 0.1f * Time.deltaTime)
        {
            if (animNames.Length > 0)
            {
                anim.CrossFade(animNames[Random.Range(0, animNames.Length)]);
            }
        }

        Vector3 dir;
        dir = ComputeSwimDirection();
        Quaternion oldRot = transform.rotation;
        // LookRotation needs a non-zero direction.
        if (dir != Vector3.zero)
        {
            Quaternion tgtRot = Quaternion.LookRotation(dir);
            transform.rotation = Quaternion.Lerp(transform.rotation, tgtRot, flock.rotSpeed);
        }
        transform.position += flock.speed * transform.forward * Time.deltaTime;
    }
}
