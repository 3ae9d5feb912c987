/*
 * Drives an orca that swims below the surface around a target point and leaps using jump presets
 * from the `jumps` array. `FixedUpdate` calls `AnimationControl`, which, whenever no clip is
 * playing, picks a preset by random threshold and derives launch speed, pitch and flight time,
 * then starts that preset's clip. `MoveControl` steers toward target plus offset and, while a real
 * jump runs, moves the orca along a cosine arc. It spawns ripples and optional splashes at breach
 * and re-entry and sets a game time-scale goal when the player is near.
 */
using UnityEngine;

public class Orca : MonoBehaviour 
{
	public Transform targetTransform;
	private GameObject target;
	public float radius = 50.0f;

	// Movement variables
	private float speed = 10.0f;
	private Vector3 angles = Vector3.zero;

	// Jump variables
	private float vSpeed;
	private float xAngleMax;
	
	// Random direction variable
	private Vector3 targetOffset;
	
	/// <summary>
	/// Swimming depth. `Start` moves the orca here and keeps the spawn height as `ySurface`, so it
	/// must rise by more than `ySurface` − `y0` to breach.
	/// </summary>
	public float y0 = -9f;
	private float ySurface;
	private float scale;
	/// <summary>
	/// Flight time of the last real jump; reused for clip speed when a fallback clip is played.
	/// </summary>
	private float tEnd = 2;
	public float scaleMin = 1.5f;
	public float scaleMax = 2.0f;

	// Animation and jump variables
	private Animation anim;
	private float jumpRollSpeed;
	private float jumpHeight;
	private int jumpStage;
	private int jumpNb;

	// Possible jumps
	[System.Serializable]
	public class Jump {
		/// <summary>
		/// Thresholds are tested in array order and the first with rand ≤ `probaJump` wins, so they
		/// act as cumulative, ascending values.
		/// </summary>
		public float probaJump; // Proba of the jump to happen when idle
		public bool turnInJump;
		public bool splash;
		public GameObject splashGameObject;
		public string animName;
		public float jumpHeightMin;
		public float jumpHeightMax;
		public float speedMin;
		public float speedMax;
		public float rollSigma;
		public float angleSpeed;
		public float animSpeedCorrecFactor;
		public float xAngleCorrecFactor;
		public float timeWarpDistance;
		public float timeWarpPower;
	}

	/// <summary>
	/// Index 0 is always used as the fallback, so this array must not be empty.
	/// </summary>
	public Jump[] jumps;

	// Use this for initialization
	void Start () 
	{
		anim = GetComponentInChildren<Animation>();
		angles.y = Random.Range(0, 360);
		transform.rotation = Quaternion.Euler(angles);
		scale = Random.Range(scaleMin, scaleMax);
		transform.localScale = new Vector3(scale, scale, scale);
		ySurface = transform.position.y;
		transform.position = new Vector3 (transform.position.x, y0, transform.position.z);
		speed = Random.Range(8.0f, 12.0f);

		// Create random initial target
		targetOffset = new Vector3(Random.Range(-radius, radius), 0f, Random.Range(-radius, radius));

		if (targetTransform == null)
		{
			target = new GameObject(name + "Target");
			target.transform.position = transform.position;
			targetTransform = target.transform;
			target.transform.parent = Utils.GetDynamicTransform(Utils.GetLevelOf(gameObject));
		}
	}
	
	void AnimationControl () 
	{
		float oTime = 5.0f;
		float rand = Random.Range (0f, 1f);

		// A new clip is chosen only when nothing is playing, so each jump or fallback clip runs to
		// its end first.
		if (!anim.isPlaying)
        {
			jumpStage = 0;

			// Choose jump according to probability
			jumpNb = 0;
			// Example: thresholds 0.3, 0.6, 1.0 with rand 0.45 select index 1; rand above every
			// threshold leaves `jumpNb` at `jumps.Length`.
			while (jumpNb < jumps.Length)
            {
				if (rand <= jumps[jumpNb].probaJump)
				{
					break;
				}
				jumpNb++;
			}
			if (jumpNb < jumps.Length && 
			    transform.position.x >= targetTransform.position.x - radius && transform.position.x <= targetTransform.position.x + radius
			    && transform.position.z >= targetTransform.position.z - radius && transform.position.z <= targetTransform.position.z + radius)
            {
				speed = Random.Range (jumps [jumpNb].speedMin, jumps [jumpNb].speedMax);
			    jumpHeight = Random.Range(jumps[jumpNb].jumpHeightMin, jumps[jumpNb].jumpHeightMax);
				// Launch speed for the chosen height. For example, h = 5 gives v ≈ 9.90 and a
				// flight time of about 2.02 s, which sets how fast the clip plays.
				vSpeed = Mathf.Sqrt (jumpHeight * 2f * 9.81f);
				jumpRollSpeed = (float)Utils.GaussianRandomRange(0, jumps[jumpNb].rollSigma);
				xAngleMax = Mathf.Atan2(vSpeed, speed) / Mathf.PI * 180f * jumps[jumpNb].xAngleCorrecFactor;
				tEnd = 2f * vSpeed / 9.81f;
			}
            else
            {
				// No jump: height 0 makes `MoveControl` treat this clip as ordinary swimming at
				// depth.
				jumpHeight = 0;
				jumpRollSpeed = 0;
				xAngleMax = 0;
				vSpeed = 0;
				jumpNb = 0;
			}

			// Choose jump animation
			anim.Play(jumps[jumpNb].animName);
			anim[jumps[jumpNb].animName].speed = anim[jumps[jumpNb].animName].length / tEnd * jumps[jumpNb].animSpeedCorrecFactor;
		}

		// The draw made above is reused, so retargeting happens about once every 5 seconds on
		// average.
		if (rand < (Time.deltaTime / oTime))
        {
			targetOffset = new Vector3(Random.Range(-radius, radius), 0, Random.Range(-radius, radius));
		}
	}
	
