/*
 * Flies a bird along waypoint paths in FixedUpdate: MoveControlBoris eases the position toward the
 * current waypoint with SmoothDamp, turns to face it, and steps to the next waypoint once it is
 * close. Nothing moves until SetPath or GetPlayer supplies a path. GetPlayer sends the bird to the
 * player. When it has arrived and the fly-over animation wraps, GrabPlayer parents the player to
 * grabParent and the path switches to path_boris. At the end of that path ReleasePlayer hands
 * control back. Otherwise, at each path's end, saved story and dialog flags choose the next flight
 * path.
 */
using UnityEngine;

public class BorisControl : PausableMonoBehaviour
{
    public Transform targetTransform;
    /// <summary>
    /// Time the current base clip started; Start seeds it, and animLength holds the length of the
    /// default clip.
    /// </summary>
    private float lastAnimStart;
    private float animLength;
    /// <summary>
    /// Random offset inside a box of half-size radius, radiusY, radius around the target, rolled
    /// once in Start.
    /// </summary>
    private Vector3 targetOffset;
    public float radius = 20.0f;
    public float radiusY = 5.0f;
    public Transform grabParent;
    private float speed = 10.0f;
    private Vector3 angles = Vector3.zero;
    /// <summary>
    /// Helper object created in Start only when no targetTransform was assigned.
    /// </summary>
    private GameObject target;	
	public float borisSpeedMax = 4;
	/// <summary>
	/// Velocity that SmoothDamp reads and writes on every step, so speed carries over smoothly when
	/// the waypoint changes.
	/// </summary>
	Vector3 borisSpeed = Vector3.zero;
	/// <summary>
	/// Local-space offset applied to every waypoint through TransformPoint. It is zero on ordinary
	/// paths and borisPlayerOffset while fetching the player.
	/// </summary>
	Vector3 borisOffset = Vector3.zero;
	/// <summary>
	/// Also used negated in GrabPlayer to place the player relative to the bird.
	/// </summary>
	public Vector3 borisPlayerOffset = new Vector3(0,1.82f,0.29f);
	SkinnedMeshRenderer smr;
	
    public override void Start()
    {
		base.Start();
        animLength = legacyAnimation.clip.length;
        lastAnimStart = Time.time;
        // Per-instance random playback speeds keep several birds out of step.
        legacyAnimation["eagle_001_fly_1_60"].speed = Random.Range(1.0f, 2.5f);
        legacyAnimation["eagle_002_glide_1_150"].speed = Random.Range(1.0f, 3.0f);

		legacyAnimation["eagle_005_overFly"].speed = 1.33f;

        speed = Random.Range(6.0f, 7.0f);

        angles.y = Random.Range(0, 360);
        transform.rotation = Quaternion.Euler(angles);
		
        targetOffset = new Vector3(Random.Range(-radius, radius), Random.Range(-radiusY, radiusY), Random.Range(-radius, radius));

        if (targetTransform == null)
        {
            target = new GameObject(name + "Target");
            target.transform.position = transform.position;
            // The helper target is parented under the dynamic transform of the level this object
            // belongs to.
            target.transform.parent = Utils.GetDynamicTransform(Utils.GetLevelOf(gameObject));
            targetTransform = target.transform;
        }

        legacyAnimation.CrossFade("eagle_005_overFly");
        // Sample applies the fly-over pose at once instead of waiting for the next animation
        // update.
        legacyAnimation.Sample();

        smr = GetComponentInChildren<SkinnedMeshRenderer>();
        // Sets blend shape 0 of the first child SkinnedMeshRenderer to full weight (100).
        smr.SetBlendShapeWeight(0, 100);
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
            if (rand < 0.4f)
            {
                legacyAnimation.CrossFade("eagle_002_glide_1_150", animBlendSpeed);
                animLength = legacyAnimation["eagle_002_glide_1_150"].length;
            }
            else
            {
                legacyAnimation.CrossFade("eagle_001_fly_1_60", animBlendSpeed);
                animLength = legacyAnimation["eagle_001_fly_1_60"].length;
            }
            lastAnimStart = Time.time;
        }

