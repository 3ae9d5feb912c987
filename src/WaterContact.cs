/*
 * Drives water effects for a character shaped like a cylinder. On each physics step a sphere at
 * its feet is tested against Utils.waterMask. The result, with the movement state pushed in
 * through SetParams, sets emission for ripple, foam, run-splash and droplet particle systems and
 * spawns entry splashes. Awake replaces the effect prefab fields with spawned instances that
 * FixedUpdate keeps under the character at water height.
 */
using UnityEngine;

public class WaterContact : MonoBehaviour
{
    public float height = 1.6f;		//Height of the cylinder
    public float radius = 0.3f;		//Radius of the cylinder
    public float vOffset = 0f;

    public bool enableTeleport = false;

    bool isWalking = false;
    bool isJumping = false;

    Vector3 moveDirection = Vector3.zero;
    Vector3 waterRef = Vector3.zero;

    float particleMagnitude = 0.0f;

    /// <summary>
    /// Starts above dropletDuration, so no droplets emit until the character has been soaked;
    /// ReinitDryTime restores this to stop droplets at once.
    /// </summary>
    float timeSinceDry = 100.0f;
    float dropletDuration = 20.0f;

    /// <summary>
    /// A direction.y below -1 counts as a fall for entry splashes, and magnitude scales ripples,
    /// foam and run splashes.
    /// </summary>
    public void SetParams(bool walk, bool jump, Vector3 direction, float magnitude)
    {
        isWalking = walk;
        isJumping = jump;
        moveDirection = direction;
        particleMagnitude = magnitude;
    }

    public void ReinitDryTime()
    {
        timeSinceDry = 100.0f;
    }

    ParticleSystem[] rippleParticleSystems;
    ParticleSystem[] foamParticleSystems;
    ParticleSystem[] dropletsParticleSystems;
    ParticleSystem[] runSplashesParticleSystems;

    public GameObject ripples;
    public GameObject foam;
    public GameObject runSplashes;

    void SetWaterParticlesRate(float f)
    {
        if (ripples != null)
        {
            if (rippleParticleSystems != null)
            {
                foreach (var ps in rippleParticleSystems)
                {
                    ps.emissionRate = 10 * f;
                }
            }
        }

        if (foam != null)
        {
            if (foamParticleSystems != null)
            {
                foreach (var ps in foamParticleSystems)
                {
                    ps.emissionRate = 100 * f;
                }
            }
        }
    }

    void SetDropletsRate(float f)
    {
        if (dropletsParticleSystems != null)
        {
            foreach (var ps in dropletsParticleSystems)
            {
                ps.emissionRate = 20 * f;
            }
        }
    }

    void SetRunSplashesRate(float f)
    {
        if (runSplashes)
        {
            if (runSplashesParticleSystems != null)
            {
                foreach (var ps in runSplashesParticleSystems)
                {
                    ps.emissionRate = 100 * f;
                }
            }
        }
    }

    // Use this for initialization
    void Awake()
    {
        if (ripples != null)
        {
            // From here on the field holds the spawned instance, not the prefab; this is what the
            // class moves and later destroys.
            ripples = Utils.Instantiate(ripples);

            if (enableTeleport)
                TeleportUtils.AddToTeleportList(ripples);

            rippleParticleSystems = ripples.GetComponentsInChildren<ParticleSystem>();
        }

        if (foam != null)
        {
            foam = Utils.Instantiate(foam);

            if (enableTeleport)
                TeleportUtils.AddToTeleportList(foam);

            foamParticleSystems = foam.GetComponentsInChildren<ParticleSystem>();
        }

        SetWaterParticlesRate(0);

        if (runSplashes != null)
        {
            runSplashes = Utils.Instantiate(runSplashes, Vector3.zero, Quaternion.identity);

            if (enableTeleport)
                TeleportUtils.AddToTeleportList(runSplashes);

            runSplashesParticleSystems = runSplashes.GetComponentsInChildren<ParticleSystem>();
        }

        SetRunSplashesRate(0);

        // Droplets are an optional child of this object rather than a spawned effect, so they
        // travel with the character.
        if (transform.Find("droplets"))
        {
            dropletsParticleSystems = transform.Find("droplets").GetComponentsInChildren<ParticleSystem>();
        }

        SetDropletsRate(0);
    }

