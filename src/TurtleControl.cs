/*
 * Drives a sea turtle that the player can ride and that also roams as a wild companion. Each fixed
 * step it checks whether the player character is a child of it. If so, camera-relative input
 * steers it, sailed distance is counted and new wild turtles are spawned around it; otherwise it
 * sinks at random or near a level. Black water blocks motion toward it and makes non-ridden
 * turtles sink. Sinking goes through GetDown, which is one-way: colliders are switched off and the
 * turtle descends until it is destroyed, while speed, animation, volume, particles and waves all
 * follow the smoothed moveDirection.
 */
using Bossanova;
using UnityEngine;

public class TurtleControl : MonoBehaviour
{
    public float radius = 1.5f;

    GameObject mainCamera;
    GameObject player;
    MainCharacterControl playerScript;
    Animator animator;

    GameObject trailLeft;
    GameObject trailRight;

    /// <summary>
    /// Lines the turtle says when black water pushes it back; one is picked at random.
    /// </summary>
    string[] blackWaterText = new string[]{ "Eeeeek !","Gweebek !", "Aaaawk !" };

    bool goDown;

    Collider[] colliders;

    WaterContact waterContact;
    Speaker speaker;

    Rigidbody rb;
    /// <summary>
    /// Smoothed velocity applied to the rigidbody; it is copied to spawned turtles and read through
    /// GetMoveDirection.
    /// </summary>
    Vector3 moveDirection = Vector3.zero;
    float smoothOrientSpeed = 0.2f;

    public Vector3 GetMoveDirection()
    {
        return moveDirection;
    }

    void CreateTrails()
    {
        // The water trail prefab is attached to each arm bone at zero local offset, so it follows
        // the swimming motion.
        Transform attach = transform.Find("turtle/turtleArmature/root/arm1_l/arm2_l/arm3_l/armTrail_l");
        trailLeft = (GameObject)Instantiate(Resources.Load("Prefabs/Effects/waterTrail"),
            attach.position,
            Quaternion.identity);
        trailLeft.transform.parent = attach;
        trailLeft.transform.localPosition = Vector3.zero;

        attach = transform.Find("turtle/turtleArmature/root/arm1_r/arm2_r/arm3_r/armTrail_r");
        trailRight = (GameObject)Instantiate(Resources.Load("Prefabs/Effects/waterTrail"),
            attach.position,
            Quaternion.identity);

        trailRight.transform.parent = attach;
        trailRight.transform.localPosition = Vector3.zero;
    }

    private void Awake()
    {
        mainCamera = GameObject.FindGameObjectWithTag("MainCamera");
        player = MasterManager.player;
        playerScript = MasterManager.playerControl;
        animator = GetComponentInChildren<Animator>();
        speaker = GetComponentInChildren<Speaker>();

        rb = GetComponent<Rigidbody>();

        CreateTrails();

        colliders = GetComponentsInChildren<Collider>();

        waterContact = GetComponent<WaterContact>();

        // Starts sailed-distance tracking at the spawn point, so the first step adds nothing.
        lastPlayerTurtlePosition = transform.position;
    }


    public static bool IsSpawnable(Vector3 position)
    {
        // Vérifie qu'il n'y a pas nouvelle tortue à moins de 5 mètres
        var nearby = TeleportUtils.GetNearbyTurtleList();
        for (int i = 0; i < nearby.Count; i ++)
        {
            // Distances are horizontal only: both positions have their y removed before the 5 m
            // check.
            if (Vector3.Distance (nearby [i].transform.position - nearby [i].transform.position.y * Vector3.up, position - position.y * Vector3.up) < 5f)
            {
                return false;
            }
        }
        //eviter le black water
        Vector3 dummy;
        // Rejects points where the black-water check, cast from 7.5 above within 10, finds black
        // water.
        if (Utils.CheckBlackWater(position + Vector3.up * 7.5f,
             10f,
             MasterManager.Get().blackWaterMaterial,
            true,
            out dummy))
        //eviter la terre ferme
        {
            return false;
        }
        // Then rejects points where anything in turtleMoveMask lies within 2 units of the spot at
        // height 0.
        return !Physics.CheckSphere(new Vector3(position.x, 0, position.z), 2, Utils.turtleMoveMask);
    }

    private bool IsNearLevel(Vector3 pos)
    {
        var portals = GameObject.FindGameObjectsWithTag("LoadingZone");

        foreach (var p in portals)
        {
            if (LoadingZone.IsInActivationZone(pos, p))
                return true;
        }
        var zones = GameObject.FindGameObjectsWithTag("Zone");
        foreach (var z in zones)
        {
            // A Zone counts as near within a distance equal to its x scale, compared squared: a
            // zone scaled 30 covers points within 30 units of its center.
            if ((pos - z.transform.position).sqrMagnitude < z.transform.localScale.x * z.transform.localScale.x)
                return true;
        }
        return false;
    }