	void MoveControl ()
	{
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
		
		controlX = Mathf.Clamp(controlX, -1, 1);
		float y = y0;
		
		// Is the animation playing ?
		if (jumpHeight > 0.1f &&
		   	anim.IsPlaying(jumps[jumpNb].animName) && anim[jumps[jumpNb].animName].normalizedTime < 1f) 
        {

			// The slow-motion goal is only requested while the orca is above y = 0, within the
			// preset's distance and before 85% of the clip.
			if (MasterManager.player != null && Vector3.Distance (MasterManager.player.transform.position, transform.position) < jumps[jumpNb].timeWarpDistance 
			    && anim [jumps [jumpNb].animName].normalizedTime < 0.85f
			    && transform.position.y > 0f)
            {
				GameManager.Get().SetTimeScaleGoal(jumps [jumpNb].timeWarpPower);
            }
            else
            {
				GameManager.Get().SetTimeScaleGoal(1f);
			}

			float k = anim[jumps[jumpNb].animName].normalizedTime;
			// Cosine arc: at k = 0 and 1 the height is `y0`, and at k = 0.5 it is `y0` +
			// `jumpHeight`. With `y0` −9 and height 12, the peak is at 3.
			y = y0 - 0.5f * jumpHeight * Mathf.Cos (k * 2 * Mathf.PI) + 0.5f * jumpHeight;
			// Pitch follows −sin, so the sign flips at mid-flight: one way while rising, the other
			// while falling.
			angles.x = -xAngleMax * Mathf.Sin (k * 2 * Mathf.PI);
			angles.z = jumpRollSpeed * k;

			if (jumpStage == 0 && y > ySurface) 
            {
				jumpStage = 1;
				Vector3 posSplash = transform.position;
				posSplash.y = ySurface;
				GameObject obj = Utils.Instantiate(Resources.Load("Prefabs/Effects/waterRipples"), 
				                                   posSplash, Quaternion.identity) as GameObject;
				ParticleSystem parts = obj.GetComponentInChildren<ParticleSystem>();
                // Ripple size and lifetime grow with body scale. For example, scale 1.75 gives
                // 10.5.
                parts.startSize = scale * 6;
                parts.startLifetime = scale * 6;

				if (jumps[jumpNb].splash)
                {
					obj = Utils.Instantiate(jumps[jumpNb].splashGameObject, posSplash, Quaternion.LookRotation(transform.forward)) as GameObject;
				}
			} 
			else if (jumpStage == 1 && y < ySurface)
            {
				jumpStage = 2;
				Vector3 posSplash = transform.position;
				posSplash.y = ySurface;
				GameObject obj = Utils.Instantiate(Resources.Load("Prefabs/Effects/waterRipples"), 
				                                   posSplash, Quaternion.identity) as GameObject;
				ParticleSystem parts = obj.GetComponentInChildren<ParticleSystem>();
                parts.startSize = scale * 6;
                parts.startLifetime = scale * 6;

                if (jumps[jumpNb].splash)
                {
					obj = Utils.Instantiate(jumps[jumpNb].splashGameObject, posSplash, Quaternion.LookRotation(transform.forward)) as GameObject;
				}
			}

			// Only presets with `turnInJump` may change heading in the air.
			if (jumps [jumpNb].turnInJump)
            {
				angles.y += controlX * Time.deltaTime * jumps[jumpNb].angleSpeed;
			}

		} else 
		{
			jumpStage = 0;
			// Between jumps the turn rate comes from the current preset index, which is 0 after a
			// fallback. Pitch and roll ease toward level by about 5% per step.
			angles.y += controlX * Time.deltaTime * jumps [jumpNb].angleSpeed;
			angles.x = Mathf.Lerp (angles.x, 0f, 0.05f);
			angles.z = Mathf.Lerp (angles.z, 0f, 0.051f);
		}

		if (angles.y > 360f) 
		{
			angles.y -= 360f;
		}
		if (angles.y < -360f) 
		{
			angles.y += 360f;
		}

		// Forward is flattened so pitch never changes horizontal speed. The arc height then
		// overwrites y, and rotation closes 20% of the gap each step.
		Vector3 forward = transform.forward;
		forward.y = 0;
		transform.position += forward * Time.deltaTime * speed;
		transform.position = new Vector3 (transform.position.x, y, transform.position.z);
		transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.Euler(angles), 0.2f);
	}
	
	void FixedUpdate ()
	{
		AnimationControl ();
		MoveControl ();
	}
	
	/// <summary>
	/// Only a target created in `Start` is destroyed; an assigned `targetTransform` is left alone.
	/// </summary>
	void OnDestroy()
	{
		if (target != null)
		{
			Destroy(target);
		}
	}
}