    /// <summary>
    /// Emission stops first and the detached effects are destroyed 10 seconds later, so particles
    /// already emitted can play out.
    /// </summary>
    void OnDestroy()
    {
        SetWaterParticlesRate(0);
        Destroy(foam, 10);
        Destroy(ripples, 10);

        SetRunSplashesRate(0);
        Destroy(runSplashes, 10);
    }

    bool lastWaterContact = false;

    void FixedUpdate()
    {
        UpdateCollisions();

        if (ripples)
        {
            ripples.transform.position = new Vector3(transform.position.x,
                waterRef.y + 0.01f,
                transform.position.z);
        }

        if (foam)
        {
            foam.transform.position = new Vector3(transform.position.x,
                waterRef.y + 0.01f,
                transform.position.z);
        }

        if (runSplashes)
        {
            runSplashes.transform.position = new Vector3(transform.position.x,
                waterRef.y + 0.01f,
                transform.position.z);
        }

        // The droplet rate falls linearly with time since soaking: after 5 seconds it is 1 - 5 /
        // 20 = 0.75, or 15 droplets per second, and after 20 seconds it is zero.
        SetDropletsRate(1.0f - Mathf.Clamp((timeSinceDry) / dropletDuration, 0.0f, 1.0f));
        timeSinceDry += Time.deltaTime;
    }

    /// <summary>
    /// The test sphere's center is radius + vOffset above the pivot, so its bottom sits vOffset
    /// above the pivot. The last collider OverlapSphere returns supplies the surface position.
    /// </summary>
    void UpdateCollisions()
    {
        //Check if the position of the spheres are colliding with something
        if (Physics.CheckSphere(transform.position + Vector3.up * (radius+vOffset), radius, Utils.waterMask))
        {
            Collider[] cols = Physics.OverlapSphere(transform.position + Vector3.up * (radius + vOffset), radius, Utils.waterMask);

            Collider col = null;
            foreach (var c in cols)
            {
                col = c;
            }

            waterRef = col.transform.position;

            // Splashes only on the first step of contact and only when jumping or when
            // moveDirection.y is below -1; a vertical value under 3 picks the small prefab,
            // otherwise the large one.
            if (!lastWaterContact && (isJumping || moveDirection.y < -1))
            {
                Vector3 position = new Vector3(transform.position.x, col.transform.position.y, transform.position.z);

                if (Mathf.Abs(moveDirection.y) < 3)
                {
                    Utils.Instantiate(Resources.Load("Prefabs/Effects/Particles/Water/littleWaterSplashDroplets"), position, Quaternion.identity);
                }
                else
                {
                    Utils.Instantiate(Resources.Load("Prefabs/Effects/Particles/Water/waterSplashDroplets"), position, Quaternion.identity);
                }

                Utils.Instantiate(Resources.Load("Prefabs/Utils/waterSplashSound"), position, Quaternion.identity);
            }

            // Rates are updated only from the second contact step on, so the entry step leaves
            // them unchanged.
            if (lastWaterContact)
            {
                waterRef = col.transform.position;

                if (transform.position.y < col.transform.position.y - 0.5f * height)
                {
                    timeSinceDry = 0f;
                }

                // Jumping with the pivot less than 0.2 × height below the surface stops ripples
                // and foam. Otherwise they emit while the pivot is within one height of the
                // surface, at 0.4 + 0.6 × magnitude. For example, magnitude 0.5 gives 0.7, which
                // is 7 ripples and 70 foam particles per second.
                if (isJumping && transform.position.y > col.transform.position.y - 0.2f * height)
                {
                    SetWaterParticlesRate(0f);
                }
                else
                {
                    if (transform.position.y > col.transform.position.y - height)
                    {
                        SetWaterParticlesRate(0.4f + 0.6f * particleMagnitude);
                    }
                    else
                    {
                        SetWaterParticlesRate(0f);
                    }
                }

                if (isWalking)
                {
                    SetRunSplashesRate(particleMagnitude);
                }
                else
                {
                    SetRunSplashesRate(0f);
                }
            }

            lastWaterContact = true;
        }
        else
        {
            // Leaving water stops ripples, foam and run splashes at once, while droplets keep
            // fading on their own timer.
            SetWaterParticlesRate(0f);
            SetRunSplashesRate(0f);
            lastWaterContact = false;
        }
    }
}