    // Get the axes relative to the camera in the xz plane
    Vector3 GetDirectionFromCamera(float vertical, float horizontal)
    {
        // Get the axes relative to the camera in the xz plane
        Vector3 f = new Vector3(mainCamera.transform.forward.x, 0, mainCamera.transform.forward.z);
        // The camera axes are flattened and renormalised, so tilting the camera up or down doesn't
        // shrink the input.
        f.Normalize();

        Vector3 r = new Vector3(mainCamera.transform.right.x, 0, mainCamera.transform.right.z);
        r.Normalize();

        // Find out which way the stick is pointing relative to the camera's rotation
        Vector3 v = vertical * f + horizontal * r;

        // Stick distance is used to determine speed
        if (v.sqrMagnitude > 1f)
        {
            // Only over-long vectors are shortened: full diagonal input (1,1) becomes length 1
            // instead of about 1.41, while half stick keeps half speed.
            v.Normalize();
        }

        return v;
    }

    void CharacterSmoothOrient(Vector3 direction)
    {
        direction.Normalize();

        Quaternion smoothOrientedRotation = transform.rotation;

        // Turns only when the direction has a noticeable horizontal part; a zero vector stays zero
        // after Normalize, so the current heading is kept.
        if (Mathf.Abs(direction.x) > 0.1f || Mathf.Abs(direction.z) >= 0.1f)
        {
            Quaternion q;
            q = new Quaternion();
            q.SetLookRotation(direction);
            smoothOrientedRotation = Quaternion.Slerp(transform.rotation, q, smoothOrientSpeed);

        }

        Vector3 euler = smoothOrientedRotation.eulerAngles;
        // Pitch and roll are dropped and only yaw is applied, so the turtle stays level on the
        // water.
        Quaternion yQuaternion = Quaternion.Euler(0f, euler.y, 0);

        transform.rotation = yQuaternion;
    }

    void ExplodeCrate(GameObject g)
    {
        Utils.Instantiate("Prefabs/Effects/Particles/Water/turtleWaterSplashDroplets",
            transform.position, Quaternion.identity);
        // The plank explosion is placed at water level (y 0) under the turtle.
        Utils.Instantiate("Prefabs/Effects/Particles/Explosion/plankExplosion",
            transform.position - transform.position.y * Vector3.up, Quaternion.identity);

        MasterManager.mainCameraControl.SetBuzz(transform.position,
            30f, // camera dist min
            0.5f, // durée
            0.25f, // période
            0.25f // amplitude
        );

        Destroy(g);
    }

    void GetDown()
    {
        goDown = true;
        // Colliders are switched off once, checked through the first one, and the turtle then
        // sinks through anything below it.
        if (colliders[0].enabled)
        {
            foreach (Collider col in colliders)
            {
                col.enabled = false;
            }
        }
    }

    bool isPlayer;
    Vector3 lastPlayerTurtlePosition;

