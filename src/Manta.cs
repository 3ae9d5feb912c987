/*
 * Drives a manta ray that swims level around a target point and frequently leaps, slowing game
 * time when the player is near. `FixedUpdate` calls `AnimationControl`, which cross-fades from the
 * swim loop into the jump clip only near the loop's seam. It then calls `MoveControl`, which
 * steers, spawns rows of splashes at set points of the jump clip and fades back to swimming near
 * its end. `Update` eases the game time scale toward `timeScaleGoal`, which `MoveControl` sets
 * during jumps.
 */
using UnityEngine;

public class Manta : MonoBehaviour 
{
	public Transform targetTransform;
	private GameObject target;
	public float radius = 10.0f;

	// Movement variables
	private float speed = 2.0f;
	private Vector3 angles = Vector3.zero;

	// Jump variables
	private float vSpeed;
	private float xAngleMax;
	
	// Random direction variable
	private Vector3 targetOffset;
	
	/// <summary>
	/// Height at which splash effects are placed; the manta's own height is never changed here.
	/// </summary>
	private float ySurface = 0f;
	private float scale;

	private float timeFade = 0.01f;
	
	// Animation and jump variables
	private Animation anim;
	private float jumpHeight;
	/// <summary>
	/// 0 before the first splash, 1 after it, 2 after the second, 3 once the swim clip has been
	/// cross-faded back in; reset when the jump clip stops.
	/// </summary>
	private int jumpStage = 0;

	// Trails
	private GameObject trailLeft;
	private GameObject trailRight;
	private GameObject trailTail;

	private GameObject player;

	private float timeScaleGoal = 1f;

	// Use this for initialization
	void CreateTrails () {
		// Create left wing trail
		trailLeft = (GameObject)Instantiate(Resources.Load("Prefabs/Effects/waterTrail"));
		// Each trail is parented to the tip bone of a wing or the tail, with zero local offset so
		// it follows that bone exactly.
		trailLeft.transform.parent = transform.Find ("manta/Armature/root/wing1_l/wing2_l/wing3_l/wing4_l/wing5_l");
		trailLeft.transform.localPosition = Vector3.zero;
		// Create right wing trail
		trailRight = (GameObject)Instantiate(Resources.Load("Prefabs/Effects/waterTrail"));
		trailRight.transform.parent = transform.Find ("manta/Armature/root/wing1_r/wing2_r/wing3_r/wing4_r/wing5_r");
		trailRight.transform.localPosition = Vector3.zero;
		// Create tail trail
		trailTail = (GameObject)Instantiate(Resources.Load("Prefabs/Effects/waterTrail"));
		trailTail.transform.parent = transform.Find ("manta/Armature/root/tail0/tail1/tail2/tail3/tail4/tail5/tail6/tail7");
		trailTail.transform.localPosition = Vector3.zero;
	}

	// Create box colliders for calclates only
	void AutoCreateColliders (Transform t, int depth) {
		if (t == null) return;
		var col = t.gameObject.AddComponent<BoxCollider>();
		col.isTrigger = true;
		col.size = new Vector3(14, 10, 2) * (1-depth*0.11f);
		foreach (Transform tc in t) {
			if (tc != null) {
				AutoCreateColliders(tc, depth+1);
			}
		}
	}
	
	// Initialization
	void Start () 
	{
		anim = GetComponentInChildren<Animation>();
		player = GameObject.FindGameObjectWithTag("Player");
		angles.y = Random.Range(0, 360);
		transform.rotation = Quaternion.Euler(angles);
		ySurface = 0f;
		speed = 20.0f;

		targetOffset = new Vector3(Random.Range(-radius, radius), 0, Random.Range(-radius, radius));

		if (targetTransform == null)
		{
			target = new GameObject(name + "Target");
			target.transform.position = transform.position;
			targetTransform = target.transform;
			target.transform.parent = Utils.GetDynamicTransform(Utils.GetLevelOf(gameObject));
		}

		CreateTrails();
	}

	void AnimationControl () 
	{
		var jumpFrequency = 0.001f;
		float rand = Random.Range (0f, 1f);
		// Repeat wraps the looping clip's ever-growing normalized time into 0..1, so progress is
		// the position within the current swim cycle.
		var progress = Mathf.Repeat(anim ["manta_001_swim_1_60"].normalizedTime, 1f);

		// With deltaTime / 0.001, any step longer than a millisecond passes, so the gate that
		// matters is the loop position below.
		if (rand < (Time.deltaTime / jumpFrequency)) {
			if (!anim.IsPlaying ("manta_002_jump_1_60"))
			{
				// Starting only near the loop's seam keeps the cross-fade from popping mid-stroke.
				if (progress < 0.2f || progress > 0.8f) { // Only near the start or end of base loop
					Debug.Log ("Manta jumps at " + anim ["manta_001_swim_1_60"].normalizedTime);
					anim.CrossFade ("manta_002_jump_1_60", timeFade);
				}
			}
		}
	}

