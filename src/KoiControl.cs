/*
 * Drives one koi that wanders around a target point just under the water surface and now and then
 * leaps out. `Update` calls `AnimationControl`, which may start a jump and re-rolls the wander
 * offset. It then calls `MoveControl`, which steers toward target plus offset and, while the jump
 * clip plays, replaces the height with a parabola and spawns breach and re-entry splashes. The
 * mesh renders only during a jump. A staggered coroutine stops all per-frame work while the camera
 * is beyond `optimDistance` and no jump is playing.
 */
using UnityEngine;
using System.Collections;

public class KoiControl : MonoBehaviour 
{
	public Transform targetTransform;
	private GameObject target;
    /// <summary>
    /// Half-width of the square around the target in which a jump may start, and the range of each
    /// wander offset axis.
    /// </summary>
    public float radius = 10;

	// Movement variables
	private float speed = 2.0f;
	private Vector3 angles = Vector3.zero;

	// Jump variables
	private float vSpeed;
	private float xAngleMax;
	
	// Random direction variable
	private Vector3 targetOffset;
	
	/// <summary>
	/// Resting height, chosen in `Start` so the top of the mesh bounds sits at `ySurface`.
	/// </summary>
	private float y0;
	private float ySurface;
    private float scale;

	private float timeFade = 0.3f;
	
	// Animation and jump variables
	private Animation anim;
	private float jumpRollSpeed;
	private float jumpHeight;
	/// <summary>
	/// 0 before breaching, 1 after the rising splash, 2 after the falling splash; reset to 0
	/// whenever the jump clip is not running.
	/// </summary>
	private int jumpStage;

    // Rendering variables
    private SkinnedMeshRenderer skinRenderer;
    /// <summary>
    /// While true, `Update` skips animation and movement and keeps the mesh hidden.
    /// </summary>
    private bool optim;
    private float optimDistance = 120;

    IEnumerator CheckOptim(int offset)
    {
        // The instance ID spreads the first check over up to a second so many koi do not all test
        // distance in the same frame.
        yield return new WaitForSeconds((offset % 60) / 60f);
        while (true)
        {
            if (MasterManager.mainCamera != null)
            {
                var dist = Vector3.Distance(transform.position, MasterManager.mainCamera.transform.position);
                if (optim && dist <= optimDistance)
                {
                    optim = false;
                }
                else if (!optim && dist > optimDistance && !anim.IsPlaying("koi_001_jump_1_80"))
                {
                    optim = true;
                }
            }
            yield return new WaitForSeconds(1f);
        }
    }
	
	// Initialization
	void Start () 
	{
		anim = GetComponentInChildren<Animation>();
		angles.y = Random.Range(0, 360);
		transform.rotation = Quaternion.Euler(angles);
        scale = Random.Range(1f, 1.5f);
        transform.localScale = new Vector3(scale, scale, scale);

        ySurface = 0f;
        skinRenderer = GetComponentInChildren<SkinnedMeshRenderer>();
        // Height of the top of the mesh bounds above the pivot. For example, a pivot at 0 with
        // bounds top at 0.6 gives `relY` 0.6 and `y0` −0.6.
        var relY = skinRenderer.bounds.center.y - transform.position.y + skinRenderer.bounds.extents.y;
		y0 = ySurface - relY; // Starting height
		transform.position = new Vector3(transform.position.x, y0, transform.position.z);
		
		// Movement speed and radius
		speed = Random.Range(2.0f, 2.0f);
		
		// Create random initial target
		targetOffset = new Vector3(Random.Range(-radius, radius), 0, Random.Range(-radius, radius));


        // With no target given, an empty object at the spawn point becomes the wander centre; only
        // this object is destroyed in `OnDestroy`.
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
		float aTime = 3.0f;
		float oTime = 5.0f;
		float rand = Random.Range (0f, 1f);
		
		// The same random draw also feeds the retarget test below. Any frame that re-rolls the
		// offset (rand < dt/5) also passes this jump test (rand < dt/3).
		if (MasterManager.input.GetButton("Fire1") || rand < (Time.deltaTime / aTime))
		{
			if (!anim.IsPlaying("koi_001_jump_1_80"))
			{
				// Jumps only start inside the axis-aligned square of side 2 × radius centred on
				// the target.
				if (transform.position.x >= targetTransform.position.x - radius && transform.position.x <= targetTransform.position.x + radius
                    && transform.position.z >= targetTransform.position.z - radius && transform.position.z <= targetTransform.position.z + radius)
				{
					speed = Random.Range(3f, 4.0f);
					vSpeed = Random.Range (3f, 6f);
					// Pitch limit in degrees from launch slope. Height is v²/2g and flight time is
					// 2v/g. For example, v = 4.905 gives about 1.23 m and 1.0 s, so the clip speed
					// makes one full clip span exactly the flight.
					xAngleMax = Mathf.Atan2 (vSpeed, speed) / Mathf.PI * 180f;
					jumpHeight = vSpeed * vSpeed / (2.0f * 9.81f);
					float tEnd = 2.0f * vSpeed / 9.81f;
					anim.CrossFade("koi_001_jump_1_80", timeFade);
					anim["koi_001_jump_1_80"].speed = anim["koi_001_jump_1_80"].length / tEnd;
					jumpRollSpeed = Random.Range (-180f, 180f);
				}
			}
		}
		// The mesh is enabled only while the jump clip plays, so the koi is invisible while
		// swimming.
		if (anim.IsPlaying ("koi_001_jump_1_80") && !skinRenderer.enabled)
			skinRenderer.enabled = true;
		else if (!anim.IsPlaying ("koi_001_jump_1_80") && skinRenderer.enabled)
			skinRenderer.enabled = false;
		
		if (rand < (Time.deltaTime / oTime))
		{
			targetOffset = new Vector3(Random.Range(-radius, radius), 0, Random.Range(-radius, radius));
		}
	}
	