    void FixedUpdate()
    {
        // Whether the turtle is ridden is decided each step by whether a MainCharacterControl sits
        // in its hierarchy.
        isPlayer = GetComponentInChildren<MainCharacterControl>() != null;

        if (isPlayer)
        {
            var deltaMove = transform.position - lastPlayerTurtlePosition;
            lastPlayerTurtlePosition = transform.position;
            SavedGame.Get().hero.sailedDistance += deltaMove.magnitude;
        }

        // When the player is no longer in turtle state every turtle starts sinking, and once
        // goDown is set, GetDown runs each step.
        if (playerScript.GetState() != MainCharacterControl.State.Turtle || goDown)
        {
            GetDown();
        }

        var inputVector = GetDirectionFromCamera(MasterManager.input.GetAxis("Vertical"), MasterManager.input.GetAxis("Horizontal"));

        // Input is ignored outside play state, so the turtle coasts to a stop.
        if (GameManager.GetGameState() != GameManager.GameState.Game
            || GameManager.GetInGameState() != GameManager.InGameState.Play)
        {
            inputVector = Vector3.zero;
        }

        Vector3 moveVector = inputVector;

        Vector3 breakDirection;

        if (Utils.CheckBlackWater(transform.position + Vector3.up * 7.5f,
            10f,
            MasterManager.Get().blackWaterMaterial,
            true,
            out breakDirection))
        {
            // A negative dot means the input points against breakDirection, and subtracting that
            // component cancels it: input (0,0,1) with direction (0,0,-1) gives a dot of -1 and a
            // move vector of zero, while sideways input is untouched.
            float breakDot = Vector3.Dot(inputVector, breakDirection.normalized);

            if (breakDot < 0)
            {
                if (speaker.GetSentencesCount() == 0)
                {
                    speaker.ReplaceSentence(blackWaterText[UnityEngine.Random.Range(0, blackWaterText.Length)],
                        new Color(0.3f, 0.3f, 1));
                }

                moveVector -= breakDot * breakDirection.normalized;
            }

            if (!isPlayer)
            {
                GetDown();
            }
        }

        // Overrides everything above: a turtle whose rider left turtle state gets no steering at
        // all.
        if (playerScript.GetState() != MainCharacterControl.State.Turtle)
        {
            inputVector = Vector3.zero;
            moveVector = Vector3.zero;
        }

        // Cruising speed is 15, raised to 40 while Crouch is held without aiming.
        float speed = 15;
        if (MasterManager.input.GetButton("Crouch") && !MasterManager.playerControl.IsAiming()) // accelerate button
        {
            speed = 40;
        }

        // Eases toward the target velocity by deltaTime*3 per step, about 6% at a 0.02 s step, so
        // speed changes and stops are gradual.
        moveDirection = Vector3.Lerp(moveDirection, speed * moveVector, Time.deltaTime * 3);
        CharacterSmoothOrient(moveVector);

        var flatPosition = new Vector3(transform.position.x, 0, transform.position.z);
        // Velocity is set directly each step and replaces whatever physics applied.
        rb.velocity = moveDirection;
        flatPosition = new Vector3(transform.position.x, 0, transform.position.z);

        // Above 20, which only boosting reaches, the camera widens to 85, and about once per
        // second on average a speed streak attached to the turtle and a splash are spawned.
        if (moveDirection.magnitude > 20)
        {
            if (MasterManager.mainCameraControl != null)
            {
                MasterManager.mainCameraControl.SetFov(85, 0.1f);
            }
            else
            {
                Debug.LogError("Camera.main null? dans turtle.cs");
            }
            if (UnityEngine.Random.Range(0f, 1f) < Time.deltaTime
                && !goDown)
            {
                var part = (GameObject)Instantiate(Resources.Load("Prefabs/Effects/speedTrailParticle"),
                    transform.TransformPoint(new Vector3(UnityEngine.Random.Range(-8f, 8f), UnityEngine.Random.Range(0f, 8f), UnityEngine.Random.Range(-2f, 0f))),
                    Quaternion.identity);
                part.transform.parent = transform;
            }

            if (UnityEngine.Random.Range(0f, 1f) < Time.deltaTime
                && !goDown)
            {
                TeleportUtils.AddToTeleportList(Utils.Instantiate("Prefabs/Effects/Particles/Water/turtleWaterSplashDroplets",
                transform.position,
                Quaternion.identity));
            }
        }

        if (moveDirection.magnitude > 10)
        {
            if (UnityEngine.Random.Range(0f, 1f) < Time.deltaTime
                && !goDown)
            {
                TeleportUtils.AddToTeleportList(Utils.Instantiate("Prefabs/Effects/Particles/Water/waterSplashDroplets",
                transform.position,
                Quaternion.identity));
            }
        }

        // Counts as swimming only when moving faster than 1 and a raw stick axis is past 0.5.
        bool playerInputAsked = moveDirection.magnitude > 1
            && (Mathf.Abs(MasterManager.input.GetAxisRaw("Vertical")) > 0.5f
            || Mathf.Abs(MasterManager.input.GetAxisRaw("Horizontal")) > 0.5f);

        var AssemblyInfo = animator.GetNextAnimatorStateInfo(0);
        var AssemblyInfoC = animator.GetCurrentAnimatorStateInfo(0);

        if (playerInputAsked)
        {
            // Both the current and the next state are checked, so the crossfade isn't restarted
            // while a transition into the clip is underway; the random offset desynchronises the
            // swim stroke.
            if (!AssemblyInfo.IsName("turtle_002_swim_1_50")
                && !AssemblyInfoC.IsName("turtle_002_swim_1_50"))
            {
                animator.CrossFade("turtle_002_swim_1_50",
                    0.5f,
                    -1,
                    UnityEngine.Random.Range(0f, 1f)); // offset
            }
        }
        else
        {
            if (!AssemblyInfo.IsName("turtle_001_idle_1_100")
                && !AssemblyInfoC.IsName("turtle_001_idle_1_100"))
            {
                animator.CrossFade("turtle_001_idle_1_100",
                    0.5f);
            }
        }

        if (goDown)
        {
            // Sinks 0.5 units per second; the target volume 1+y fades from full at y 0 to silent
            // at y -1, and the turtle is destroyed below -2, about four seconds after leaving the
            // surface.
            transform.position = transform.position - 0.5f * Vector3.up * Time.deltaTime;
            float goalVol = Mathf.Clamp(1 + transform.position.y, 0, 1);
            GetComponent<AudioSource>().volume = Mathf.Lerp(GetComponent<AudioSource>().volume,
                goalVol,
                Time.deltaTime * 1);

            if (transform.position.y < -2)
            {
                Destroy(gameObject);
            }
        }
        else
        {
            // While afloat, volume follows speed: 40 gives full volume, with a floor of 0.1.
            float goalVol = Mathf.Clamp(moveDirection.magnitude / 40f, 0.1f, 1f);
            GetComponent<AudioSource>().volume = Mathf.Lerp(GetComponent<AudioSource>().volume,
                goalVol,
                Time.deltaTime*2);

            // Eases height back toward water level y 0; spawned turtles rise from 5 below this
            // way.
            transform.position = Vector3.Lerp(transform.position, flatPosition,
                Time.deltaTime * 2);
        }

        if (isPlayer)
        {
            // About one spawn attempt per second while fewer than 5 turtles are nearby.
            if (UnityEngine.Random.Range(0f, 1f) < Time.deltaTime // proba
                && TeleportUtils.GetNearbyTurtleNb() < 5 // limite le nombre de tortue a 5 max
                )
            {
                // The candidate lies 5 to 40 units away in a random horizontal direction and 5
                // below the turtle, and is then filtered by IsSpawnable and IsNearLevel.
                float dist = UnityEngine.Random.Range(5f, 40f);
                float ang = UnityEngine.Random.Range(0f, 360f);
                var dest = transform.position + Quaternion.AngleAxis(ang, Vector3.up) * Vector3.forward * dist
                    - 5 * Vector3.up;

                if (IsSpawnable(dest)
                    && !IsNearLevel(dest))
                {
                    var go = Utils.Instantiate("Prefabs/Animals/turtle",
                    dest,
                    Quaternion.identity);
                    TeleportUtils.AddToTeleportList(go);
                    // The newcomer starts at the rider's current velocity so it swims alongside.
                    go.GetComponent<TurtleControl>().moveDirection = moveDirection;
                }
            }
        }
        else
        {
            // A wild turtle sinks on average after 5 seconds (a 0.2·deltaTime chance per step), or
            // at once near a level.
            if ((UnityEngine.Random.Range(0f, 1f) < Time.deltaTime * 0.2f)
                || IsNearLevel(transform.position))
            {
                GetDown();
            }
        }

        // Waves are off unless the rider is actively steering.
        float waveFactor = moveVector.magnitude * 2f;

        if (!playerInputAsked)
        {
            waveFactor = 0;
        }

        waterContact.SetParams(moveVector.magnitude > 0.1f, false, moveDirection, waveFactor); // vague

    }