	void MoveControl ()
	{
		float turnSpeed = 40.0f;
		float controlX = 0.0f;

		Vector3 point = targetTransform.position + targetOffset;
		point.y = transform.position.y;
		
		Vector3 dir = point - transform.position;
		dir.Normalize();
		
		if (Vector3.Dot(transform.right, dir) < -0.05f || Vector3.Dot(transform.forward, dir) < -0.9f)
		{
			controlX = -1.0f;
		}
		else if(Vector3.Dot(transform.right, dir) > 0.05f)
		{
			controlX = 1.0f;
		}
		else
		{
			controlX = 0.0f;
		}
	
		controlX = Mathf.Clamp(controlX, -1f, 1f);

		if (anim.IsPlaying ("manta_002_jump_1_60") && anim ["manta_002_jump_1_60"].normalizedTime < 1f) {
			float progress = anim ["manta_002_jump_1_60"].normalizedTime;

			angles.x = 0;
			angles.z = 0;

			// CHECK IF PLAYER IS NEAR SO WE CAN TIME WARP
			if (player == null)
				player = GameObject.FindGameObjectWithTag("Player");
			// Slow motion is requested only when the player is within 35 units and the jump is
			// under 85% complete; the later part of the jump asks for normal speed again.
			if (player != null
			    && Vector3.Distance(player.transform.position, transform.position) < 35
			    && progress < 0.85f)
				timeScaleGoal = 0.2f;
			else
				timeScaleGoal = 1f;

			// The three droplet bursts sit at the body centre and 7 units to each side along the
			// manta's right axis, roughly under each wing.
			if (jumpStage == 0 && progress > 0.10f) {
				// START SPLASH
				jumpStage = 1;
				Vector3 posSplash = transform.position;
				posSplash.y = ySurface;
				Utils.Instantiate(Resources.Load("Prefabs/Effects/Particles/mantaWaterSplashDroplets"), posSplash, Quaternion.identity);
				Utils.Instantiate(Resources.Load("Prefabs/Effects/Particles/mantaWaterSplashDroplets"), posSplash - transform.right * 7, Quaternion.identity);
				Utils.Instantiate(Resources.Load("Prefabs/Effects/Particles/mantaWaterSplashDroplets"), posSplash + transform.right * 7, Quaternion.identity);
				Utils.Instantiate(Resources.Load("Prefabs/Utils/waterSplashSound"), posSplash, Quaternion.identity);
			}
			if (jumpStage == 1 && progress > 0.6f) {
				jumpStage = 2;
				Vector3 posSplash = transform.position;
				posSplash.y = ySurface;
				Utils.Instantiate(Resources.Load("Prefabs/Effects/Particles/mantaWaterSplashDroplets"), posSplash, Quaternion.identity);
				Utils.Instantiate(Resources.Load("Prefabs/Effects/Particles/mantaWaterSplashDroplets"), posSplash - transform.right * 7, Quaternion.identity);
				Utils.Instantiate(Resources.Load("Prefabs/Effects/Particles/mantaWaterSplashDroplets"), posSplash + transform.right * 7, Quaternion.identity);
				Utils.Instantiate(Resources.Load("Prefabs/Utils/waterSplashSound"), posSplash, Quaternion.identity);
			} else if (jumpStage == 2 && progress > 0.9f) {
				jumpStage = 3;
				anim.CrossFade ("manta_001_swim_1_60", 0.2f);
			}
		} 
        else 
		{
			jumpStage = 0;
			// Between jumps, time scale is eased toward 1 here by 5% per step, alongside
			// `Update`'s easing toward `timeScaleGoal`.
			MasterManager.SetTimeScale(Mathf.Lerp (MasterManager.GetTimeScale(), 1f, 0.05f));
			angles.y += controlX * Time.deltaTime * turnSpeed;

			// Heading only changes between jumps; the wrap keeps `angles.y` between −360 and 360.
			if (angles.y > 360f) 
			{
				angles.y -= 360f;
			}
			if (angles.y < -360f) 
			{
				angles.y += 360f;
			}
			angles.x = 0f;
			angles.z = 0f;
		}

		Vector3 forward = transform.forward;
		forward.y = 0;
		transform.position += forward * Time.deltaTime * speed;
		transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.Euler(angles), 0.2f);

		// RANDOM DIRECTION
		var randDirFrequency = 10f;
		float rand = Random.Range (0f, 1f);
		// On average the wander offset is re-rolled about once every 10 seconds.
		if (rand < (Time.deltaTime / randDirFrequency))
		{
			targetOffset = new Vector3(Random.Range(-radius, radius), 0, Random.Range(-radius, radius));
		}
	}

	void FixedUpdate () {
		AnimationControl ();
		MoveControl ();
	}

	/// <summary>
	/// The time scale only eases while the game is in its Play state, so menus or pauses leave it
	/// untouched.
	/// </summary>
	void Update () {
		var igs = GameManager.GetInGameState ();
		var gs = GameManager.GetGameState ();
		// Allow time slow-motion when fish are jumping
		if (gs == GameManager.GameState.Game && igs == GameManager.InGameState.Play)
			MasterManager.SetTimeScale(Mathf.Lerp (MasterManager.GetTimeScale(), timeScaleGoal, 0.04f));
	}

	void OnDestroy()
	{
		if (target != null)
		{
			Destroy(target);
		}
	}
}