        // Blend additional animations
        if (rand < Time.deltaTime / frequencyLookAround)
        {
            legacyAnimation.Blend("eagle_004_lookAround_1_95");
        }
        if (rand < Time.deltaTime / frequencySqueak &&
			legacyAnimation.IsPlaying("eagle_003_squeak_1_31") == false &&
			GetComponent<AudioSource>().isPlaying == false)
        {
            legacyAnimation.Blend("eagle_003_squeak_1_31");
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
		
        angles.x = Mathf.Clamp(angles.x, -40, 40);
        angles.z = Mathf.Clamp(angles.z, -30, 30);
        angles.y += newZ * Time.deltaTime * speedRot;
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
        transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.Euler(angles), 0.1f);
    }
    public override void FixedUpdate()
    {
		base.FixedUpdate();
		// Runs animation handling before movement on each fixed step.
		AnimationControlBoris();
        MoveControlBoris();
    }
	
    void AnimationControlBoris()
    {
    }

	public void GetPlayer()
	{
		// A one-element path makes index 0 the last index, so HasArrived tests the player's
		// transform directly.
		path = new Transform[] {MasterManager.player.transform};
		pathIndex = 0;
		borisOffset = borisPlayerOffset;
		
		currentTarget = path[pathIndex];
		grab = true;
		// Puts the player into full cutscene control while the bird approaches.
		MasterManager.playerControl.SetCutsceneFullControlState();
    }
	/// <summary>
	/// Waypoint transforms in travel order; null until SetPath or GetPlayer is called.
	/// </summary>
	Transform[] path;

	public void SetPath(Transform[] p)
	{
		path = p;
		// Starts one waypoint past the nearest, so the bird heads onward instead of doubling back.
		pathIndex = GetNearestPathIndex();
		// Clears any player offset so ordinary waypoints are reached exactly.
		borisOffset = Vector3.zero;
		
		currentTarget = path[pathIndex];
	}
	
	public bool IsCurrentPath(string pathName)
	{
		if (path == null)
		{
			return false;
		}
		// Relies on path[0] being the transform whose name was searched for, as with the arrays
		// passed in from GetComponentsInChildren.
		return path[0].name == pathName;
	}
	
	int GetNearestPathIndex()
	{
		int index = 0;
		// Needs a non-empty path. For example, with 4 points and the nearest at index 1 it returns
		// 2; with the nearest at index 3 (the last) it returns 3.
		float minDist = (transform.position - path[0].position).magnitude;
		
		for (int i = 1; i < path.Length ; i++)
		{
			float dist = (transform.position - path[i].position).magnitude;
			if (dist < minDist)
			{
				minDist = dist;
				index = i;
			}
		}
		
		if (index < path.Length-1)
		{
			index++;
		}
		return index;
	}
	bool HasArrived()
	{
		// Arrival only counts at the final waypoint.
		if (pathIndex != path.Length-1)
		{
			return false;
		}

		if (currentTarget == null)
		{
			return true;
		}
		// Requires the bird to be within 0.01 units of the offset point and facing within about 8
		// degrees of the target's forward (dot > 0.99).
		return (currentTarget.TransformPoint(borisOffset) - transform.position).magnitude < 0.01f && Vector3.Dot(transform.forward, currentTarget.forward) > 0.99f;
	}
	/// <summary>
	/// Only grows within one path; SetPath and GetPlayer reset it.
	/// </summary>
	int pathIndex;
	Transform currentTarget;
	float lastAnimTime;
	/// <summary>
	/// Paired with lastAnimTime to detect when the fly-over animation's normalized time crosses a
	/// whole number.
	/// </summary>
	float animTime;
	/// <summary>
	/// Set by GetPlayer and cleared once the grab happens.
	/// </summary>
	public bool grab;
	
	void MoveControlBoris()
	{
		if (path == null)
		{
			return;
		}
		// Holds the bird still while the master pause is active.
		if (MasterManager.playerMasterPause())
		{
			return;
		}
		
		// Read again on each call because pathIndex may have advanced on the previous step.
		currentTarget = path[pathIndex];
		
		Vector3 itTarget = currentTarget.TransformPoint(borisOffset);
		float dist = (itTarget - transform.position).magnitude;
		
		///////////
		// POSITION
		if (currentTarget != null)
		{
			// Smooth time 0.3 s; borisSpeedMax caps the speed.
			transform.position = Vector3.SmoothDamp(transform.position, itTarget, ref borisSpeed, 0.3f, borisSpeedMax, Time.deltaTime);
		}

		///////////
		// ROTATION
		
		Vector3 targ = itTarget - transform.position;
		// Removing the vertical part keeps the heading change to yaw only.
		targ -= targ.y * Vector3.up; // horizontal
		
		Quaternion rotTarget = transform.rotation;
		
		// LookRotation needs a non-zero direction; when directly above or below the point, the
		// bird keeps its current rotation.
		if (targ != Vector3.zero)
		{
			rotTarget = Quaternion.LookRotation(targ, Vector3.up);
		}

		// Horizontal distance under which the waypoint counts as reached.
		float closePos = 2.0f;
		
		// Rot Target happy letat
		if (targ.magnitude > closePos)
		{
			transform.rotation = Quaternion.Slerp(transform.rotation, rotTarget, 0.02f);
		}
		// Change target or slerp last rot
		else
		{
			if (pathIndex < path.Length-1)
			{
				transform.rotation = Quaternion.Slerp(transform.rotation, rotTarget, 0.02f);
				// Advances at most one waypoint per step, and only up to the last index.
				pathIndex++;
			}
			else
			{
				// At the last waypoint the bird turns to match that waypoint's own rotation.
				transform.rotation = Quaternion.Slerp(transform.rotation, currentTarget.rotation, 0.03f);
			}
		}
		
		lastAnimTime = animTime;
		// The whole part of this value is treated as the number of completed loops.
		animTime = legacyAnimation["eagle_005_overFly"].normalizedTime;
		if (HasArrived())
		{
			float f = Mathf.Floor(animTime);
			
			// Fires on the step that crosses a whole number, e.g. last 1.98 and now 2.02 give f =
			// 2, so the grab lines up with the start of a loop.
			if (lastAnimTime < f && animTime >= f && grab)
			{
				GrabPlayer();
				grab = false;
				
				// After the grab, the bird carries the player along the scene object named
				// path_boris.
				SetPath(GameObject.Find("path_boris").GetComponentsInChildren<Transform>());
			}
			// DROP
			else if (grab == false && MasterManager.player.transform.parent == grabParent)
			{
				ReleasePlayer();
			}
			// While he fetches or carries the hero, Boris keeps that path.
			if (grab || MasterManager.player.transform.parent == grabParent)
			{
				return;
			}
			// The flags are checked from the latest story stage down, and only the first match
			// picks the path.
			if (SavedGame.Get().story.ContainsKey("enterSpecialZoneboris3"))
			{
				// This guard stops SetPath from running on every step, which would keep resetting
				// pathIndex.
				if (!IsCurrentPath("path_borisFlight4"))
				{
					SetPath(GameObject.Find("path_borisFlight4").GetComponentsInChildren<Transform>());
				}
			}
			else if (SavedGame.Get().story.ContainsKey("enterSpecialZoneboris2"))
			{
				if (!IsCurrentPath("path_borisFlight3"))
				{
					SetPath(GameObject.Find("path_borisFlight3").GetComponentsInChildren<Transform>());
				}
			}
			else if (SavedGame.Get().story.ContainsKey("enterSpecialZoneboris1"))
			{
				if (!IsCurrentPath("path_borisFlight2"))
				{
					SetPath(GameObject.Find("path_borisFlight2").GetComponentsInChildren<Transform>());
				}
			}
			else if (SavedGame.Get().dialogs.ContainsKey("intro009"))
			{
				if (!IsCurrentPath("path_borisFlight1"))
				{
					SetPath(GameObject.Find("path_borisFlight1").GetComponentsInChildren<Transform>());
				}
			}
		}
	}

	public void GrabPlayer()
	{
		Debug.Log("GRAB GO" + Time.time +  " " + legacyAnimation["eagle_005_overFly"].normalizedTime);
		// Restarts the fly-over clip from zero and samples it so the pose matches the moment of
		// the grab.
		legacyAnimation["eagle_005_overFly"].normalizedTime = 0;
		legacyAnimation.Sample();
		MasterManager.playerControl.SetCutsceneFullControlState();
		MasterManager.player.transform.rotation = transform.rotation;
		// Places the player at the negated approach offset in the bird's local space.
		MasterManager.player.transform.position = transform.TransformPoint(-borisPlayerOffset);
		// Parenting makes the player travel with grabParent; HasArrived and MoveControlBoris test
		// this parent to know the player is being carried.
		MasterManager.player.transform.parent = grabParent;
		MasterManager.playerControl.GetAnimator().CrossFade("hero_043_eagleFlight", 0.02f);
		grab = false;
	}

	public void ReleasePlayer()
	{
		Debug.Log("Release Player !");
		MasterManager.playerControl.GetAnimator().CrossFade("hero_001_idle_1_360", 0.1f);
		
        // Records the borisReinit story flag in the saved game.
        SavedGame.Get().story["borisReinit"] = "yeah";

		MasterManager.playerControl.SetCutSceneStartState();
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