    /// <summary>
    /// Moves the turtle by offset v and resets distance tracking so the jump isn't counted as
    /// sailed distance; the trails are destroyed first and rebuilt after the move.
    /// </summary>
    public void Teleport(Vector3 v)
    {
        Destroy(trailLeft);
        Destroy(trailRight);

        transform.position = transform.position + v;

        lastPlayerTurtlePosition = transform.position;

        CreateTrails();
    }

    void OnCollisionEnter(Collision c)
    {
        Debug.Log("collision " + Utils.GetFullName(c.gameObject));
        // Coral remarks are made only while riding and only when the player's speaker has nothing
        // queued.
        if (c.collider.name.Contains("coral") && isPlayer
            && MasterManager.playerControl.speaker.GetSentencesCount() == 0) // le corail
        {
            // Random.Range over ints excludes the upper bound, so r is 0 or 1 and one of the two
            // lines is used.
            int r = UnityEngine.Random.Range(0, 2);
            if (r == 0)
            {
                MasterManager.playerControl.speaker.ReplaceSentence("coral is very fragile.");
            }
            else if (r == 1)
            {
                MasterManager.playerControl.speaker.AddSentence("I don't want to get too close to it.");
            }
        }

        // Objects whose collider name contains "floating" are broken up on contact, and the rider
        // also gets a magnetite item at the player's position.
        if (c.collider.name.Contains("floating"))
        {
            ExplodeCrate(c.gameObject);
            if (isPlayer)
            {
                Utils.Instantiate(Resources.Load("Prefabs/Items/magnetite"), player.transform.position, Quaternion.identity);
            }
        }
    }
}