	void MoveControl ()
	{
		float turnSpeed = 90.0f;
		float controlX = 0.0f;
		
		Vector3 point = targetTransform.position + targetOffset;
		point.y = transform.position.y;
		
		Vector3 dir = point - transform.position;
		dir.Normalize();
		
		// Turns left when the target is to the left or almost straight behind. The 0.05 dead zone
		// keeps the fish from flickering between turns when roughly on course.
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
		float y = y0;
		
		if (anim.IsPlaying("koi_001_jump_1_80") && anim["koi_001_jump_1_80"].normalizedTime < 1f) 
        {
			float k = anim["koi_001_jump_1_80"].normalizedTime;
			// Parabola over clip progress k: at k = 0 and 1 the fish is at `y0`, and at k = 0.5 it
			// is at `y0` + `jumpHeight`, since −k(k−1)/0.25 peaks at 1.
			y = y0 - k * (k - 1f) * jumpHeight / 0.25f;
			// Pitch sweeps from −0.75 to +0.75 × `xAngleMax`, nose up on the way out and down on
			// the way back.
			angles.x = (k - 0.5f) * xAngleMax * 1.5f;
			angles.z = jumpRollSpeed * k;
			
			// Each crossing of `ySurface` fires once: rising spawns ripples, falling adds a splash
			// sound, ripples and a randomly rotated splash.
			if (jumpStage == 0 && y > ySurface)
            {
				jumpStage = 1;
				Vector3 posSplash = transform.position;
				posSplash.y = ySurface;
				GameObject obj = Utils.Instantiate(Resources.Load("Prefabs/Effects/waterRipples"), 
                                                   posSplash, Quaternion.identity) as GameObject;
				ParticleSystem parts = obj.GetComponentInChildren<ParticleSystem>();
                parts.startSize = 3f;
                parts.startLifetime = 3f;
			} 
			else if (jumpStage == 1 && y < ySurface) 
			{
				jumpStage = 2;
				Vector3 posSplash = transform.position;
				posSplash.y = ySurface;
				Utils.Instantiate(Resources.Load("Prefabs/Utils/mediumWaterSplashSound"), posSplash, Quaternion.identity);
				GameObject obj = Utils.Instantiate(Resources.Load("Prefabs/Effects/waterRipples"), 
                                        posSplash, Quaternion.identity) as GameObject;
				ParticleSystem parts = obj.GetComponentInChildren<ParticleSystem>();
                parts.startSize = 3f;
                parts.startLifetime = 3f;
				obj = Utils.Instantiate(Resources.Load("Prefabs/Effects/waterSplash"), posSplash, 
				                       Quaternion.Euler(0, Random.Range(0, 360), 0)) as GameObject;
			}
		}
        else 
		{
			jumpStage = 0;
			// Heading only changes while not jumping; the wrap keeps `angles.y` between −360 and
			// 360.
			angles.y += controlX * Time.deltaTime * turnSpeed;
			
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
		
		// Forward is flattened so pitch never changes speed. The height computed above then
		// overwrites y, and rotation closes 20% of the gap each frame.
		Vector3 forward = transform.forward;
		forward.y = 0;
		transform.position += forward * Time.deltaTime * speed;
		transform.position = new Vector3 (transform.position.x, y, transform.position.z);
		transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.Euler(angles), 0.2f);
	}

    void Update()
    {
        if (optim)
        {
            if (skinRenderer.enabled)
                skinRenderer.enabled = false;
            return;
        }
        AnimationControl();
        MoveControl();
    }

    void OnEnable()
    {
        StartCoroutine(CheckOptim(gameObject.GetInstanceID()));
    }
	
	void OnDestroy()
	{
		if (target != null)
		{
			Destroy(target);
		}
	}
}
